/*
 * Builds the shifted m/z arrays once in Create, so later calls return stored arrays. Both
 * scan-range bounds, the length and the intensities pass through from the wrapped spectrum without
 * any shift.
 */
using System.Linq;
using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium
{
    /// <summary>
    /// Centroid counterpart of PlusProtonProfileSpectrum. Only m/z (also in the full centroid data)
    /// and sampled noise are shifted; resolution comes from the original unshifted.
    /// </summary>
    public class PlusProtonCentroidSpectrum : ICentroidSpectrum
    {
        private ICentroidSpectrum _original;
        private double[] _mz;
        private ISampledNoise? _sampledNoise;

        /// <summary>
        /// Stores mz as given without adding anything, so direct callers must pass already shifted
        /// values. The array needs as many entries as the original has, since Length comes from it.
        /// </summary>
        public PlusProtonCentroidSpectrum(ICentroidSpectrum original, double[] mz, ISampledNoise? sampledNoise)
        {
            _original = original;
            _mz = mz;
            _sampledNoise = sampledNoise;
        }

        public static PlusProtonCentroidSpectrum Create(ICentroidSpectrum original)
        {
            // Proton mass in daltons; an m/z of 500.0 becomes 501.007276466621.
            double proton = 1.007276466621;
            var mz = original.GetMz().Select(m => m + proton).ToArray();
            ISampledNoise? sampledNoise = null;
            if (original.SampledNoise is not null)
            {
                // Built only when the original has sampled noise; its intensities and baselines
                // are reused and only its m/z values move.
                sampledNoise = new SampledNoise(original.SampledNoise.GetMz().Select(m => m + proton).ToArray(), original.SampledNoise.GetIntensity(), original.SampledNoise.GetBaseline());
            }
            return new PlusProtonCentroidSpectrum(original, mz, sampledNoise);
        }

        public double ScanRangeLow => _original.ScanRangeLow;

        public double ScanRangeHigh => _original.ScanRangeHigh;

        public ISampledNoise? SampledNoise => _sampledNoise;

        /// <summary>
        /// Both read the shifted array, so an empty spectrum makes them throw.
        /// </summary>
        public double FirstMz => _mz[0];

        public double LastMz => _mz[_mz.Length - 1];

        public int Length => _original.Length;

        public double[] GetIntensity()
        {
            return _original.GetIntensity();
        }

        public double[] GetMz()
        {
            // Returns the stored array itself, so a caller's changes show up in later calls and in
            // GetFullCentroidData.
            return _mz;
        }

        public double[] GetResolution()
        {
            return _original.GetResolution();
        }

        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            // The original's data with its m/z values shifted as in GetMz.
            var full = _original.GetFullCentroidData();
            return new CentroidSpectrumFullData(_mz, full.Intensity, full.Baseline, full.Noise, full.Resolution);
        }
    }
}
