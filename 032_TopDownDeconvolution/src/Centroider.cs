/*
 * Turns a profile spectrum into centroids. GroupPeaks splits the m/z and intensity arrays into
 * index runs that rise and then fall, and PopulateCentroid fits a parabola through three points of
 * each run to get the apex m/z, its height, a resolution from the width at half height, and a fit
 * score. CalculateCentroidData drives both over a whole spectrum and carries its sampled noise
 * over, while FindCentroid fits one spectrum taken as a single run.
 */
using System;
using System.Collections.Generic;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class Centroider : ICentroider
    {
        /// <summary>
        /// Inclusive index range of one run in the shared input arrays; a one-point run has
        /// StartIndex equal to EndIndex.
        /// </summary>
        private struct PeakGroup
        {
            public readonly int StartIndex;
            public readonly int EndIndex;

            public PeakGroup(int startIndex, int endIndex)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
            }
        }

        public ICentroidSpectrum CalculateCentroidData(IProfileSpectrum mzIntensityData, ITolerance mzTolerance = null)
        {
            var mzValues = mzIntensityData.GetMz();
            var intensityValues = mzIntensityData.GetIntensity();

            // With a null tolerance the runs are split only by intensity shape and zeros, never by
            // m/z spacing.
            var groups = GroupPeaks(mzValues, intensityValues, mzTolerance);

            var centroidedMzValues = new double[groups.Count];
            var centroidedIntensityValues = new double[groups.Count];
            var peakScore = new double[groups.Count];
            var resolution = new double[groups.Count];

            for (var i = 0; i < groups.Count; i++)
            {
                PopulateCentroid(i, groups[i], mzValues, intensityValues, centroidedMzValues, centroidedIntensityValues, peakScore, resolution);
            }

            return new CentroidSpectrum(centroidedMzValues, centroidedIntensityValues, resolution, mzIntensityData.SampledNoise);
        }

        public virtual IEnumerable<IProfileSpectrum> GroupPeaks(IProfileSpectrum mzIntensityData, ITolerance tolerance = null)
        {
            var mzValues = mzIntensityData.GetMz();
            var intensityValues = mzIntensityData.GetIntensity();

            // Copies each run's slice of both arrays into its own ProfileSpectrum; the copies are
            // made as the result is enumerated, and again on each enumeration.
            return GroupPeaks(mzValues, intensityValues, tolerance).Select(x => new ProfileSpectrum(GetArray(mzValues, x.StartIndex, x.EndIndex - x.StartIndex + 1), GetArray(intensityValues, x.StartIndex, x.EndIndex - x.StartIndex + 1)));
        }

        /// <summary>
        /// Walks the spectrum once, left to right. Zero-intensity points start no run. From a
        /// non-zero point the run climbs while intensity strictly rises, then descends while it
        /// does not rise and stays non-zero; each step also needs the neighbouring m/z values to be
        /// within tolerance. Example with intensities 0,2,5,3,1,4,6,2: index 0 is skipped, and the
        /// first run climbs 2 to 5 and descends through 3 and 1, giving (1,4). The next run starts
        /// back at the valley and gives (4,7). An empty array gives no runs.
        /// </summary>
        private IList<PeakGroup> GroupPeaks(double[] mz, double[] intensity, ITolerance tolerance = null)
        {
            // A single point becomes one run whatever its intensity, since there is no neighbour
            // to compare with.
            if (mz.Length == 1) return new[] { new PeakGroup(0, 0) };

            var index = 0;
            var lst = new List<PeakGroup>();

            while (index < mz.Length)
            {
                var groupStartIndex = index;

                // Skip zero intensity
                if (intensity[index] == 0)
                {
                    index++;
                    continue;
                }

                index++; // Point to next index
                while (index < mz.Length)
                {
                    // If current intensity is more than the last intensity AND it is in the right mz tolerance
                    // continue iteration
                    if (intensity[index - 1] < intensity[index] && WithinTolerance(tolerance, mz[index - 1], mz[index])) index++;
                    else break;
                }
                while (index < mz.Length)
                {
                    // If current intensity is less than or equal to the last intensity AND it is in the right mz tolerance
                    // AND it is not a zero entry due to x-calibration
                    // continue iteration
                    if (intensity[index - 1] >= intensity[index] && intensity[index] != 0 && WithinTolerance(tolerance, mz[index - 1], mz[index])) index++;
                    else break;
                }
                
                lst.Add(new PeakGroup(groupStartIndex, index - 1));

                // A non-zero next point means the run ended at a valley rather than a zero, so
                // index steps back and that valley point also starts the next run. The three-point
                // minimum keeps each new run starting later; for a one-point run, stepping back
                // would restart at the same index forever.
                if (index < mz.Length && intensity[index] != 0 && (index - groupStartIndex) >= 3)
                    index--;    
            }
            return lst;
        }

        private double[] GetArray(double[] source, int startIndex, int length)
        {
            if (source == null)
                return null;

            var result = new double[length];
            Array.Copy(source, startIndex, result, 0, length);
            return result;
        }

        private bool WithinTolerance(ITolerance tolerance, double mzLow, double mzHigh)
        {
            // Only a return of zero from IsWithinTolerance counts as within; a null tolerance
            // accepts every pair.
            return tolerance == null || tolerance.IsWithinTolerance(mzLow, mzHigh) == 0;
        }

        public virtual IPeak FindCentroid(IMzSpectrum mzIntensityData)
        {
            var mz = new double[1];
            var intensity = new double[1];
            var resolution = new double[1];
            var score = new double[1];

            PopulateCentroid(0, new PeakGroup(0, (mzIntensityData.Length - 1)), mzIntensityData.GetMz(), mzIntensityData.GetIntensity(), mz, intensity, score, resolution);
            return new Peak(mz[0], intensity[0], 0, 0, resolution[0], -1, mzIntensityData.Length);
        }

        /// <summary>
        /// Writes one centroid into slot centroidIndex of the output arrays. Runs of one or two
        /// points are copied directly, and longer runs are fitted with y = a·x² + b·x + c. Indices
        /// are global, so points just outside the run are used where the run touches its edge.
        /// </summary>
        private void PopulateCentroid(int centroidIndex, PeakGroup group, double[] mz, double[] intensity, double[] outputMz, double[] outputIntensity, double[] score, double[] resolution)
        {
            var currentX = new ArraySegment<double>(mz, group.StartIndex, group.EndIndex - group.StartIndex + 1);
            var currentY = new ArraySegment<double>(intensity, group.StartIndex, group.EndIndex - group.StartIndex + 1);

            // If there is one peak then we can't do anything
            if (group.StartIndex == group.EndIndex)
            {
                outputMz[centroidIndex] = mz[group.StartIndex];
                outputIntensity[centroidIndex] = intensity[group.StartIndex];
                resolution[centroidIndex] = 0;
                score[centroidIndex] = 0;
                return;
            }

            // If there are two peaks just pick the peak with the most intensity
            if (group.StartIndex == (group.EndIndex - 1))
            {
                var index = group.StartIndex;
                if (intensity[group.StartIndex] < intensity[group.StartIndex + 1]) index = group.StartIndex + 1;

                outputMz[centroidIndex] = mz[index];
                outputIntensity[centroidIndex] = intensity[index];
                resolution[centroidIndex] = 0;
                score[centroidIndex] = 0;
                return;
            }

            var mzLow = 0.0;
            var mzMid = 0.0;
            var mzHigh = 0.0;
            var intensityLow = 0.0;
            var intensityMid = 0.0;
            var intensityHigh = 0.0;
            var foundPeakCandidate = false;

            // Do not use the last 2 points, because we are going to analyze in groups of three.
            for (var i = group.StartIndex; i <= group.EndIndex - 2; i++)
            {
                // Takes the first strict local maximum in the run; any later maximum in the same
                // run is ignored.
                if (intensity[i] < intensity[i + 1] && intensity[i + 1] > intensity[i + 2])
                {
                    mzLow = mz[i];
                    mzMid = mz[i + 1];
                    mzHigh = mz[i + 2];
                    intensityLow = intensity[i];
                    intensityMid = intensity[i + 1];
                    intensityHigh = intensity[i + 2];
                    foundPeakCandidate = true;
                    break;
                }
            }

            // Without a strict interior maximum (a run that only rises, only falls, or has a flat
            // top), the apex is placed at the end with more intensity, or the last point on a tie.
            // A zero-intensity point on the outer side makes the parabola turn down.
            if (!foundPeakCandidate)
            {
                if (intensity[group.StartIndex] > intensity[group.EndIndex])
                {
                    mzMid = mz[group.StartIndex];
                    mzHigh = mz[group.StartIndex + 1];
                    // At the array start there is no earlier m/z, so the spacing is mirrored:
                    // mzMid 500.0 and mzHigh 500.1 give mzLow 499.9.
                    if (group.StartIndex - 1 < 0) mzLow = mzMid - mzHigh + mzMid;
                    else mzLow = mz[group.StartIndex - 1];
                    intensityLow = 0;
                    intensityMid = intensity[group.StartIndex];
                    intensityHigh = intensity[group.StartIndex + 1];
                }
                else
                {
                    mzLow = mz[group.EndIndex - 1];
                    mzMid = mz[group.EndIndex];
                    if (group.EndIndex + 1 >= mz.Length) mzHigh = mzMid + mzMid - mzLow;
                    else mzHigh = mz[group.EndIndex + 1];
                    intensityLow = intensity[group.EndIndex - 1];
                    intensityMid = intensity[group.EndIndex];
                    intensityHigh = 0;
                }
            }

            var abc = MathUtility.FitQuadraticToThreePoints(mzLow, mzMid, mzHigh, intensityLow, intensityMid, intensityHigh);
            var a = abc.Item1;
            var b = abc.Item2;
            var c = abc.Item3;

            // Vertex of the parabola; substituting it back gives c - b²/4a, which equals x·b/2 + c
            // at this x. Example: points (1,1), (2,4), (3,1) fit a = -3, b = 12, c = -8, so xPeak
            // = 2 and yPeak = 2·12/2 - 8 = 4.
            var xPeak = -b / (2.0 * a);
            var yPeak = xPeak * b / 2.0 + c;

            if (yPeak < 0) throw new Exception(string.Format("Negative value calculated in centroiding!  m/zs used: {0}, {1}, {2}.  Intensities used: {3}, {4}, {5}.  Final m/z: {6}.  Final intensity: {7}.", mzLow, mzMid, mzHigh, intensityLow, intensityMid, intensityHigh, mz, intensity));

            var halfPeakHeight = yPeak / 2.0;
            var leftX = 0.0;

            int i_forResolution;
            var foundLow = false;
            // Finds the first point of the run at or above half the fitted height and interpolates
            // the left crossing between it and the point before it, which may lie outside the run.
            // If no point reaches half height, foundLow stays false and resolution stays 0.
            for (i_forResolution = group.StartIndex; i_forResolution <= group.EndIndex; i_forResolution++)
            {
                if (intensity[i_forResolution] >= halfPeakHeight)
                {
                    if (i_forResolution > 0)
                    {
                        leftX = MathUtility.LinearInterpolationToFindX(halfPeakHeight, mz[i_forResolution - 1], intensity[i_forResolution - 1], mz[i_forResolution], intensity[i_forResolution]);
                        foundLow = true;
                    }
                    else
                    {
                        // At global index 0 there is no earlier point, so the interpolation uses a
                        // zero-intensity point placed one spacing to the left.
                        var previousDistance = mz[group.StartIndex + 1] - mz[group.StartIndex];
                        leftX = MathUtility.LinearInterpolationToFindX(halfPeakHeight, mz[group.StartIndex] - previousDistance, 0, mz[group.StartIndex], intensity[group.StartIndex]);
                        foundLow = true;
                    }

                    break;
                }
            }

            // The left loop exits by break without its increment, so this moves past the left
            // crossing point. With no crossing found the index ends at EndIndex + 2, neither
            // right-side step runs, and rightX stays 0.
            i_forResolution++;

            var rightX = 0.0;
            // When the left crossing is the last point of the run, the right edge is taken from a
            // zero-intensity point placed one spacing past the end.
            if (i_forResolution == group.EndIndex + 1)
            {
                var endDistance = mz[group.EndIndex] - mz[group.EndIndex - 1];
                rightX = MathUtility.LinearInterpolationToFindX(halfPeakHeight, mz[group.EndIndex], intensity[group.EndIndex], mz[group.EndIndex] + endDistance, 0);
            }
            // Scans right for the first point at or below half height and interpolates against its
            // left neighbour; if the run ends still above half height, a zero point one spacing
            // past the end is used.
            for (; i_forResolution <= group.EndIndex; i_forResolution++)
            {
                if (intensity[i_forResolution] <= halfPeakHeight)
                {
                    rightX = MathUtility.LinearInterpolationToFindX(halfPeakHeight, mz[i_forResolution - 1], intensity[i_forResolution - 1], mz[i_forResolution], intensity[i_forResolution]);
                    break;
                }

                if (i_forResolution >= group.EndIndex)
                {
                    var nextDistance = mz[i_forResolution] - mz[i_forResolution - 1];
                    rightX = MathUtility.LinearInterpolationToFindX(halfPeakHeight, mz[i_forResolution], intensity[i_forResolution], mz[i_forResolution] + nextDistance, 0);
                    break;
                }
            }

            var resolutionRes = 0.0;
            // Resolution is apex m/z over the full width at half maximum; xPeak 1000 with width
            // 0.02 gives 50000.
            if (foundLow)
            {
                var width = rightX - leftX;
                resolutionRes = xPeak / width;
            }

            // The score is the coefficient of determination of the fitted parabola against every
            // point of the run, not just the three fitted ones.
            var scoreRes = MathUtility.CoefficientOfDetermination(currentX, currentY, d => c + d * (b + d * a));

            outputMz[centroidIndex] = xPeak;
            outputIntensity[centroidIndex] = yPeak;
            resolution[centroidIndex] = resolutionRes;
            score[centroidIndex] = scoreRes;
        }
    }
}
