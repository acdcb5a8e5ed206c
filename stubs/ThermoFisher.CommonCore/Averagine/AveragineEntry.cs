// Stand-in for the instrument vendor's data SDK (Averagine): one isotope distribution, written from its callers.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Averagine
{
    /// <summary>
    /// The isotope distribution of an averagine molecule of one mass. Intensities are percent of the most
    /// abundant isotope; entry i lies i isotope steps above the monoisotopic peak.
    /// </summary>
    [Serializable]
    public class AveragineEntry
    {
        private int _firstLimited;
        private int _limitedCount;

        public AveragineEntry(double monoisotopicMass, double averageMass, IList<double> intensities)
        {
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            double max = 0;
            for (int i = 0; i < intensities.Count; i++)
            {
                if (intensities[i] > max)
                {
                    max = intensities[i];
                    IndexOfMostAbundant = i;
                }
            }
            Intensities = new double[intensities.Count];
            for (int i = 0; i < intensities.Count; i++) Intensities[i] = max > 0 ? 100.0 * intensities[i] / max : 0;
            _firstLimited = 0;
            _limitedCount = Intensities.Length;
        }

        public double MonoisotopicMass { get; private set; }

        public double AverageMass { get; private set; }

        public double[] Intensities { get; private set; }

        public int IndexOfMostAbundant { get; private set; }

        /// <summary>Index of the most abundant isotope within the limited entries.</summary>
        public int IndexOfMostAbundantLimited
        {
            get { return IndexOfMostAbundant - _firstLimited; }
        }

        /// <summary>
        /// Keeps the run of isotopes around the most abundant one whose intensity is at least
        /// <paramref name="minPercent"/> percent of it, and returns how many are kept.
        /// </summary>
        public int LimitEntriesByMinThreshold(double minPercent)
        {
            int first = IndexOfMostAbundant;
            int last = IndexOfMostAbundant;
            while (first - 1 >= 0 && Intensities[first - 1] >= minPercent) first--;
            while (last + 1 < Intensities.Length && Intensities[last + 1] >= minPercent) last++;
            _firstLimited = first;
            _limitedCount = last - first + 1;
            return _limitedCount;
        }

        /// <summary>Percent intensity of limited entry i.</summary>
        public double GetLimitedIntensity(int i)
        {
            if (i < 0 || i >= _limitedCount) throw new ArgumentOutOfRangeException("i");
            return Intensities[_firstLimited + i];
        }
    }
}
