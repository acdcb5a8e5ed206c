/*
 * Exercises elemental composition search, isotope pattern simulation and centroiding on small
 * known cases, mostly glucose. CreateSearch sets up a neutral 5 ppm search over C, H, N and O that
 * keeps up to 50 candidates; tests run it against a target mass and inspect ResultList. Simulation
 * tests check pattern masses, order and relative abundance. One test feeds simulated centroids
 * back into the spectral distance search as the measured data. The centroider tests build Gaussian
 * profiles with Gauss and check the peaks found.
 */
using System;
using System.Linq;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Element;
using Xunit;

namespace ThermoFisher.CommonCore.Element.Tests
{
    public class ElementTests
    {
        private static Composition CreateSearch(IElementTable table)
        {
            // With the nitrogen rule off, candidates are not filtered by whether their nitrogen
            // count is odd or even.
            var composition = new Composition
            {
                MassTolerance = new MassTolerance(5, ToleranceMode.Ppm),
                Charge = 0,
                KeepBest = 50,
                NitrogenRuleUsed = NitrogenRule.Off
            };
            // Only these four elements may appear in candidate formulas.
            composition.AddIsotope(Isotope.FromSymbol(table, "C", 0, 0, 30));
            composition.AddIsotope(Isotope.FromSymbol(table, "H", 0, 0, 60));
            composition.AddIsotope(Isotope.FromSymbol(table, "N", 0, 0, 10));
            composition.AddIsotope(Isotope.FromSymbol(table, "O", 0, 0, 20));
            return composition;
        }

        [Fact]
        public void CompositionSearchFindsGlucoseWithin5Ppm()
        {
            Composition composition = CreateSearch(new RepresentativeElements());

            // Target 180.0634 lies within about 0.06 ppm of the exact C6H12O6 mass 180.06339; at
            // this mass a 5 ppm window is about ±0.0009 Da.
            Assert.True(composition.CalculateComposition(180.0634));

            CompositionResult glucose = composition.ResultList.FirstOrDefault(r => r.Formula == "C6H12O6");
            Assert.NotNull(glucose);
            Assert.InRange(Math.Abs(glucose.MassDeviation(ToleranceMode.Ppm)), 0, 5);
            // Every kept candidate, not just glucose, has to fall inside the tolerance.
            Assert.All(composition.ResultList, r => Assert.InRange(Math.Abs(r.MassDeviation(ToleranceMode.Ppm)), 0, 5));
        }

        [Fact]
        public void RdbLimitRemovesCandidatesOutsideIt()
        {
            Composition composition = CreateSearch(new RepresentativeElements());
            // Glucose has one ring or double bond; an upper limit of 0 must drop it.
            composition.RDBLimits = new RDBLimit(-1, 0);

            // For C6H12O6 the count is 6 − 12/2 + 1 = 1, one above the upper limit.
            composition.CalculateComposition(180.0634);

            Assert.DoesNotContain(composition.ResultList, r => r.Formula == "C6H12O6");
            Assert.All(composition.ResultList, r => Assert.True(r.RDBEquivalents <= 0));
        }

        [Fact]
        public void SimulationGivesMonoisotopicPeakFirstAndPatternInMassOrder()
        {
            var simulation = new Simulation { FormulaToSimulate = "C6H12O6", Charge = 0, Style = Simulation.OutputStyle.Pattern };

            SimulationResult[] pattern = simulation.Simulate();

            Assert.NotNull(pattern);
            Assert.True(pattern.Length > 3);
            Assert.Equal(180.06339, pattern[0].Mass, 4);
            // Masses must never decrease from one entry to the next.
            for (int i = 1; i < pattern.Length; i++)
            {
                Assert.True(pattern[i].Mass >= pattern[i - 1].Mass);
            }
            // The monoisotopic peak is the largest; the 13C peak is about 6.6% of it.
            double largest = pattern.Max(p => p.Abundance);
            Assert.Equal(largest, pattern[0].Abundance);
            // 181.0667 is the monoisotopic mass plus the 13C–12C difference of about 1.00335. The
            // 0.01 window may catch several entries, and the largest is taken.
            SimulationResult a1 = pattern.Where(p => Math.Abs(p.Mass - 181.0667) < 0.01).OrderByDescending(p => p.Abundance).First();
            Assert.InRange(a1.Abundance / pattern[0].Abundance, 0.06, 0.075);
        }

        [Fact]
        public void SimulationOfAChargedIonGivesItsMz()
        {
            var simulation = new Simulation { FormulaToSimulate = "C6H13O6", Charge = 1, Style = Simulation.OutputStyle.Pattern };

            SimulationResult[] pattern = simulation.Simulate();

            // [M+H]+ of glucose: 181.07122 less one electron.
            Assert.Equal(181.07067, pattern[0].Mass, 4);
        }

