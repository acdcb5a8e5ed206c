using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Database
{
    /// <summary>
    /// A protein sequence (an isoform or a piece of one) with the features applied to it and what is known of its ends
    /// </summary>
    public interface ISequenceFeatures
    {
        string Sequence { get; set; }

        bool IsModified { get; set; }

        bool ContainsNTerminus { get; set; }

        bool ContainsCTerminus { get; set; }

        ICollection<IProteinFeature> Features { get; }

        bool IsAlternateIsoform { get; set; }

        IList<string> DescriptionFragments { get; set; }

        string BaseDescription { get; }

        string GetFullDescription();

        void AddDescriptionFragment(string fragment);

        ISequenceFeatures Clone();

        ISequenceFeatures CloneWithNoFeatures();

        ISequenceFeatures CloneWithDifferentFeatures(IEnumerable<IProteinFeature> differentFeatures);
    }
}
