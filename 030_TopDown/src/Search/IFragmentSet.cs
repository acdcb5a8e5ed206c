using System.Collections.Generic;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// The fragment masses of one target, all from one fragmentation method.
    /// </summary>
    public interface IFragmentSet
    {
        string FragmentationMethodId { get; }

        ICollection<IInferredNeutralMass> Fragments { get; }
    }
}
