using System.Collections.Generic;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// The observed fragments of a target from one fragmentation method.
    /// </summary>
    public interface IFragmentSet
    {
        string FragmentationMethodId { get; }

        ICollection<IInferredNeutralMass> Fragments { get; }
    }
}
