using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.Messaging;

namespace TopDown.Search
{
    /// <summary>
    /// Pushes candidates (with decoys) paired with their target search contexts as they are found.
    /// </summary>
    public interface IObservableTargetSearchContextProvider
    {
        IObservable<ICandidateTargetSearchContext> GetCandidateTargetSearchContextsObservable(IEnumerable<ITargetSearchContextNew> contexts, int numDecoys, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
