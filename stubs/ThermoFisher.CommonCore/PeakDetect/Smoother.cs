// Stand-in for the instrument vendor's data SDK (PeakDetect): trace smoothing, written from its callers.
using System;

namespace ThermoFisher.CommonCore.PeakDetect
{
    public static class Smoother
    {
        /// <summary>
        /// Smooths with a moving mean or a Gaussian window of SmoothingPoints points, SmoothRepeat times.
        /// The window shrinks at the ends so every point keeps its own place.
        /// </summary>
        public static double[] Smooth(SmoothingSettings settings, double[] values)
        {
            if (values == null) throw new ArgumentNullException("values");
            double[] result = (double[])values.Clone();
            int points = settings.SmoothingPoints;
            if (points < 2 || values.Length < 3) return result;
            int half = points / 2;
            double[] weights = new double[2 * half + 1];
            // A Gaussian whose window spans about +/- 2 sigma.
            double sigma = Math.Max(points / 4.0, 0.5);
            for (int k = -half; k <= half; k++)
            {
                weights[k + half] = settings.SmoothMethod == SmoothMethod.Gaussian ? Math.Exp(-0.5 * k * k / (sigma * sigma)) : 1.0;
            }

            for (int pass = 0; pass < Math.Max(1, settings.SmoothRepeat); pass++)
            {
                double[] next = new double[result.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    double sum = 0, norm = 0;
                    for (int k = -half; k <= half; k++)
                    {
                        int j = i + k;
                        if (j < 0 || j >= result.Length) continue;
                        sum += weights[k + half] * result[j];
                        norm += weights[k + half];
                    }
                    next[i] = sum / norm;
                }
                result = next;
            }
            return result;
        }
    }
}
