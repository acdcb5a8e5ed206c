using System.Collections.Generic;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Searches targets and gives each target with the fragment coverages found for it, reporting
    /// its progress as it goes.
    /// </summary>
    public interface ISearchRunner : TopDown.INotifyProgressUpdated
    {
        IEnumerable<TargetFragmentCoveragesPair> RunSearch(IEnumerable<Target> targets);
    }
}
