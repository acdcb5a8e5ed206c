using System;
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Keeps collections of protein entries by a free name or by taxon and reviewed flag, and hands
    /// each back as an entry provider.
    /// </summary>
    public interface IEntryServer : IDisposable
    {
        void SaveEntries(string name, IEnumerable<ProteinEntry> entries);

        void SaveEntries(int taxonId, bool reviewedOnly, IEnumerable<ProteinEntry> entries);

        void SaveEntries(int taxonId, bool reviewedOnly, IEntryProvider provider);

        bool HasEntries(string name);

        bool HasEntries(int taxonId, bool reviewedOnly);

        bool HasEntries(int taxonId, string accession);

        IEntryProvider GetEntries(string name);

        IEntryProvider GetEntries(int taxonId, bool reviewedOnly);

        IEntryProvider GetEntries(int taxonId, string accession);
    }
}
