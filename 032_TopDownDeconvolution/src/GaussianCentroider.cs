/*
 * Centroids a peak by fitting a parabola to the logarithms of three intensities around its first
 * local maximum, which is the same as fitting a Gaussian to the raw values. A spectrum of one or
 * two points, or one with no strict local maximum, returns a raw point. A non-finite a coefficient
 * falls back to the base class's plain parabola.
 */
using System;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class GaussianCentroider : Centroider
    {
        public override IPeak FindCentroid(IMzSpectrum mzIntensityData)
        {
            var mz = mzIntensityData.GetMz();
            var intensity = mzIntensityData.GetIntensity();

            if (mzIntensityData.Length == 1) return new Peak(mz[0], intensity[0]);

            if (mzIntensityData.Length == 2)
            {
                var index = 0;
                if (intensity[0] < intensity[1]) index = 1;
                return new Peak(mz[index], intensity[index]);
            }

            var expQuadParams = GetExponentiatedQuadraticParams(mz, intensity, mzIntensityData.Length);
            if (expQuadParams == null) return new Peak(mz[0], intensity[0]);
            if (!double.IsFinite(expQuadParams.Item1)) return base.FindCentroid(mzIntensityData);
            var a = expQuadParams.Item1;
            var b = expQuadParams.Item2;
            var c = expQuadParams.Item3;

            // For a Gaussian, ln y = c + b·x + a·x² with a = -1/(2σ²), so the apex is the
            // log-parabola's vertex and its height is e raised to the vertex value.
            var xPeak = -b / (2.0 * a);
            var yPeak = Math.Exp(xPeak * b / 2.0 + c);
            
            // This value is σ², and sqrt(8·ln 2·σ²) is the full width at half maximum. Example:
            // intensities 1, 4, 1 at m/z 1, 2, 3 give a = -ln 4, σ² ≈ 0.361, a width of √2 and a
            // resolution of 2/√2 ≈ 1.41.
            var inverseLnOfHalfYPeak = -1 / (2.0 * a);
            var resolutionRes = xPeak / Math.Sqrt(8 * Math.Log(2) * inverseLnOfHalfYPeak);

            // The score covers the whole input and is taken against the raw intensities, not their
            // logarithms.
            var scoreRes = MathUtility.CoefficientOfDetermination(mz, intensity, d => Math.Exp(c + d * (b + d * a)));

            return new Peak(xPeak, yPeak, 0, 0, resolutionRes, scoreRes, mzIntensityData.Length);
        }

        // pass in this way for speed, as this is called a **lot** in components
        protected Tuple<double, double, double> GetExponentiatedQuadraticParams(double[] mz, double[] intensity, int length)
        {
            var xLow = 0.0;
            var xMid = 0.0;
            var xHigh = 0.0;
            var yLow = 0.0;
            var yMid = 0.0;
            var yHigh = 0.0;

            var foundPeakCandidate = false;
            // Do not use the last 2 points, because we are going to analyze in groups of three.
            for (var i = 0; i < length - 2; i++)
            {
                var currentIntensity = intensity;
                if (currentIntensity[i] < currentIntensity[i + 1] && currentIntensity[i + 1] > currentIntensity[i + 2])
                {
                    var currentMz = mz;
                    xLow = currentMz[i];
                    xMid = currentMz[i + 1];
                    xHigh = currentMz[i + 2];
                    // A zero beside the apex gives a log of negative infinity and a fit that is not
                    // finite; FindCentroid then fits the raw intensities instead.
                    yLow = Math.Log(currentIntensity[i]);
                    yMid = Math.Log(currentIntensity[i + 1]);
                    yHigh = Math.Log(currentIntensity[i + 2]);
                    foundPeakCandidate = true;
                    break;
                }
            }

            if (!foundPeakCandidate) return null;

            return MathUtility.FitQuadraticToThreePoints(xLow, xMid, xHigh, yLow, yMid, yHigh);
        }
    }
}
