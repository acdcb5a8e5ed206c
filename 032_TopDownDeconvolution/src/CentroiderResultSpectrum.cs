/*
 * Extends a centroid spectrum with two more per-peak arrays, a fit score and a count of merged
 * points, kept parallel to the m/z, intensity and resolution arrays. CreateFromPeaks builds one
 * from any peak collection by copying each peak's five fields into slot i, in the collection's
 * enumeration order. An empty collection gives empty arrays.
 */
using System.Collections.Generic;

namespace TopDown.Deconvolution
{
    public class CentroiderResultSpectrum : CentroidSpectrum
    {
        /// <summary>
        /// NumPointsMerged and Score keep the caller's arrays as passed.
        /// </summary>
        public CentroiderResultSpectrum(double[] mz, double[] intensity, double[] resolution, int[] numPointsMerged, double[] score, ISampledNoise sampledNoise = null) : base(mz, intensity, resolution, sampledNoise)
        {
            NumPointsMerged = numPointsMerged;
            Score = score;
        }

        public static CentroiderResultSpectrum CreateFromPeaks(ICollection<IPeak> mzIntensityPairs, ISampledNoise noise)
        {
            var mz = new double[mzIntensityPairs.Count];
            var intensity = new double[mzIntensityPairs.Count];
            var resolution = new double[mzIntensityPairs.Count];
            var score = new double[mzIntensityPairs.Count];
            var numPointsUsed = new int[mzIntensityPairs.Count];

            var i = 0;
            foreach (var peak in mzIntensityPairs)
            {
                mz[i] = peak.Mz;
                intensity[i] = peak.Intensity;
                resolution[i] = peak.Resolution;
                score[i] = peak.Score;
                numPointsUsed[i] = peak.NumPointsMerged;
                i++;
            }

            return new CentroiderResultSpectrum(mz, intensity, resolution, numPointsUsed, score, noise);
        }

        public double[] Score { get; }
        public int[] NumPointsMerged { get; }
    }
}
