/*
 * Builds tolerant shifted fragments by taking the tolerance range around the observed fragment
 * mass and moving it down by the shift. The window then brackets the shifted mass fragment.Mass -
 * shift.
 */
using TopDown.Search;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDownProteomics;

namespace TopDown.BasicSearch.NewSearchRunner;

public class TolerantShiftedFragmentFactory : IShiftedFragmentFactory
{
    public IShiftedFragment CreateShiftedFragment(double shift, IInferredNeutralMass fragment,
        IIonType ionType, int isotopeOffsets, double deltaM, ITolerance tolerance)
    {
        var matchWindow = tolerance.MassRangeFromObservedMass(fragment.Mass);
        // For example, a range of [999.99, 1000.01] with a shift of 1 becomes [998.99, 999.01].
        matchWindow = new Range(matchWindow.Min - shift, matchWindow.Max - shift);

        return new TolerantShiftedFragment(fragment.Mass - shift, fragment, ionType, isotopeOffsets, deltaM, tolerance, matchWindow);
    }
}
