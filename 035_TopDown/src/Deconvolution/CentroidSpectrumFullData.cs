/*
 * Stores one centroid spectrum as m/z values plus intensity, baseline, noise and resolution
 * arrays, keeping the arrays passed in rather than copying them.
 */
namespace TopDown.Deconvolution
{
    public class CentroidSpectrumFullData : ICentroidSpectrumFullData
    {
        public CentroidSpectrumFullData(double[] mz, double[] intensity, double[] baseline, double[] noise, double[] resolution)
        {
            Mz = mz;
            Intensity = intensity;
            Baseline = baseline;
            Noise = noise;
            Resolution = resolution;
        }

        /// <summary>
        /// A null Mz gives Length 0, FirstMz 0 and LastMz double.MaxValue; Mz {100, 200, 300} gives
        /// 3, 100 and 300.
        /// </summary>
        public int Length => Mz?.Length ?? 0;

        public double FirstMz => Mz?[0] ?? 0;

        public double LastMz => Mz?[Length - 1] ?? double.MaxValue;

        public double[] GetMz()
        {
            return Mz;
        }

        public double[] GetIntensity()
        {
            return Intensity;
        }

        public double[] Mz { get; }
        public double[] Intensity { get; }
        public double[] Baseline { get; }
        public double[] Noise { get; }
        public double[] Resolution { get; }
        
    }
}
