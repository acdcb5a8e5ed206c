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
        IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets = null, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null);

        bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target);
    }
}
