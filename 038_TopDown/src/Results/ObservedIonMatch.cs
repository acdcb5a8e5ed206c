/*
 * Stores one observed neutral mass matched to a theoretical fragment, with its Dalton and ppm
 * differences, a score and a delta-M flag. Mass is read through the matching fragment on each
 * access.
 */
using TopDown.Interfaces;
using TopDown.SpectralProcessing;

namespace TopDown.Results;

public class ObservedIonMatch : IMatchedObservedFragment
{
    public ObservedIonMatch(IInferredNeutralMass matchingFragment, double massDifferenceDaltons,
        double massDifferencePpm, double score = 0, bool isDeltaM = false)
    {
        MatchingFragment = matchingFragment;
        MassDifferenceDaltons = massDifferenceDaltons;
        MassDifferencePpm = massDifferencePpm;
        Score = score;
        IsDeltaM = isDeltaM;
    }

    /// <summary>
    /// The setter is internal, so the back-reference is set from this assembly, for example when a
    /// MatchedTheoreticalFragment adds the match.
    /// </summary>
    public IMatchedTheoreticalFragment MatchedTheoreticalFragment { get; internal set; }

    public IInferredNeutralMass MatchingFragment { get; set; }

    public double Mass => MatchingFragment.Mass;

    public double MassDifferenceDaltons { get; set; }

    public double MassDifferencePpm { get; set; }

    public double Score { get; set; }

    public bool IsDeltaM { get; set; }

    public ObservedIonMatch CloneWithMatchingTheoreticalFragment(IMatchedTheoreticalFragment matchedTheoreticalFragment)
    {
        // MemberwiseClone makes a shallow copy: the clone shares the neutral-mass object, and only
        // its back-reference changes.
        var clone = (ObservedIonMatch)MemberwiseClone();
        clone.MatchedTheoreticalFragment = matchedTheoreticalFragment;
        return clone;
    }
}
