using System.Collections.Generic;
using TopDown.Results;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// One candidate proteoform matched to a target: the matched fragments, the precursor it matched
    /// and the mass difference, and its scores by key.
    /// </summary>
    public interface IHit
    {
        ICandidateProteoform Proteoform { get; }

        bool IsDeltaM { get; }

        double MassDifferenceDaltons { get; }

        double MassDifferencePpm { get; }

        IInferredNeutralMass MatchingPrecursor { get; }

        IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; }

        int MatchedTheoreticalFragmentsCount { get; }

        int NTerminalIonsCount { get; }

        int CTerminalIonsCount { get; }

        IDictionary<string, Quadruple.Quad> Scores { get; }
    }
}
