/*
 * Declares a search algorithm with start and end hooks that each receive a messenger, and Run,
 * which searches target contexts with direction, decoy trials, parameters, cancellation and
 * progress.
 */
using System;
using System.Threading;
using TopDown.Messaging;

namespace TopDown.Search
{
    public interface ISearchAlgorithm
    {
        void SearchStarting(IMessenger messenger);
        void SearchEnded(IMessenger messenger);
        void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress);
    }
}
