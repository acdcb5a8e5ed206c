/*
 * Supplies protein isoforms and their count, and is disposable through IDisposable.
 */
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Interfaces
{
    public interface IIsoformProvider : System.IDisposable
    {
        int GetIsoformCount();
        IEnumerable<ProteinIsoform> GetProteinIsoforms();
    }
}
