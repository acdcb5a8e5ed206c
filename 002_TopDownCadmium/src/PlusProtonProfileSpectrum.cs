/*
 * Wraps a profile spectrum so that every m/z, and each sampled-noise m/z, reads one proton mass
 * higher. Intensities, length and scan range come unchanged from the original, and Create computes
 * the shifted arrays once.
 */
using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium
{
    public class PlusProtonProfileSpectrum : IProfileSpectrum
    {
        private IProfileSpectrum _original;
        private double[] _mz;
        private ISampledNoise? _sampledNoise;


        /// <summary>
        /// Takes mz as is; Create is where the proton is added. The array should match the
        /// original's Length.
        /// </summary>
        public PlusProtonProfileSpectrum(IProfileSpectrum original, double[] mz, ISampledNoise? sampledNoise)
        {
            _original = original;
            _mz = mz;
            _sampledNoise = sampledNoise;
        }

        public static PlusProtonProfileSpectrum Create(IProfileSpectrum original)
        {
            // Example: 1200.5 becomes 1201.507276466621.
            double proton = 1.007276466621;
            var mz = original.GetMz().Select(m => m + proton).ToArray();
            ISampledNoise? sampledNoise = null;
            if (original.SampledNoise is not null)
            {
                sampledNoise = new SampledNoise(original.SampledNoise.GetMz().Select(m => m + proton).ToArray(), original.SampledNoise.GetIntensity(), original.SampledNoise.GetBaseline());
            }
            return new PlusProtonProfileSpectrum(original, mz, sampledNoise);
        }

        public double ScanRangeLow => _original.ScanRangeLow;

        public double ScanRangeHigh => _original.ScanRangeHigh;

        public ISampledNoise? SampledNoise => _sampledNoise;

        public double FirstMz => _mz[0];

        public double LastMz => _mz[_mz.Length - 1];

        public int Length => _original.Length;

        public double[] GetIntensity()
        {
            return _original.GetIntensity();
        }

        public double[] GetMz()
        {
            // Hands out the stored array, not a copy.
            return _mz;
        }
    }
}
