using TopDown.SpectralProcessing;

namespace TopDown.Results
{
    /// <summary>
    /// An observed fragment mass matched to a theoretical fragment, with the mass error.
    /// </summary>
    public interface IMatchedObservedFragment
    {
        IMatchedTheoreticalFragment MatchedTheoreticalFragment { get; }

        IInferredNeutralMass MatchingFragment { get; }

        double Mass { get; }

        double MassDifferenceDaltons { get; }

        double MassDifferencePpm { get; }

        bool IsDeltaM { get; }
    }
}
