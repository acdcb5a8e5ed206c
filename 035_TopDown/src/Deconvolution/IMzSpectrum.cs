/*
 * An m/z and intensity spectrum that also carries its sampled noise.
 */
namespace TopDown.Deconvolution
{
    public interface IMzSpectrum : IMzIntensityData
    {
        ISampledNoise SampledNoise { get; }
    }
}
