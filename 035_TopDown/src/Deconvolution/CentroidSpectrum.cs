using System;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// A centroid spectrum of the older deconvolution contracts: one point per peak, with the
    /// resolution of each peak when it is known.
    /// </summary>
    [Serializable]
    public class CentroidSpectrum : MzSpectrum, ICentroidSpectrum
    {
        private readonly double[] _resolution;

        public CentroidSpectrum(double[] mz, double[] intensity, double[] resolution, ISampledNoise sampledNoise = null)
            : base(mz, intensity, sampledNoise)
        {
            _resolution = resolution;
        }

        public double[] GetResolution()
        {
            return _resolution;
        }

        /// <summary>
        /// Noise and baseline at each peak are interpolated between the sampled noise points around
        /// it (held at the last point past the end); without sampled noise they are zero, as is a
        /// missing resolution.
        /// </summary>
        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            var mz = GetMz();
            var noise = new double[Length];
            var baseline = new double[Length];

            if (SampledNoise != null && SampledNoise.Length > 0)
            {
                var noiseMz = SampledNoise.GetMz();
                var noiseLevel = SampledNoise.GetIntensity();
                var noiseBaseline = SampledNoise.GetBaseline();
                var index = 0;

                for (var i = 0; i < mz.Length; i++)
                {
                    while (index < noiseMz.Length - 1 && noiseMz[index + 1] < mz[i])
                        index++;

                    if (index == noiseMz.Length - 1)
                    {
                        noise[i] = noiseLevel[index];
                        baseline[i] = noiseBaseline[index];
                    }
                    else
                    {
                        noise[i] = MathUtility.LinearInterpolationToFindY(mz[i], noiseMz[index], noiseLevel[index], noiseMz[index + 1], noiseLevel[index + 1]);
                        baseline[i] = MathUtility.LinearInterpolationToFindY(mz[i], noiseMz[index], noiseBaseline[index], noiseMz[index + 1], noiseBaseline[index + 1]);
                    }
                }
            }

            return new CentroidSpectrumFullData(mz, GetIntensity(), baseline, noise, _resolution ?? new double[Length]);
        }
    }
}
