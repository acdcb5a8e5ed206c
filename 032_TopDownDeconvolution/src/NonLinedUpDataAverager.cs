/*
 * Averages centroid spectra from several scans that do not share an m/z axis. The inputs are
 * merged into one spectrum and walked in order. A peak joins its predecessor's group when it lies
 * within that peak's m/z divided by its resolution. Each group becomes one peak with the
 * intensity-weighted mean m/z, the summed intensity divided by the scan count, and the group's
 * resolution combined through ReplaceIfLess. Noise is averaged only when every input spectrum
 * carries sampled noise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class NonLinedUpDataAverager
    {
        public ICentroidSpectrum Average(InstrumentData.IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            return Average(scanIndexes.Select(fileReader.GetCentroidScanData).ToArray());
        }
        public ICentroidSpectrum Average(IList<ICentroidSpectrum> mzIntensityDatas)
        {
            // A single spectrum is returned as it is, with no grouping and its own noise.
            if (mzIntensityDatas.Count == 1)
                return mzIntensityDatas[0];

            var combined = SpectrumUtility.Merge(mzIntensityDatas);
            // An empty merge is returned before GroupPeaks runs, which needs at least one point.
            if (combined.Length == 0)
                return combined;
            // Divisor for every group. Example: a peak found in only 1 of 4 scans keeps a quarter
            // of its intensity.
            var totalScans = mzIntensityDatas.Count;
            var averagedPeaks = new List<IPeak>();
            foreach (var group in GroupPeaks(combined))
            {
                var peak = AverageData(group, totalScans);
                averagedPeaks.Add(peak);
            }
            ISampledNoise noise = null;
            var noises = new List<ISampledNoise>();
            foreach (var spec in mzIntensityDatas)
            {
                if (spec.SampledNoise == null) break;
                noises.Add(spec.SampledNoise);
            }
            if (noises.Count == mzIntensityDatas.Count)
            {
                noise = new SampledNoiseAverager().Average(noises);
            }
            return CentroiderResultSpectrum.CreateFromPeaks(averagedPeaks, noise);
        }

        /// <summary>
        /// Yields contiguous slices of the merged spectrum as small spectra with no noise. Each
        /// peak is compared only with the one just before it, so a chain of close peaks can span
        /// more than one peak width.
        /// </summary>
        private IEnumerable<ICentroidSpectrum> GroupPeaks(ICentroidSpectrum mzIntensityData)
        {
            var mz = mzIntensityData.GetMz();
            var resolution = mzIntensityData.GetResolution();

            var start = 0;
            var end = start;
            for (var i = 1; i < mzIntensityData.Length; i++)
            {
                if (ShouldBeGrouped(mz, resolution, i))
                {
                    end = i;
                }
                else
                {
                    var length = end - start + 1;
                    var peakSetMz = new double[length];
                    var peakSetIntensity = new double[length];
                    var peakSetResolution = new double[length];
                    Array.Copy(mzIntensityData.GetMz(), start, peakSetMz, 0, length);
                    Array.Copy(mzIntensityData.GetIntensity(), start, peakSetIntensity, 0, length);
                    Array.Copy(mzIntensityData.GetResolution(), start, peakSetResolution, 0, length);
                    yield return new CentroidSpectrum(peakSetMz, peakSetIntensity, peakSetResolution, null);
                    start = i;
                    end = i;
                }
            }
            var length2 = end - start + 1;
            var peakSetMz2 = new double[length2];
            var peakSetIntensity2 = new double[length2];
            var peakSetResolution2 = new double[length2];
            Array.Copy(mzIntensityData.GetMz(), start, peakSetMz2, 0, length2);
            Array.Copy(mzIntensityData.GetIntensity(), start, peakSetIntensity2, 0, length2);
            Array.Copy(mzIntensityData.GetResolution(), start, peakSetResolution2, 0, length2);
            yield return new CentroidSpectrum(peakSetMz2, peakSetIntensity2, peakSetResolution2, null);
        }

        private bool ShouldBeGrouped(double[] mz, double[] resolution, int i)
        {
            var curMz = mz[i];
            var prevMz = mz[i - 1];
            var prevRes = resolution[i - 1];
            // Example: previous m/z 500 at resolution 50000 gives a width of 0.01, so 500.008
            // joins the group. A resolution of zero or below requires identical m/z.
            return prevRes <= 0 ? curMz == prevMz : curMz <= prevMz + prevMz / prevRes;
        }

        private Peak AverageData(ICentroidSpectrum group, int numScans)
        {
            var intensity = 0.0;
            // Starts at positive infinity and is passed through ReplaceIfLess with each peak's
            // resolution.
            var resolution = Double.PositiveInfinity;
            var mean = 0.0;

            var mzs = group.GetMz();
            var intensities = group.GetIntensity();
            var resolutions = group.GetResolution();
            for (var i = 0; i < group.Length; i++)
            {
                intensity += intensities[i];
                MathUtility.ReplaceIfLess(resolutions[i], ref resolution);
                mean += mzs[i] * intensities[i];
            }
            // Example: 500.000 at intensity 100 and 500.004 at intensity 300 give a mean of
            // 500.003 and a total intensity of 400. A group whose intensities are all zero gives
            // 0/0, which is NaN.
            mean = mean / intensity;

            return new Peak(mean, intensity / numScans, 0, 0, resolution, 0, group.Length);
        }
    }
}
