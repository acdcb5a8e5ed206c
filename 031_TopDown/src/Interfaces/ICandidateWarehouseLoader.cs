using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Writes protein entries, with their isoforms, features and candidate sequences, into a
    /// candidate warehouse.
    /// </summary>
    public interface ICandidateWarehouseLoader
    {
        void LoadProteinEntries(IEnumerable<ProteinEntry> proteinEntries);
    }
}
