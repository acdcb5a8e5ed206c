using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// Makes one shifted fragment of an observed fragment for an ion type and isotope offset.
    /// </summary>
    public interface IShiftedFragmentFactory
    {
        IShiftedFragment CreateShiftedFragment(double shift, IInferredNeutralMass fragment, IIonType ionType,
            int isotopeOffsets, double deltaM, ITolerance tolerance);
    }
}
