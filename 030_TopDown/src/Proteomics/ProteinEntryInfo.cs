/*
 * Pairs a protein entry with the feature errors found while reading it; FeatureErrors stays null
 * when no collection is passed.
 */
using System.Collections.Generic;

namespace TopDown.Proteomics
{
    public class ProteinEntryInfo : IProteinEntryInfo
    {
        public ProteinEntryInfo(IProteinEntry proteinEntry, ICollection<string> featureErrors = null)
        {
            ProteinEntry = proteinEntry;
            FeatureErrors = featureErrors;
        }

        public IProteinEntry ProteinEntry { get; set; }

        public ICollection<string> FeatureErrors { get; set; }

    }
}
