// Stand-in for the instrument vendor's data SDK (Xtraction): isotope-cluster deisotoping of a centroid spectrum, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ThermoFisher.CommonCore.Averagine;
using ThermoFisher.CommonCore.XtractResult;

namespace ThermoFisher.CommonCore.Xtraction
{
    /// <summary>
    /// Deisotopes a centroid spectrum. Peaks are taken from the most intense down; for each charge the run of
    /// peaks one isotope step (1.00235/z) apart is collected and compared with the averagine pattern of that
    /// mass; the charge and isotope offset that fit best, within MaxDeviation, give a monoisotopic mass.
    /// Charge states of one mass are grouped.
    /// Input points are arrays of m/z, intensity and optionally resolution, noise and baseline, in that order.
    /// </summary>
    public class Xtractor
    {
        private const double GroupPpm = 20.0;

        private List<double[]> _input = new List<double[]>();
        private ResultData _results = new ResultData();
        private Averagines _averagines;
        private string _averaginesName;

        public Xtractor()
        {
            Attributes = new XtractAttribute();
        }

        public XtractAttribute Attributes { get; set; }

        /// <summary>Kept for callers that let a user interface update during long runs; not used here.</summary>
        public bool EnableDoEvents { get; set; }

        public ResultData Results
        {
            get { return _results; }
        }

        /// <summary>The averagine table in use: the named table file, or the built-in averagine.</summary>
        public Averagines AveragineTable
        {
            get
            {
                string name = Attributes == null ? string.Empty : Attributes.AveragineTableName ?? string.Empty;
                if (_averagines == null || _averaginesName != name)
                {
                    _averagines = name.Length > 0 && File.Exists(name) ? new Averagines(name) : new Averagines();
                    _averaginesName = name;
                }
                return _averagines;
            }
        }

        public void SetCentroidSpectrum(ArrayList points, SpectrumContentType contentType)
        {
            _input = new List<double[]>();
            if (points == null) return;
            foreach (object o in points)
            {
                double[] p = o as double[];
                if (p == null || p.Length < 2) throw new ArgumentException("Each point must be an array of at least m/z and intensity.");
                _input.Add(p);
            }
        }

        public void Deconvolute()
        {
            Deconvolute(false);
        }

        /// <param name="keepPrevious">When true the new masses are added to the results already held.</param>
        public void Deconvolute(bool keepPrevious)
        {
            XtractAttribute a = Attributes ?? new XtractAttribute();
            if (!keepPrevious) _results = new ResultData();

            // Peaks in range and above the thresholds, sorted by m/z.
            List<double[]> peaks = new List<double[]>();
            foreach (double[] p in _input)
            {
                double mz = p[0], intensity = p[1];
                if (intensity <= 0 || mz <= 0) continue;
                if (mz < a.StartMass) continue;
                if (a.EndMass > 0 && a.EndMass > a.StartMass && mz > a.EndMass) continue;
                if (intensity < a.ThresholdLowestIntensity) continue;
                double noise = p.Length > 3 ? p[3] : 0;
                double baseline = p.Length > 4 ? p[4] : 0;
                if (noise > 0 && a.ThresholdSN > 0 && (intensity - baseline) / noise < a.ThresholdSN) continue;
                peaks.Add(p);
            }
            peaks.Sort((x, y) => x[0].CompareTo(y[0]));
            int n = peaks.Count;
            double[] mzs = new double[n];
            double[] remaining = new double[n];
            for (int i = 0; i < n; i++)
            {
                mzs[i] = peaks[i][0];
                remaining[i] = peaks[i][1];
            }
            _results.InputSpectrum = new ResultSpectrum(mzs, remaining);
            bool[] used = new bool[n];

            int[] order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            Array.Sort(order, (x, y) => peaks[y][1].CompareTo(peaks[x][1]));

            int zLow = Math.Max(1, a.StartCharge);
            int zHigh = a.EndCharge <= 0 ? 100 : Math.Max(zLow, a.EndCharge);
            double carrier = a.CarrierMass;
            List<ResultMatch> matches = new List<ResultMatch>();

            foreach (int seed in order)
            {
                if (used[seed] || remaining[seed] <= 0) continue;
                Fit best = null;
                for (int z = zLow; z <= zHigh; z++)
                {
                    Fit fit = FitCluster(peaks, mzs, remaining, used, seed, z, carrier, a);
                    if (fit == null) continue;
                    if (best == null || fit.Deviation < best.Deviation - 1e-9 ||
                        (Math.Abs(fit.Deviation - best.Deviation) <= 1e-9 && fit.Indices.Count > best.Indices.Count))
                    {
                        best = fit;
                    }
                }
                if (best == null || (a.MaxDeviation > 0 && best.Deviation > a.MaxDeviation)) continue;

                matches.Add(best.Match);
                for (int k = 0; k < best.Indices.Count; k++)
                {
                    int idx = best.Indices[k];
                    if (a.ConsiderOverlaps)
                    {
                        // Take off what the pattern explains; the peak stays available while enough remains.
                        double original = peaks[idx][1];
                        remaining[idx] = Math.Max(0, remaining[idx] - best.Expected[k]);
                        if (remaining[idx] <= original * a.RemainderThreshold / 100.0) used[idx] = true;
                    }
                    else
                    {
                        used[idx] = true;
                    }
                }
                used[seed] = true;
            }

            // Group charge states of one mass.
            matches.Sort((x, y) => x.MonoisotopicMass.CompareTo(y.MonoisotopicMass));
            List<ResultGroup> groups = new List<ResultGroup>();
            ResultGroup current = null;
            foreach (ResultMatch m in matches)
            {
                if (current == null || Math.Abs(m.MonoisotopicMass - current.MonoisotopicMass) > GroupPpm * 1e-6 * m.MonoisotopicMass)
                {
                    current = new ResultGroup();
                    groups.Add(current);
                }
                current.Items.Add(m);
                double sum = 0, weighted = 0;
                foreach (ResultMatch item in current.Items)
                {
                    sum += item.SumIntensity;
                    weighted += item.SumIntensity * item.MonoisotopicMass;
                }
                current.SumIntensity = sum;
                current.MonoisotopicMass = weighted / sum;
            }
            foreach (ResultGroup g in groups)
            {
                g.Items.Sort((x, y) => x.ChargeState.CompareTo(y.ChargeState));
                AveragineEntry entry = AveragineTable.GetInterpolatedAveragineDistribution(g.MonoisotopicMass);
                g.AveragineMass = entry.AverageMass;
            }
            _results.ResultItems.AddRange(groups);
            _results.ResultItems.Sort((x, y) => x.MonoisotopicMass.CompareTo(y.MonoisotopicMass));

            List<double> masses = new List<double>();
            List<double> intensities = new List<double>();
            foreach (ResultGroup g in _results.ResultItems)
            {
                masses.Add(g.MonoisotopicMass);
                intensities.Add(g.SumIntensity);
            }
            _results.ProfileSpectrum = masses.Count > 0 ? new ResultSpectrum(masses, intensities) : new ResultSpectrum();
        }

