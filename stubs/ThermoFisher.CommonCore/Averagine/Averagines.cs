// Stand-in for the instrument vendor's data SDK (Averagine): averagine isotope distributions, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ThermoFisher.CommonCore.Averagine
{
    /// <summary>
    /// Isotope distributions of the averagine residue (C4.9384 H7.7583 N1.3577 O1.4773 S0.0417) scaled to a
    /// mass, worked out by convolving the elements' natural isotope abundances. A table file, when given, holds
    /// one line per mass: "monoisotopic mass, average mass, intensity 0, intensity 1, ..." and is interpolated.
    /// </summary>
    public class Averagines
    {
        public const double AveragineMonoisotopicMass = 111.0543052;
        public const double AveragineAverageMass = 111.1253600;
        public const double IsotopeStep = 1.00235;

        private static readonly double[] Counts = { 4.9384, 7.7583, 1.3577, 1.4773, 0.0417 };

        // Abundance by nominal mass shift for C, H, N, O, S.
        private static readonly double[][] Abundances =
        {
            new[] { 0.9893, 0.0107 },
            new[] { 0.999885, 0.000115 },
            new[] { 0.99636, 0.00364 },
            new[] { 0.99757, 0.00038, 0.00205 },
            new[] { 0.9499, 0.0075, 0.0425, 0.0, 0.0001 }
        };

        private readonly List<AveragineEntry> _table = new List<AveragineEntry>();

        public Averagines()
        {
        }

        public Averagines(string tableFileName)
        {
            if (string.IsNullOrEmpty(tableFileName) || !File.Exists(tableFileName)) return;
            foreach (string line in File.ReadAllLines(tableFileName))
            {
                string[] parts = line.Split(new[] { ',', ';', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3) continue;
                double[] values = new double[parts.Length];
                bool ok = true;
                for (int i = 0; i < parts.Length && ok; i++) ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                if (!ok) continue;
                List<double> intensities = new List<double>();
                for (int i = 2; i < values.Length; i++) intensities.Add(values[i]);
                _table.Add(new AveragineEntry(values[0], values[1], intensities));
            }
            _table.Sort((a, b) => a.MonoisotopicMass.CompareTo(b.MonoisotopicMass));
        }

        public int Count
        {
            get { return _table.Count; }
        }

        /// <summary>
        /// The distribution for a monoisotopic mass: interpolated between the two nearest table lines, or worked
        /// out from the averagine formula when there is no table.
        /// </summary>
        public AveragineEntry GetInterpolatedAveragineDistribution(double mass)
        {
            if (mass <= 0) throw new ArgumentOutOfRangeException("mass");
            if (_table.Count == 0) return Calculate(mass);
            if (mass <= _table[0].MonoisotopicMass || _table.Count == 1) return Shift(_table[0], mass);
            if (mass >= _table[_table.Count - 1].MonoisotopicMass) return Shift(_table[_table.Count - 1], mass);
            int hi = 1;
            while (_table[hi].MonoisotopicMass < mass) hi++;
            AveragineEntry a = _table[hi - 1], b = _table[hi];
            double f = (mass - a.MonoisotopicMass) / (b.MonoisotopicMass - a.MonoisotopicMass);
            int n = Math.Max(a.Intensities.Length, b.Intensities.Length);
            double[] values = new double[n];
            for (int i = 0; i < n; i++)
            {
                double ia = i < a.Intensities.Length ? a.Intensities[i] : 0;
                double ib = i < b.Intensities.Length ? b.Intensities[i] : 0;
                values[i] = ia + f * (ib - ia);
            }
            double avg = mass + (a.AverageMass - a.MonoisotopicMass) + f * ((b.AverageMass - b.MonoisotopicMass) - (a.AverageMass - a.MonoisotopicMass));
            return new AveragineEntry(mass, avg, values);
        }

        private static AveragineEntry Shift(AveragineEntry e, double mass)
        {
            return new AveragineEntry(mass, mass + (e.AverageMass - e.MonoisotopicMass), e.Intensities);
        }

        /// <summary>Isotope distribution of averagine scaled to a monoisotopic mass.</summary>
        public static AveragineEntry Calculate(double mass)
        {
            double units = mass / AveragineMonoisotopicMass;
            double[] dist = { 1.0 };
            for (int e = 0; e < Counts.Length; e++)
            {
                int atoms = (int)Math.Round(units * Counts[e]);
                dist = Convolve(dist, Power(Abundances[e], atoms));
            }
            // Trim the far tail below a millionth of the largest isotope.
            double max = 0;
            foreach (double d in dist) max = Math.Max(max, d);
            int last = dist.Length - 1;
            while (last > 0 && dist[last] < 1e-6 * max) last--;
            double[] kept = new double[last + 1];
            Array.Copy(dist, kept, last + 1);
            return new AveragineEntry(mass, mass * AveragineAverageMass / AveragineMonoisotopicMass, kept);
        }

        private static double[] Power(double[] p, int n)
        {
            double[] result = { 1.0 };
            double[] b = p;
            while (n > 0)
            {
                if ((n & 1) == 1) result = Convolve(result, b);
                n >>= 1;
                if (n > 0) b = Convolve(b, b);
            }
            return result;
        }

        private static double[] Convolve(double[] a, double[] b)
        {
            // Shifts beyond 200 isotopes carry no weight for any protein-sized molecule.
            int n = Math.Min(a.Length + b.Length - 1, 200);
            double[] c = new double[n];
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == 0) continue;
                for (int j = 0; j < b.Length && i + j < n; j++) c[i + j] += a[i] * b[j];
            }
            double max = 0;
            foreach (double d in c) max = Math.Max(max, d);
            int last = n - 1;
            while (last > 0 && c[last] < 1e-12 * max) last--;
            if (last == n - 1) return c;
            double[] t = new double[last + 1];
            Array.Copy(c, t, last + 1);
            return t;
        }
    }
}
