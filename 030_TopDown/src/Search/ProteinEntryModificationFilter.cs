/*
 * Wraps another protein entry provider and passes counts, the invalid-entry event and disposal
 * straight through. For each returned entry, it drops modified-residue features whose modification
 * the core information provider cannot resolve. When asked, it also drops disulfide bond features.
 * Other features are kept in order, and each isoform with features gets a fresh read-only
 * collection on the same entry object.
 */
using System.Collections.ObjectModel;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Search
{
    public class ProteinEntryModificationFilter : IProteinEntryProvider
    {
        private IProteinEntryProvider _original;
        private ICoreInformationProvider _coreInformationProvider;
        private readonly bool _removeDisulfideBonds;

        public ProteinEntryModificationFilter(IProteinEntryProvider original, ICoreInformationProvider coreInformationProvider, bool removeDisulfideBonds)
        {
            _original = original;
            _coreInformationProvider = coreInformationProvider;
            _removeDisulfideBonds = removeDisulfideBonds;
        }

        public event EventHandler<InvalidProteinEntryArgs> InvalidEntry
        {
            add { _original.InvalidEntry += value; }
            remove { _original.InvalidEntry -= value; }
        }

        public void Dispose()
        {
            _original.Dispose();
        }

        public int GetEntryCount(CancellationToken token = default)
        {
            return _original.GetEntryCount(token);
        }

        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            foreach (var entry in _original.GetProteinEntries(cancellationToken, progress))
            {
                // Filtering happens per entry as the caller enumerates.
                yield return FilterNulls(entry);
            }
        }

        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            return FilterNulls(_original.GetProteinEntry(accessionNumber));
        }

        private IProteinEntry FilterNulls(IProteinEntry proteinEntry)
        {
            foreach (var isoform in proteinEntry.Isoforms)
            {
                if (isoform.Features != null)
                {
                    // Works on a copy, so the old collection is not edited; the isoform is given a
                    // new collection even when nothing was removed.
                    var currentFeatures = new List<IProteinFeature>(isoform.Features);
                    currentFeatures.RemoveAll(m => m.Type == ProteinFeatureType.ModifiedResidue && !IsModificationFound(m));
                    if (_removeDisulfideBonds)
                    {
                        currentFeatures.RemoveAll(m => m.Type == ProteinFeatureType.DisulfideBond);
                    }

                    isoform.Features = new ReadOnlyCollection<IProteinFeature>(currentFeatures);
                }
            }

            return proteinEntry;
        }

        /// <summary>
        /// Existence is tested by doing the lookup: only ModificationNotFoundException counts as
        /// missing, and any other exception propagates. The feature is cast to
        /// IModificationIdentifier, so modified-residue features must implement it.
        /// </summary>
        private bool IsModificationFound(IProteinFeature m)
        {
            try
            {
                // The looked-up modification is discarded; only whether the lookup succeeded
                // matters.
                _ = (_coreInformationProvider as IModificationProvider).GetModification((IModificationIdentifier)m);
                return true;
            }
            catch (ModificationNotFoundException)
            {
                return false;
            }
        }
    }
}