        /// <summary>
        /// The deisotoped spectrum as arrays of {neutral mass, intensity}: one per mass at its monoisotopic mass,
        /// or, when <paramref name="monoisotopicMassOnly"/> is false, one per isotope of its averagine pattern.
        /// </summary>
        public ArrayList GetDeconvolutedSpectrum(SpectrumContentType contentType, bool monoisotopicMassOnly)
        {
            ArrayList list = new ArrayList();
            foreach (ResultGroup g in _results.ResultItems)
            {
                if (monoisotopicMassOnly)
                {
                    list.Add(new[] { g.MonoisotopicMass, g.SumIntensity });
                    continue;
                }
                AveragineEntry entry = AveragineTable.GetInterpolatedAveragineDistribution(g.MonoisotopicMass);
                double total = 0;
                foreach (double v in entry.Intensities) total += v;
                for (int i = 0; i < entry.Intensities.Length; i++)
                {
                    if (entry.Intensities[i] <= 0) continue;
                    list.Add(new[] { g.MonoisotopicMass + i * Averagines.IsotopeStep, g.SumIntensity * entry.Intensities[i] / total });
                }
            }
            return list;
        }

        /// <summary>Forgets the input and the results so the object can be used again.</summary>
        public void CleanUpReXtract()
        {
            _input = new List<double[]>();
            _results = new ResultData();
        }

        private class Fit
        {
            public List<int> Indices;
            public List<double> Expected;
            public double Deviation;
            public ResultMatch Match;
        }

        /// <summary>Half the peak width at this m/z, from the resolution column or the resolution at 400.</summary>
        private static double Tolerance(double[] peak, XtractAttribute a)
        {
            double mz = peak[0];
            double resolution = peak.Length > 2 && peak[2] > 0 ? peak[2] : 0;
            if (resolution <= 0)
            {
                double r400 = a.ResolutionAt400 > 0 ? a.ResolutionAt400 : 60000;
                switch (a.ResolutionDistribution)
                {
                    case ResolutionDistribution.FTDistribution:
                        resolution = r400 * 400.0 / mz;
                        break;
                    case ResolutionDistribution.OrbitrapDistribution:
                        resolution = r400 * Math.Sqrt(400.0 / mz);
                        break;
                    case ResolutionDistribution.QuadDistribution:
                        resolution = r400 * mz / 400.0;
                        break;
                    default:
                        resolution = r400;
                        break;
                }
            }
            return Math.Max(0.5 * mz / resolution, 5e-6 * mz);
        }

