using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.Messaging;

namespace TopDown.Search
{
    /// <summary>
    /// Gives the candidate proteoforms that may explain a set of targets.
    /// </summary>
    public interface ICandidateProteoformProvider
    {
        IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
