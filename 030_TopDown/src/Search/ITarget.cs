using System.Collections.Generic;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// What a search looks for: the precursor masses inferred for one target and its
    /// fragments, one set per fragmentation method.
    /// </summary>
    public interface ITarget
    {
        IList<IInferredNeutralMass> Precursors { get; }

        ICollection<IFragmentSet> FragmentSets { get; }
    }
}
