/*
 * Wraps another protein entry provider and passes counts, the invalid-entry event and disposal
 * straight through. Each entry it returns has every disulfide bond feature replaced by two PTM
 * features, one at the bond's start and one at its end. Both use set "PSI-MOD", id 798 and weight
 * 1, and both keep the bond's isoform accession filter. Entries are changed in place and then
 * returned, lazily as the caller enumerates.
 */
using System.Collections.ObjectModel;
using TopDown.Proteomics;

namespace TopDown.Search
{
    public class DisulfideSplitterEntryProvider : IProteinEntryProvider
    {
        private IProteinEntryProvider _original;

        public DisulfideSplitterEntryProvider(IProteinEntryProvider original)
        {
            _original = original;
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
            // Entries are rewritten one at a time as the caller enumerates, not all up front.
            foreach (var entry in _original.GetProteinEntries(cancellationToken, progress))
            {
                yield return SplitDisulfides(entry);
            }
        }

        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            return SplitDisulfides(_original.GetProteinEntry(accessionNumber));
        }

        private IProteinEntry SplitDisulfides(IProteinEntry proteinEntry)
        {
            foreach (var isoform in proteinEntry.Isoforms)
            {
                if (isoform.Features != null)
                {
                    // The bonds are collected first, so the copy below can be edited while they
                    // are looped over.
                    var currentFeatures = isoform.Features.Where(x => x.Type == ProteinFeatureType.DisulfideBond).ToList();
                    if (currentFeatures?.Count > 0)
                    {
                        // For features [A, bond(12,45)] the new list becomes [A, PTM at 12, PTM at
                        // 45].
                        var newFeatures = new List<IProteinFeature>(isoform.Features);
                        foreach (var currentFeature in currentFeatures)
                        {
                            newFeatures.Add(ProteinFeature.CreatePtm(currentFeature.StartIndex, "PSI-MOD", 798, 1, currentFeature.IsoformAccessionFilter));
                            newFeatures.Add(ProteinFeature.CreatePtm(currentFeature.EndIndex, "PSI-MOD", 798, 1, currentFeature.IsoformAccessionFilter));
                            newFeatures.Remove(currentFeature);
                        }

                        // Replaces the isoform's feature collection on the same object, so the
                        // returned entry is the one the wrapped provider gave.
                        isoform.Features = new ReadOnlyCollection<IProteinFeature>(newFeatures);
                    }
                }
            }

            return proteinEntry;
        }
    }
}
