using System.Collections.Generic;
using System.Linq;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.Results;

public class Hit : IHit
{
    public Hit(ICandidateProteoform proteoform, IReadOnlyCollection<IMatchedTheoreticalFragment> matchedTheoreticalFragments) 
    {
        Proteoform = proteoform;
        MatchedTheoreticalFragments = matchedTheoreticalFragments;
        // A null collection is allowed: the counts become zero and
        // MatchedTheoreticalFragmentsCount reports 0.
        if (matchedTheoreticalFragments == null)
        {
            NTerminalIonsCount = 0;
            CTerminalIonsCount = 0;
        }
        else
        {
            NTerminalIonsCount =
                matchedTheoreticalFragments.Count(m => m.IonType.Terminus == TopDownProteomics.Proteomics.Terminus.N);
            // Every fragment that is not N-terminal is counted as C-terminal, including ion types
            // with any other terminus.
            CTerminalIonsCount = matchedTheoreticalFragments.Count - NTerminalIonsCount;
        }

        // Starts empty; scores are added later by key.
        Scores = new Dictionary<string, Quadruple.Quad>();
    }
    public int Id { get; set; }

    public ICandidateProteoform Proteoform { get; set; }

    public bool IsBiomarkerHit { get; set; }

    public double MassDifferenceDaltons { get; set; }

    public double MassDifferencePpm { get; set; }

    public IInferredNeutralMass MatchingPrecursor { get; set; }

    public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; }
    public int MatchedTheoreticalFragmentsCount
    {
        get
        {
            return MatchedTheoreticalFragments?.Count ?? 0;
        }
    }

    public int NTerminalIonsCount { get; private set; }

    public int CTerminalIonsCount { get; private set; }

    public IDictionary<string, Quadruple.Quad> Scores { get; private set; }

    public bool IsDeltaM { get; set; }

    /// <summary>
    /// The P-score under its key in Scores (the name older callers read); NaN until scored.
    /// </summary>
    public double ProbabilityScore
    {
        get => GetScore(PScoreAlgorithm.PScoreKey);
        set => Scores[PScoreAlgorithm.PScoreKey] = value;
    }

    /// <summary>
    /// The E-value under its key in Scores; NaN until scored.
    /// </summary>
    public double ExpectedValueScore
    {
        get => GetScore(EValueAlgorithm.EValueKey);
        set => Scores[EValueAlgorithm.EValueKey] = value;
    }

    /// <summary>
    /// The C-score under its key in Scores; NaN until scored.
    /// </summary>
    public double CScore
    {
        get => GetScore(CScoreAlgorithm.CScoreKey);
        set => Scores[CScoreAlgorithm.CScoreKey] = value;
    }

    private double GetScore(string key) => Scores.TryGetValue(key, out var score) ? (double)score : double.NaN;
}
