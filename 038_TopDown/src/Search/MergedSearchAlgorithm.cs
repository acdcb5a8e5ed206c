/*
 * Runs a fixed list of search algorithms one after another over the same target contexts, raising
 * SearchStarted before each one starts. Progress is rescaled so that each algorithm fills an equal
 * share of the overall 0 to 1 range.
 */
using System.Threading;
using TopDown.Messaging;

namespace TopDown.Search;

public class MergedSearchAlgorithm(IEnumerable<ISearchAlgorithm> algorithms) : SearchAlgorithmBase, ISearchAlgorithm
{
    private readonly ISearchAlgorithm[] _algorithms = algorithms.ToArray();

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
    {
        for (var i = 0; i < _algorithms.Length; i++)
        {
            var algorithm = _algorithms[i];
            SearchStarted?.Invoke(this, new SearchStartedEventArgs(i, algorithm));

            // Progress<T> calls its handler later, so the lambda captures this per-iteration copy
            // and not the loop variable, which would have moved on by then.
            var callbackSafeIndex = i;
            // For example, with 4 algorithms, the second (index 1) reporting 0.5 gives 1/4 + 0.5/4
            // = 0.375.
            var passthroughProgress = new Progress<double>(x => progress?.Report((callbackSafeIndex / (double)_algorithms.Length) + x / (double)_algorithms.Length));

            algorithm.Run(targetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, passthroughProgress);
        }
    }

    public override void SearchStarting(IMessenger messenger)
    {
        // Null entries in the list are skipped here, but Run has no such check.
        Array.ForEach(_algorithms, x => x?.SearchStarting(messenger));
    }

    public override void SearchEnded(IMessenger messenger)
    {
        Array.ForEach(_algorithms, x => x?.SearchEnded(messenger));
    }

    /// <summary>
    /// This is a public field, not an event, so it stays null until a handler is assigned; Run
    /// invokes it with ?.
    /// </summary>
    public EventHandler<SearchStartedEventArgs>? SearchStarted;

    public class SearchStartedEventArgs(int searchIndex, ISearchAlgorithm searchAlgorithm) : EventArgs
    {
        public int SearchIndex { get; } = searchIndex;
        public ISearchAlgorithm SearchAlgorithm { get; } = searchAlgorithm;
    }
}
