/*
 * Runs the wrapped chain first, then gives every target hit a ProteoformLevel score: 1 when its
 * C-score is present and above 40, and 4 otherwise. Decoy hits are left untouched. A hit can only
 * get 1 if a C-score layer ran below this one in the chain.
 */
using System;
using System.Threading;
using Quadruple;

namespace TopDown.Search;

[Obsolete("Use ProteoformLevelAlgorithm instead.")]
public class SimpleProteoformLevelAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    public SimpleProteoformLevelAlgorithm(ISearchAlgorithm childAlgorithm) : base(childAlgorithm)
    {
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, 
        bool runForward, 
        int numDecoyTrials, 
        ISearchRunnerParameters searchRunnerParameters,
        ICoreInformationProvider coreInformationProvider, 
        CancellationToken cancellationToken, 
        IProgress<double>? progress)
    {
        WrappedAlgorithm.Run(targetSearchContexts, 
            runForward,
            numDecoyTrials,
            searchRunnerParameters,
            coreInformationProvider,
            cancellationToken,
            progress);

        foreach (var targetSearchContext in targetSearchContexts)
        {
            foreach (var hit in targetSearchContext.Hits)
            {
                // A missing C-score and a value of exactly 40 both yield 4; any existing
                // ProteoformLevel value is overwritten.
                if (hit.Scores.ContainsKey(CScoreAlgorithm.CScoreKey) && hit.Scores[CScoreAlgorithm.CScoreKey] > 40)
                {
                    hit.Scores[ScoreKey] = 1;
                }
                else
                {
                    hit.Scores[ScoreKey] = 4;
                }
            }
        }
    }

    public static string ScoreKey = "ProteoformLevel";
}
