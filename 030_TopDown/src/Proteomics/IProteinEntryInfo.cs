using System.Collections.Generic;

namespace TopDown.Proteomics
{
    /// <summary>
    /// An entry with the feature errors found while reading it.
    /// </summary>
    public interface IProteinEntryInfo
    {
        IProteinEntry ProteinEntry { get; }

        ICollection<string> FeatureErrors { get; }
    }
}
