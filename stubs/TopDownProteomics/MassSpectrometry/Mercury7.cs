// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>
    /// Isotopic distribution calculator. Works on aggregated isotopes: every peak gathers all
    /// compositions with the same number of extra neutrons, with its probability and its
    /// probability-weighted mean mass. Each element's isotope pattern is raised to its count by
    /// repeated squaring (polynomial convolution); peaks whose intensity relative to the tallest
    /// falls below the limit are dropped from both ends. Intensities sum to 1.
    /// </summary>
    public class Mercury7 : IIsotopicDistributionGenerator
    {
        private readonly double _limit;

        /// <param name="limit">Relative intensity (to the tallest peak) below which edge peaks are dropped.</param>
        public Mercury7(double limit)
        {
            if (limit < 0 || double.IsNaN(limit))
                throw new ArgumentOutOfRangeException(nameof(limit));
            _limit = limit;
        }

        public double Limit => _limit;

        public IIsotopicDistribution GenerateIsotopicDistribution(IChemicalFormula chemicalFormula)
        {
            if (chemicalFormula == null)
                throw new ArgumentNullException(nameof(chemicalFormula));

            var total = new Pattern(new[] { 1.0 }, new[] { 0.0 });
            foreach (var count in chemicalFormula.GetElements())
            {
                if (count.Count < 0)
                    throw new ArgumentException("An isotopic distribution needs a formula without negative counts.", nameof(chemicalFormula));
                if (count.Count == 0)
                    continue;
                var element = ElementPattern(count.Entity);
                total = Convolve(total, Power(element, count.Count));
            }

            // Trim by the limit relative to the tallest peak.
            double max = total.Probabilities.Max();
            int first = 0, last = total.Length - 1;
            while (first < last && total.Probabilities[first] < _limit * max) first++;
            while (last > first && total.Probabilities[last] < _limit * max) last--;

            int n = last - first + 1;
            var masses = new double[n];
            var intensities = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += total.Probabilities[first + i];
            for (int i = 0; i < n; i++)
            {
                double p = total.Probabilities[first + i];
                masses[i] = p > 0 ? total.MassSums[first + i] / p : 0;
                intensities[i] = sum > 0 ? p / sum : 0;
            }

            return new IsotopicDistribution(chemicalFormula.GetMass(MassType.Monoisotopic), masses, intensities);
        }

        public IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(IChemicalFormula chemicalFormula, int charge)
        {
            return GenerateIsotopicDistribution(chemicalFormula).CreateChargedDistribution(charge);
        }

        public IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(IChemicalFormula chemicalFormula, int firstCharge, int lastCharge)
        {
            var neutral = GenerateIsotopicDistribution(chemicalFormula);
            var result = new List<IChargedIsotopicDistribution>();
            int step = lastCharge >= firstCharge ? 1 : -1;
            for (int z = firstCharge; ; z += step)
            {
                if (z != 0)
                    result.Add(neutral.CreateChargedDistribution(z));
                if (z == lastCharge)
                    break;
            }
            return result;
        }

        /// <summary>Bins of one atom: index = extra neutrons over the lightest present isotope.</summary>
        private static Pattern ElementPattern(IElement element)
        {
            var isotopes = element.Isotopes?.Where(i => i.RelativeAbundance > 0).OrderBy(i => i.AtomicMass).ToList();
            if (isotopes == null || isotopes.Count == 0)
            {
                // No isotope data: the element counts as a single peak at its monoisotopic mass.
                return new Pattern(new[] { 1.0 }, new[] { element.GetMass(MassType.Monoisotopic) });
            }

            double lightest = isotopes[0].AtomicMass;
            int width = (int)Math.Round(isotopes[isotopes.Count - 1].AtomicMass - lightest) + 1;
            var p = new double[width];
            var m = new double[width];
            double total = isotopes.Sum(i => i.RelativeAbundance);
            foreach (var iso in isotopes)
            {
                int bin = (int)Math.Round(iso.AtomicMass - lightest);
                double a = iso.RelativeAbundance / total;
                p[bin] += a;
                m[bin] += a * iso.AtomicMass;
            }
            return new Pattern(p, m);
        }

        private static Pattern Power(Pattern pattern, int n)
        {
            Pattern result = new Pattern(new[] { 1.0 }, new[] { 0.0 });
            Pattern square = pattern;
            while (n > 0)
            {
                if ((n & 1) == 1)
                    result = Convolve(result, square);
                n >>= 1;
                if (n > 0)
                    square = Convolve(square, square);
            }
            return result;
        }

        /// <summary>
        /// Product of two independent patterns: probabilities multiply, masses add. Far-tail bins
        /// below 1e-300 relative to the tallest are cut so patterns of large molecules stay short.
        /// </summary>
        private static Pattern Convolve(Pattern a, Pattern b)
        {
            int n = a.Length + b.Length - 1;
            var p = new double[n];
            var m = new double[n];
            for (int i = 0; i < a.Length; i++)
            {
                double pa = a.Probabilities[i];
                if (pa == 0) continue;
                double ma = a.MassSums[i];
                for (int j = 0; j < b.Length; j++)
                {
                    double pb = b.Probabilities[j];
                    if (pb == 0) continue;
                    // sum over compositions of p * mass, where mass = massA + massB
                    p[i + j] += pa * pb;
                    m[i + j] += ma * pb + b.MassSums[j] * pa;
                }
            }

            double max = p.Max();
            int last = n - 1;
            while (last > 0 && p[last] < max * 1e-300) last--;
            if (last < n - 1)
            {
                Array.Resize(ref p, last + 1);
                Array.Resize(ref m, last + 1);
            }
            return new Pattern(p, m);
        }

        /// <summary>Per bin: probability and the sum of probability times mass.</summary>
        private readonly struct Pattern
        {
            public Pattern(double[] probabilities, double[] massSums)
            {
                Probabilities = probabilities;
                MassSums = massSums;
            }

            public double[] Probabilities { get; }
            public double[] MassSums { get; }
            public int Length => Probabilities.Length;
        }
    }
}
