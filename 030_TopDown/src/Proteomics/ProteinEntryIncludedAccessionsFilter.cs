/*
 * Wraps another protein entry provider and passes on only entries whose accession number is in a
 * given set. Enumeration streams the wrapped provider's entries and yields the matches lazily. A
 * single lookup checks the set first and throws for any accession outside it. Event subscriptions
 * and disposal go straight to the wrapped provider, which this wrapper disposes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Proteomics
{
    public class ProteinEntryIncludedAccessionsFilter : IProteinEntryProvider
    {
        /// <summary>
        /// The wrapped provider; this wrapper takes ownership of it, because Dispose disposes it.
        /// </summary>
        private IProteinEntryProvider _original;
        /// <summary>
        /// Held by reference, so later changes the caller makes to the set change what passes;
        /// matching uses the set's own comparer.
        /// </summary>
        private HashSet<string> _accessions;

        public ProteinEntryIncludedAccessionsFilter(IProteinEntryProvider original, HashSet<string> accessions)
        {
            _original = original;
            _accessions = accessions;
        }

        /// <summary>
        /// Handlers are attached to the wrapped provider, so they are raised for invalid entries
        /// whatever their accession, including ones the filter would skip.
        /// </summary>
        public event EventHandler<InvalidProteinEntryArgs> InvalidEntry
        {
            add
            {
                _original.InvalidEntry += value;
            }

            remove
            {
                _original.InvalidEntry -= value;
            }
        }

        public void Dispose()
        {
            _original.Dispose();
        }

        public int GetEntryCount(CancellationToken token = default)
        {
            return _original.GetEntryCount(token);
        }

        /// <summary>
        /// Cancellation and progress are handed to the wrapped provider, so progress follows every
        /// entry it reads, not only those yielded here.
        /// </summary>
        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            foreach (var proteinEntry in _original.GetProteinEntries(cancellationToken, progress))
            {
                if (_accessions.Contains(proteinEntry.AccessionNumber))
                {
                    yield return proteinEntry;
                }
            }
        }

        /// <summary>
        /// An accession in the set is passed to the wrapped provider; any other accession throws
        /// before the wrapped provider is asked.
        /// </summary>
        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            if (_accessions.Contains(accessionNumber))
            {
                return _original.GetProteinEntry(accessionNumber);
            }
            else
            {
                throw new NullReferenceException("Accession not contained in included accessions.");
            }
        }
    }
}
