/*
 * Flattens a search hit into a Hit row. Ids for the search instance, chemical proteoform and
 * precursor come from the caller. Six named scores are lifted out of the score dictionary into
 * their own fields. Object references and the full dictionary stay on the object as ignored
 * properties.
 */
using SQLite;
using Quadruple;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDown.Results;

namespace TopDown.Dto;

[Table("Hit")]
internal class HitDto : IHit {
    /// <summary>
    /// Proteoform, precursor, fragments and Scores are shared by reference with the source hit, not
    /// copied. IsDeltaM is not set.
    /// </summary>
    public static HitDto Wrap(IHit hit, int searchInstanceId, int chemicalProteoformId, int? matchingPrecursorId, bool isDecoy) {
        return new HitDto {
            SearchInstanceId = searchInstanceId,
            Proteoform = hit.Proteoform,
            ChemicalProteoformId = chemicalProteoformId,
            MatchingPrecursor = hit.MatchingPrecursor,
            MatchingPrecursorId = matchingPrecursorId,
            IsDecoy = isDecoy,
            MatchedTheoreticalFragments = hit.MatchedTheoreticalFragments,
            MassDifferenceDaltons = hit.MassDifferenceDaltons,
            MassDifferencePpm = hit.MassDifferencePpm,
            MatchedTheoreticalFragmentsCount = hit.MatchedTheoreticalFragmentsCount,
            NTerminalIonsCount = hit.NTerminalIonsCount,
            CTerminalIonsCount = hit.CTerminalIonsCount,
            ProbabilityScore = TryGetScore(hit, "PScore"),
            EmpiricalPScore = TryGetScore(hit, "EmpiricalPScore"),
            ExpectedValueScore = TryGetScore(hit, "EValue"),
            ProteoformLevel = TryGetScore(hit, "ProteoformLevel"),
            LikelihoodQuad = TryGetScore(hit, "LambdaLikelihood"),
            CScore = TryGetScore(hit, "CScore"),
            Scores = hit.Scores
        };
    }

    /// <summary>
    /// A missing name yields 0, so a stored 0 cannot be told apart from an absent score. For
    /// example, Scores {"PScore": 0.01} gives ProbabilityScore 0.01 and 0 for the other five.
    /// </summary>
    private static double TryGetScore(IHit hit, string scoreName) {
        return hit.Scores.TryGetValue(scoreName, out Quad score) ? (double)score : default;
    }

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int SearchInstanceId { get; set; }

    public int ChemicalProteoformId { get; set; }

    public int? MatchingPrecursorId { get; set; }

    public bool IsDecoy { get; set; }

    [Ignore]
    public ICandidateProteoform Proteoform { get; set; } = null!;

    [Ignore]
    public IInferredNeutralMass MatchingPrecursor { get; set; } = null!;

    [Ignore]
    public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; set; } = null!;

    public double MassDifferenceDaltons { get; set; }
    public double MassDifferencePpm { get; set; }
    public int MatchedTheoreticalFragmentsCount { get; set; }

    public int NTerminalIonsCount { get; set; }
    public int CTerminalIonsCount { get; set; }

    public double ProbabilityScore { get; set; }
    public double EmpiricalPScore { get; set; }
    public double ExpectedValueScore { get; set; }
    public double ProteoformLevel { get; set; }

    [Ignore]
    public Quad LikelihoodQuad { get; set; }

    public double CScore { get; set; }

    [Ignore]
    public IDictionary<string, Quad> Scores { get; set; } = null!;

    /// <summary>
    /// Not stored and not set by Wrap, so it is false unless a caller sets it.
    /// </summary>
    [Ignore]
    public bool IsDeltaM { get; set; }
}
