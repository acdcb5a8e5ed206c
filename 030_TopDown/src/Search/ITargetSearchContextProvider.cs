using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.Messaging;

namespace TopDown.Search
{
    /// <summary>
    /// Pairs candidates (with decoys) with the target search contexts whose precursors they explain.
    /// </summary>
    public interface ITargetSearchContextProvider
    {
        IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts, int numDecoys, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
