using System;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// A spectrum of m/z and intensity points with the noise sampled alongside; serializable so it
    /// can be sent to a helper process.
    /// </summary>
    [Serializable]
    public class MzSpectrum : MzIntensityData, IMzSpectrum
    {
        public MzSpectrum(double[] mz, double[] intensity, ISampledNoise sampledNoise = null)
            : base(mz, intensity)
        {
            SampledNoise = sampledNoise;
        }

        public ISampledNoise SampledNoise { get; set; }
    }
}
