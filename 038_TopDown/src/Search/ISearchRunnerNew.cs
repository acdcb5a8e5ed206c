/*
 * Declares a runner that searches an array of targets with a decoy trial count, under cancellation
 * and progress reporting, producing target-hit pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Messaging;
using TopDown.Proteomics;

namespace TopDown.Search
{
    public interface ISearchRunnerNew
    {
        IEnumerable<ITargetHitsPair> RunSearch(ITarget[] targets, int numDecoyTrials, CancellationToken cancellationToken, IProgress<double> progress);
    }
}
