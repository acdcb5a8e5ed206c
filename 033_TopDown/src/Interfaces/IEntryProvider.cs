using System;
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Older form of the protein entry source: entries by accession number or all of them, with an
    /// event for entries that could not be read.
    /// </summary>
    public interface IEntryProvider : IDisposable
    {
        event EventHandler<InvalidEntryArgs> InvalidEntry;

        int GetEntryCount();

        ProteinEntry GetProteinEntry(string accessionNumber);

        IEnumerable<ProteinEntry> GetProteinEntries();
    }
}