        [Fact]
        public void CentroidSimulationPutsThePeakAtThePatternMass()
        {
            var simulation = new Simulation { FormulaToSimulate = "C6H12O6", Charge = 0, Style = Simulation.OutputStyle.Centroid, ResolvingPower = 60000, ExponentialScan = true };

            SimulationResult[] centroids = simulation.Simulate();

            // The most intense centroid is compared, not the first one, so the check does not
            // depend on the order in which centroids come back.
            Assert.Equal(180.06339, centroids.OrderByDescending(c => c.Abundance).First().Mass, 4);
        }

        [Fact]
        public void UnknownElementGivesNoPattern()
        {
            var simulation = new Simulation { FormulaToSimulate = "C6Xx2", Style = Simulation.OutputStyle.Pattern };

            // Xx is not in the element table, so Simulate returns null instead of throwing.
            Assert.Null(simulation.Simulate());
        }

        [Fact]
        public void SpectralDistanceRanksTheTrueFormulaFirst()
        {
            var table = new RepresentativeElements();
            // Measured centroids of C6H12O6 (neutral): A0, A1, A2 with their natural ratios.
            var simulation = new Simulation { FormulaToSimulate = "C6H12O6", Charge = 0, Style = Simulation.OutputStyle.Centroid, ResolvingPower = 60000 };
            SimulationResult[] centroids = simulation.Simulate();
            // Masses and intensities come from the simulated centroids of C6H12O6, so the correct
            // candidate should match them closely.
            double[] masses = centroids.Select(c => c.Mass).ToArray();
            double[] intensities = centroids.Select(c => c.Abundance).ToArray();
            double baseIntensity = intensities.Max();

            Composition composition = CreateSearch(table);
            // The window is widened to 20 ppm. The abundance table and resolving power used to
            // simulate each candidate are set before scoring.
            composition.MassTolerance = new MassTolerance(20, ToleranceMode.Ppm);
            composition.SdAbundanceData = table;
            composition.SdResolutionForSimulation = 60000;

            // Passes the base intensity and a thousandth of it ahead of the centroid arrays.
            Assert.True(composition.CalculateSpectralDistance(180.0634, baseIntensity, baseIntensity / 1000, masses, intensities));

            CompositionResult first = composition.ResultList.First();
            // More than one candidate must survive, so ranking C6H12O6 first is a real choice
            // among several.
            Assert.True(composition.ResultList.Count > 1);
            Assert.Equal("C6H12O6", first.Formula);
        }

        [Fact]
        public void CentroiderFindsThePeaksOfASyntheticProfile()
        {
            // Two Gaussian peaks at 500.10 and 500.60 on a 0.002 grid.
            int n = 600;
            var masses = new double[n];
            var abundances = new double[n];
            for (int i = 0; i < n; i++)
            {
                // The grid runs from 499.8 to 500.998. The peak centres fall on samples 150 and
                // 400, and sigma 0.01 spans five samples.
                masses[i] = 499.8 + i * 0.002;
                abundances[i] = 1000 * Gauss(masses[i], 500.10, 0.01) + 400 * Gauss(masses[i], 500.60, 0.01);
            }

            // Samples below the threshold (the far tails) start no peak.
            var centroider = new Centroider(masses, abundances, n, 3.0) { Threshold = 1.0 };
            var peaks = centroider.FindPeaks();

            Assert.Equal(2, peaks.Count);
            var ordered = peaks.OrderBy(p => p.Mass).ToArray();
            Assert.Equal(500.10, ordered[0].Mass, 3);
            Assert.Equal(500.60, ordered[1].Mass, 3);
            // Heights of 1000 and 400 make the lower-mass peak the more intense one.
            Assert.True(ordered[0].Intensity > ordered[1].Intensity);
        }

        [Fact]
        public void MatCentroidingWithSmoothingUsesOnlyTheGivenPoints()
        {
            // The arrays are longer than the number of points handed to the centroider.
            int n = 600;
            // 700 samples are filled but only n = 600 is passed; the extra samples lie beyond m/z
            // 501.0.
            var masses = new double[n + 100];
            var abundances = new double[n + 100];
            for (int i = 0; i < masses.Length; i++)
            {
                masses[i] = 499.8 + i * 0.002;
                abundances[i] = 1000 * Gauss(masses[i], 500.10, 0.01);
            }

            var centroider = new Centroider(masses, abundances, n, 3.0)
            {
                Threshold = 1.0, Algorithm = CentroidAlgorithm.MAT, Smooth = true, SmoothPoints = 3, SmoothTimes = 1
            };
            var peaks = centroider.FindPeaks();

            Assert.Equal(500.10, Assert.Single(peaks).Mass, 2);
        }

        /// <summary>
        /// Unnormalized Gaussian with height 1 at the centre, so the factor in each call is the
        /// peak height.
        /// </summary>
        private static double Gauss(double x, double centre, double sigma)
        {
            double z = (x - centre) / sigma;
            return Math.Exp(-0.5 * z * z);
        }
    }
}
