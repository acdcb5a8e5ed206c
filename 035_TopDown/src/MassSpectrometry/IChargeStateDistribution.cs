/*
 * Declares charge-state m/z and intensity data that can expand an isotopic distribution into
 * further m/z and intensity data.
 */
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface IChargeStateDistribution : IMzIntensityData
    {
        IMzIntensityData ExpandIsotopicDistribution(IIsotopicDistribution isotopicDistribution);
    }
}
