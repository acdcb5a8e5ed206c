/*
 * Declares noise samples as m/z and intensity data plus a baseline array.
 */
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface ISampledNoise : IMzIntensityData
    {
        double[] GetBaseline();
    }
}
