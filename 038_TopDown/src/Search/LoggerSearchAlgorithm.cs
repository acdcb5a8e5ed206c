/*
 * Wraps another search algorithm so that each target search context is swapped for a logging
 * context that writes CSV rows to one file per target inside a folder. The header row is written
 * as soon as each logging context is built. The wrapped algorithm then runs against these
 * contexts, and any non-decoy hit it removes is logged at once with the note "Removed". When the
 * wrapped run returns, every hit still held by each context is written with the note "Finished".
 */
using System.IO;

namespace TopDown.Search;

public class LoggerSearchAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    private readonly string _folder;
    private readonly IList<string> _headers;
    private readonly Func<IHit, IList<object>> _getDataToLogFunc;

    public LoggerSearchAlgorithm(ISearchAlgorithm childAlgorithm, string folder, string[] headers, Func<IHit, IList<object>> getDataToLogFunc)
        : base(childAlgorithm)
    {
        _folder = folder;
        // CreateDirectory does nothing if the folder already exists, so reusing a folder is
        // allowed.
        Directory.CreateDirectory(folder);
        _headers = headers;
        _getDataToLogFunc = getDataToLogFunc;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
    {
        // Each file is named after the mass of the target's first precursor, so a target with no
        // precursors makes First throw. Two targets with equal first masses share one file.
        var loggingTscs = targetSearchContexts
            .Select(t => new TargetSearchContext(Path.Combine(_folder, $"{t.Target.Precursors.First().Mass}.csv"), _headers, _getDataToLogFunc, t))
            .ToArray();

        WrappedAlgorithm.Run(loggingTscs, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);

        // This runs only after the wrapped run has finished, so the "Finished" rows list the hits
        // that survived all removals.
        foreach (var tsc in loggingTscs)
            tsc.WriteAllHits("Finished");
    }

    private class TargetSearchContext : ITargetSearchContextNew
    {
        private string _logFile;
        private Func<IHit, IList<object>> _getDataToLogFunc;
        private ITargetSearchContextNew _original;

        public TargetSearchContext(string logFile, IList<string> headers, Func<IHit, IList<object>> getDataToLogFunc, ITargetSearchContextNew original)
        {
            _logFile = logFile;
            _original = original;
            _getDataToLogFunc = getDataToLogFunc;
            WriteHeader(headers);
        }

        public ITarget Target => _original.Target;
        public IEnumerable<IHit> Hits => _original.Hits;
        public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;
        public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

        /// <summary>
        /// Added hits are passed through without logging; only removals and the final state reach
        /// the file.
        /// </summary>
        public void AddHit(IHit hit, bool isDecoy, int decoyTrial) => _original.AddHit(hit, isDecoy, decoyTrial);

        public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            var result = _original.RemoveHit(hit, isDecoy, decoyTrial);

            // Decoy removals are still forwarded to the wrapped context but are never written.
            if (!isDecoy)
                WriteHit(hit, "Removed");

            return result;
        }

        private void WriteHeader(IList<string> headers)
        {
            // AppendAllLines adds the header to the end of any existing file, and the extra "Note"
            // column lines up with the note that WriteHit appends to each row.
            File.AppendAllLines(_logFile, new string[] { string.Join(",", headers.Concat(["Note"])) });
        }

        private void WriteHit(IHit hit, string note)
        {
            // Locks on the interned path string so parallel removals don't interleave writes; contexts
            // that share the same file path lock on the same string instance.
            lock (string.Intern(_logFile))
                File.AppendAllLines(_logFile, new string[] { string.Join(",", _getDataToLogFunc(hit).Concat([note])) });
        }

        public void WriteAllHits(string note)
        {
            foreach (var hit in Hits)
                WriteHit(hit, note);
        }
    }
}
