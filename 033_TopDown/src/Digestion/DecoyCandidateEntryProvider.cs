/*
 * Wraps another entry provider and returns the result of CreateDecoyEntry for each entry it
 * yields, while entry counts come straight from the wrapped provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Digestion
{
    public class DecoyCandidateEntryProvider : IEntryProvider
    {
        private readonly IEntryProvider _isoformProvider;
    
        public event EventHandler<InvalidEntryArgs> InvalidEntry;

        public DecoyCandidateEntryProvider(IEntryProvider isoformProvider)
        {
            _isoformProvider = isoformProvider;
        }

        public int GetEntryCount()
        {
            return _isoformProvider.GetEntryCount();
        }

        public ProteinEntry GetProteinEntry(string accessionNumber)
        {
            ProteinEntry entry = _isoformProvider.GetProteinEntry(accessionNumber);
            // A missing accession stays null instead of calling CreateDecoyEntry on null.
            return entry == null ? null : entry.CreateDecoyEntry();
        }

        public IEnumerable<ProteinEntry> GetProteinEntries()
        {
            // Select is deferred, so each decoy is built only as the caller enumerates, and built
            // again on every new enumeration.
            return _isoformProvider.GetProteinEntries().Select(entry => entry.CreateDecoyEntry());
        }

        public void Dispose()
        {
        }
    }
}
