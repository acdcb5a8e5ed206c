using System;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Noise level and baseline sampled at a few m/z values across a spectrum.
    /// </summary>
    [Serializable]
    public class SampledNoise : MzIntensityData, ISampledNoise
    {
        private readonly double[] _baseline;

        public SampledNoise(double[] mz, double[] noise, double[] baseline)
            : base(mz, noise)
        {
            _baseline = baseline;
        }

        public double[] GetBaseline()
        {
            return _baseline;
        }
    }
}