        private static int FindPeak(double[] mzs, bool[] used, double target, double tolerance)
        {
            int lo = 0, hi = mzs.Length - 1, best = -1;
            double bestDelta = tolerance;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (mzs[mid] < target - tolerance) lo = mid + 1;
                else hi = mid - 1;
            }
            for (int i = lo; i < mzs.Length && mzs[i] <= target + tolerance; i++)
            {
                double d = Math.Abs(mzs[i] - target);
                if (!used[i] && d <= bestDelta)
                {
                    bestDelta = d;
                    best = i;
                }
            }
            return best;
        }

        private Fit FitCluster(List<double[]> peaks, double[] mzs, double[] remaining, bool[] used, int seed, int z, double carrier, XtractAttribute a)
        {
            double step = Averagines.IsotopeStep / z;
            double tol = Tolerance(peaks[seed], a);
            if (tol >= step / 2) return null;

            // The run of peaks one isotope step apart, below and above the seed.
            List<int> below = new List<int>();
            double mz = mzs[seed];
            for (int k = 1; ; k++)
            {
                int i = FindPeak(mzs, used, mz - k * step, tol);
                if (i < 0 || i == seed) break;
                below.Add(i);
            }
            List<int> above = new List<int>();
            for (int k = 1; ; k++)
            {
                int i = FindPeak(mzs, used, mz + k * step, tol);
                if (i < 0 || i == seed) break;
                above.Add(i);
            }
            List<int> run = new List<int>();
            for (int k = below.Count - 1; k >= 0; k--) run.Add(below[k]);
            run.Add(seed);
            run.AddRange(above);
            if (run.Count < 2) return null;

            double sign = a.IsNegativeIon ? -1 : 1;
            double massGuess = (mzs[run[0]] - sign * carrier) * z;
            if (massGuess <= 0) return null;
            AveragineEntry entry = AveragineTable.GetInterpolatedAveragineDistribution(massGuess);
            double[] pattern = entry.Intensities;

            Fit best = null;
            // Offset s: the first peak of the run is isotope s of the pattern.
            for (int s = 0; s < pattern.Length; s++)
            {
                double sumOP = 0, sumPP = 0, sumO = 0;
                for (int j = 0; j < run.Count; j++)
                {
                    double p = s + j < pattern.Length ? pattern[s + j] : 0;
                    sumOP += remaining[run[j]] * p;
                    sumPP += p * p;
                    sumO += remaining[run[j]];
                }
                if (sumPP <= 0 || sumOP <= 0) continue;
                double scale = sumOP / sumPP;
                // Deviation over the observed peaks and the pattern's strong isotopes (at least 10 %) that
                // fall outside the run, which count as missing.
                double error = 0, errorLeft = 0, errorRight = 0;
                int first = Math.Min(0, -s), last = Math.Max(run.Count - 1, pattern.Length - 1 - s);
                int apex = entry.IndexOfMostAbundant - s;
                for (int j = first; j <= last; j++)
                {
                    double p = s + j >= 0 && s + j < pattern.Length ? pattern[s + j] : 0;
                    double o = j >= 0 && j < run.Count ? remaining[run[j]] : 0;
                    if (o == 0 && p < 10) continue;
                    double e = Math.Abs(o - scale * p);
                    error += e;
                    if (j <= apex) errorLeft += e;
                    if (j >= apex) errorRight += e;
                }
                double deviation = 100.0 * error / sumO;
                if (best == null || deviation < best.Deviation)
                {
                    best = new Fit { Deviation = deviation };
                    best.Indices = new List<int>(run);
                    best.Expected = new List<double>();
                    ResultMatch m = new ResultMatch { ChargeState = z, DeviationFactor = deviation, ScalingFactor = scale, PeakCount = run.Count };
                    m.DeviationLeft = 100.0 * errorLeft / sumO;
                    m.DeviationRight = 100.0 * errorRight / sumO;
                    double monoSum = 0, sumIntensity = 0, top = -1;
                    for (int j = 0; j < run.Count; j++)
                    {
                        double o = remaining[run[j]];
                        double p = s + j < pattern.Length ? pattern[s + j] : 0;
                        best.Expected.Add(scale * p);
                        monoSum += o * (mzs[run[j]] - (s + j) * step);
                        sumIntensity += o;
                        if (o > top)
                        {
                            top = o;
                            m.MostAbundantMtoz = mzs[run[j]];
                            m.MostAbundantIntensity = o;
                        }
                    }
                    m.SumIntensity = sumIntensity;
                    m.CalcMonoisotopicMtoz = monoSum / sumIntensity;
                    m.MonoisotopicMtoz = s == 0 ? mzs[run[0]] : m.CalcMonoisotopicMtoz;
                    m.MonoisotopicMass = (m.CalcMonoisotopicMtoz - sign * carrier) * z;
                    m.AveragedMonoisotopicMass = (m.CalcMonoisotopicMtoz - sign * carrier) * z;
                    best.Match = m;
                }
            }
            return best;
        }
    }
}
