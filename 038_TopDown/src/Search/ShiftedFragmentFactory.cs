/*
 * Builds a ShiftedFragment whose ShiftedMass is the fragment's mass minus shift, e.g. a mass of
 * 1500 with a shift of 18 gives 1482.
 */
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Search
{
    public class ShiftedFragmentFactory : IShiftedFragmentFactory
    {
        public IShiftedFragment CreateShiftedFragment(double shift, IInferredNeutralMass fragment, IIonType ionType,
            int isotopeOffsets, double deltaM, ITolerance tolerance)
        {
            return new ShiftedFragment(fragment.Mass - shift, fragment, ionType, isotopeOffsets, deltaM, tolerance);
        }
    }
}
