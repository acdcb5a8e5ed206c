using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// A target that remembers where it came from: the precursor m/z and the scans of its
    /// precursors, with fragment sets that carry their own scan numbers.
    /// </summary>
    public interface ITargetWithSource : ITarget
    {
        double Mz { get; }

        ICollection<int> PrecursorScanNumbers { get; }

        new ICollection<IFragmentSetWithSource> FragmentSets { get; }
    }
}
