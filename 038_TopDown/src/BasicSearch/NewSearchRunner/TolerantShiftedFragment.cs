/*
 * Matching uses an explicit mass window stored on the shifted fragment. Theoretical masses are
 * ranked against that window. A delta-M copy lowers both the shifted mass and the window by the
 * same amount.
 */
using System.Runtime.CompilerServices;
using TopDown.Search;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDownProteomics;

namespace TopDown.BasicSearch.NewSearchRunner;

public class TolerantShiftedFragment : ShiftedFragment
{
    public TolerantShiftedFragment(double shiftedMass, IInferredNeutralMass fragment, IIonType ionType, int isotopeOffsets, double deltaM, ITolerance tolerance, Range matchWindow) : base(shiftedMass, fragment, ionType, isotopeOffsets, deltaM, tolerance)
    {
        MatchWindow = matchWindow;
    }

    public Range MatchWindow { get; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int IsWithinMatchWindow(double theoreticalMass)
    {
        // Returns -1 below the window, 1 above it and 0 inside; both bounds count as inside, so a
        // window of [99.9, 100.1] gives 0 for 100.1.
        return theoreticalMass < MatchWindow.Min ? -1 :
            theoreticalMass > MatchWindow.Max ? 1 : 0;
    }

    public override IShiftedFragment CreatedDeltaMFragment(double deltaM)
    {
        var shiftedMass = ShiftedMass - deltaM;
        // The window moves with the mass, so the copy matches theoretical masses deltaM lower than
        // the source fragment did.
        var matchWindow = new Range(MatchWindow.Min - deltaM, MatchWindow.Max - deltaM);
        return new TolerantShiftedFragment(shiftedMass, Fragment, IonType, IsotopeOffsets, deltaM, Tolerance, matchWindow);
    }


}
