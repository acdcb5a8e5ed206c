/*
 * Declares the monoisotopic m/z of one charge state and a theoretical isotope fit for it.
 */
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface IIsotopicallyResolvedChargeStatePosition
    {
        int Charge { get; }

        double MonoisotopicMz { get; }

        IMzIntensityData GetTheoreticalIsotopeFit();
    }
}
