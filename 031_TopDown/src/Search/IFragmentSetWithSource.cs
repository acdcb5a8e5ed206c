using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// A fragment set with the scan numbers its fragments were read from.
    /// </summary>
    public interface IFragmentSetWithSource : IFragmentSet
    {
        ICollection<int> ScanNumbers { get; }
    }
}
