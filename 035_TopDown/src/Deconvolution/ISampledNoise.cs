/*
 * Sampled noise as m/z and intensity arrays, with a baseline array as well.
 */
namespace TopDown.Deconvolution
{
    public interface ISampledNoise : IMzIntensityData
    {
        double[] GetBaseline();
    }
}
