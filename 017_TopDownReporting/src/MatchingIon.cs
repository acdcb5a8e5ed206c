using TopDown.Biochemistry;
using TopDown.ResultReport;

namespace TopDown.Reporting;

/// <summary>
/// One matched fragment ion of a spectrum match, keyed by the ion type id string rather than a
/// series letter.
/// </summary>
public class MatchingIon : IMatchingIon
{
    public MatchingIon(string ionTypeId, double observedMz, double theoreticalMz, int charge, int ionNumber, int cleavageSiteIndex, bool isDeltaM, double? appliedPpmShift)
    {
        IonTypeId = ionTypeId;
        ObservedMz = observedMz;
        TheoreticalMz = theoreticalMz;
        Charge = charge;
        IonNumber = ionNumber;
        CleavageSiteIndex = cleavageSiteIndex;
        IsDeltaM = isDeltaM;
        AppliedPpmShift = appliedPpmShift;
    }

    public string IonTypeId { get; }

    public TopDown.MassSpectrometry.IIonType IonType { get; set; }

    public double ObservedMz { get; }

    public double TheoreticalMz { get; }

    /// <summary>
    /// Ion Charge
    /// </summary>
    public int Charge { get; }

    /// <summary>
    /// E.g., 11 for b11+++, y3++++++, etc
    /// </summary>
    public int IonNumber { get; }

    /// <summary>
    /// 0-based cleavage position. For instance:
    /// An "a" ion that is the fragment NH2+-(...)-K+11 would have PrsmMatchingIon.CleavageSiteIndex = 4, since the cleavage site is between the 5th and the 6th amino acids.
    /// A "z" ion that is the fragment NH2+-(...)-K-C0NH2 would have PrsmMatchingIon.CleavageSiteIndex = 4, since the cleavage site is between the 5th and the 6th amino acids.
    /// </summary>
    public int CleavageSiteIndex { get; }
    /// <summary>
    /// True when the ion was matched as a mass-shifted variant; the MSPathFinder reader always
    /// passes false.
    /// </summary>
    public bool IsDeltaM { get; }
    /// <summary>
    /// Null when no ppm correction was applied, as for every ion read from MSPathFinder files.
    /// </summary>
    public double? AppliedPpmShift { get; }
}
