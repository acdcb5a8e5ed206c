/*
 * Wraps an entry provider and fills in candidate isoform sequences with a
 * CandidateIsoformSequenceGenerator built from the given information provider before handing
 * entries out. An entry whose generation throws InvalidSequenceException or
 * InvalidFeatureException is reported through InvalidEntry and withheld, while any other exception
 * reaches the caller.
 */
using System;
using System.Collections.Generic;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Digestion
{
    public class LazyCandidateEntryProvider : IEntryProvider
    {
        private readonly ICoreInformationProvider _informationProvider;
        private readonly IEntryProvider _isoformProvider;
        
        public event EventHandler<InvalidEntryArgs> InvalidEntry;

        public LazyCandidateEntryProvider(IEntryProvider isoformProvider, ICoreInformationProvider provider)
        {
            _isoformProvider = isoformProvider;
            _informationProvider = provider;
        }

        public int GetEntryCount()
        {
            return _isoformProvider.GetEntryCount();
        }

        public ProteinEntry GetProteinEntry(string accessionNumber)
        {
            var entry = _isoformProvider.GetProteinEntry(accessionNumber);
            if (entry == null)
            {
                return null;
            }
            // A new generator is made for each lookup, and the whole entry goes to
            // PopulateSequences with no check for sequences it already holds.
            var generator = new CandidateIsoformSequenceGenerator(_informationProvider);

            try
            {
                generator.PopulateSequences(entry);
                return entry;
            }
            catch (Exception ex) when (ex is InvalidSequenceException || ex is InvalidFeatureException)
            {
                // Subscribers receive the exception; with no subscriber the failure passes
                // silently and the method returns null, as it does for a missing accession.
                InvalidEntry?.Invoke(this, new InvalidEntryArgs(ex));
            }

            return null;
        }

        public IEnumerable<ProteinEntry> GetProteinEntries()
        {
            // This is an iterator body, so the generator is created on the first MoveNext and
            // shared by every entry in that enumeration.
            var generator = new CandidateIsoformSequenceGenerator(_informationProvider);
            foreach (var entry in _isoformProvider.GetProteinEntries())
            {
                try
                {
                    foreach (var isoform in entry.Isoforms)
                    {
                        // Isoforms that already hold candidate sequences are skipped, so
                        // enumerating again does not generate them twice.
                        if (isoform.CandidateIsoformSequences.Count == 0)
                        {
                            generator.PopulateSequences(isoform);
                        }
                    }
                }
                catch (Exception ex) when (ex is InvalidSequenceException || ex is InvalidFeatureException)
                {
                    InvalidEntry?.Invoke(this, new InvalidEntryArgs(ex));
                    // Isoforms populated before the throw keep their sequences on the entry that
                    // is skipped.
                    continue;
                }

                yield return entry;
            }

        }

        public void Dispose()
        {
        }
    }
}
