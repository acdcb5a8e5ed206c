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

    /// <summary>
    /// The Lambda likelihood of the hit (under the C-score algorithm's likelihood key).
    /// </summary>
    public Quadruple.Quad LikelihoodQuad
    {
        get => Scores.TryGetValue(CScoreAlgorithm.LikelihoodKey, out var likelihood) ? likelihood : Quadruple.Quad.Zero;
        set => Scores[CScoreAlgorithm.LikelihoodKey] = value;
    }

    /// <summary>
    /// -log10 of the Lambda likelihood; lower is better.
    /// </summary>
    public double LambdaLikelihoodScore
    {
        get => GetScore(LambdaLikelihoodScoreKey);
        set => Scores[LambdaLikelihoodScoreKey] = value;
    }

    public Quadruple.Quad PosteriorProbability
    {
        get => Scores.TryGetValue(CScoreAlgorithm.PosteriorProbabilityKey, out var p) ? p : Quadruple.Quad.NaN;
        set => Scores[CScoreAlgorithm.PosteriorProbabilityKey] = value;
    }

    public Quadruple.Quad OneMinusPosteriorProbability
    {
        get => Scores.TryGetValue(CScoreAlgorithm.OneMinusPostProbKey, out var p) ? p : Quadruple.Quad.NaN;
        set => Scores[CScoreAlgorithm.OneMinusPostProbKey] = value;
    }

    public Quadruple.Quad LambdaConfidenceScore
    {
        get => Scores.TryGetValue(LambdaConfidenceScoreKey, out var s) ? s : Quadruple.Quad.NaN;
        set => Scores[LambdaConfidenceScoreKey] = value;
    }

    public Quadruple.Quad LambdaScore
    {
        get => Scores.TryGetValue(LambdaScoreKey, out var s) ? s : Quadruple.Quad.NaN;
        set => Scores[LambdaScoreKey] = value;
    }

    public double ParsimonyScore
    {
        get => GetScore(ParsimonyScoreKey);
        set => Scores[ParsimonyScoreKey] = value;
    }

    public const string LambdaLikelihoodScoreKey = "LambdaLikelihoodScore";
    public const string LambdaConfidenceScoreKey = "LambdaConfidenceScore";
    public const string LambdaScoreKey = "LambdaScore";
    public const string ParsimonyScoreKey = "ParsimonyScore";

    /// <summary>
    /// The hash of the proteoform's modifications, set by the older search runner to tell
    /// duplicate hits apart.
    /// </summary>
    public string HashCode { get; set; }

    /// <summary>
    /// The coverage (older results model) this hit belongs to, when it has one.
    /// </summary>
    public FragmentCoverage FragmentCoverage { get; set; }

    private double GetScore(string key) => Scores.TryGetValue(key, out var score) ? (double)score : double.NaN;
}
