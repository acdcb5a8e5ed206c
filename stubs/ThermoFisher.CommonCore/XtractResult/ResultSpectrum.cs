// Stand-in for the instrument vendor's data SDK (XtractResult): a spectrum held by the results, written from its callers.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.XtractResult
{
    /// <summary>Peaks sorted by mass.</summary>
    public class ResultSpectrum
    {
        private double[] _masses;
        private double[] _intensities;

        public ResultSpectrum()
        {
        }

        public ResultSpectrum(IList<double> masses, IList<double> intensities)
        {
            _masses = new double[masses.Count];
            _intensities = new double[masses.Count];
            masses.CopyTo(_masses, 0);
            intensities.CopyTo(_intensities, 0);
            Array.Sort(_masses, _intensities);
        }

        /// <summary>The masses, or null when the spectrum holds none.</summary>
        public double[] MassArray()
        {
            return _masses;
        }

        /// <summary>Replaces the masses; intensities are kept where they exist and zero elsewhere.</summary>
        public void MassArray(double[] masses)
        {
            double[] intensities = new double[masses == null ? 0 : masses.Length];
            if (_intensities != null) Array.Copy(_intensities, intensities, Math.Min(_intensities.Length, intensities.Length));
            _masses = masses;
            _intensities = intensities;
        }

        public double[] IntensityArray()
        {
            return _intensities;
        }

        public double GetMass(int index)
        {
            return _masses[index];
        }

        public double GetIntensity(int index)
        {
            return _intensities[index];
        }

        /// <summary>
        /// Index of the peak nearest to <paramref name="mass"/>. With <paramref name="withinTolerance"/> the peak
        /// must lie within <paramref name="tolerance"/>, else -1. Without <paramref name="nearest"/> the first
        /// peak within tolerance is taken.
        /// </summary>
        public int GetPeakIndex(double mass, bool nearest, bool withinTolerance, double tolerance)
        {
            if (_masses == null || _masses.Length == 0) return -1;
            int best = -1;
            double bestDelta = double.MaxValue;
            for (int i = 0; i < _masses.Length; i++)
            {
                double delta = Math.Abs(_masses[i] - mass);
                if (withinTolerance && delta > tolerance) continue;
                if (!nearest) return i;
                if (delta < bestDelta)
                {
                    bestDelta = delta;
                    best = i;
                }
            }
            return best;
        }
    }
}
