/*
 * Covers more of the composition and simulation API on glucose and its protonated ion.
 * MeasuredPattern simulates centroids for a formula and keeps those above a small fraction of the
 * largest; the tests use them as the measured spectrum. CreateSearch builds a 5 ppm C, H, N, O
 * search at a given charge. One static element table serves as both the element source and the
 * abundance data.
 */
using System;
using System.Linq;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Element;
using Xunit;

namespace ThermoFisher.CommonCore.Element.Tests
{
    public class MoreTests
    {
        /// <summary>
        /// A single instance is shared by every test, both for element lookup and as the abundance
        /// data for spectral distance scoring.
        /// </summary>
        private static readonly RepresentativeElements Table = new RepresentativeElements();

        private static Composition CreateSearch(double charge)
        {
            var composition = new Composition { MassTolerance = new MassTolerance(5, ToleranceMode.Ppm), Charge = charge, KeepBest = 50, SdAbundanceData = Table };
            foreach (string element in new[] { "C", "H", "N", "O" })
            {
                // Each element gets the same call, with 30 as its last argument.
                composition.AddIsotope(Isotope.FromSymbol(Table, element, 0, 0, 30));
            }
            return composition;
        }

        private static SimulationResult[] MeasuredPattern(string formula, int charge)
        {
            var simulation = new Simulation { FormulaToSimulate = formula, Charge = charge, Style = Simulation.OutputStyle.Centroid, ResolvingPower = 60000 };
            SimulationResult[] centroids = simulation.Simulate();
            double top = centroids.Max(c => c.Abundance);
            // Keeps centroids above 1e-4 of the largest; with a top of 1e6, anything at 100 or
            // less is dropped.
            return centroids.Where(c => c.Abundance > top * 1e-4).ToArray();
        }

        [Fact]
        public void BasicPatternStartsAtTheMonoisotopicMass()
        {
            BasicPatternResult pattern = new Simulation { FormulaToSimulate = "C6H12O6", Charge = 0 }.SimulateBasicPattern();

            Assert.True(pattern.Success);
            Assert.Equal(180.06339, pattern.Pattern[0].Mass, 4);
            // 0.9226 is close to 0.9893^6 × 0.99988^12 × 0.99757^6, the chance that every atom is
            // its main isotope. Abundances here are therefore fractions of the total rather than
            // values scaled to the largest peak.
            Assert.Equal(0.9226, pattern.Pattern[0].Abundance, 3);
        }

        [Fact]
        public void AnalyzeGivesAverageMassAndTheElementsRead()
        {
            FormulaStatistics statistics = new Simulation { FormulaToSimulate = "C6H12O6", Charge = 0 }.Analyze();

            Assert.Equal(180.156, statistics.AverageIsotopeMass, 3);
            // Each symbol is listed with its count, separated by spaces.
            Assert.Equal("C6 H12 O6", statistics.Elements);
        }

        [Fact]
        public void SmartCompositionFitsTheTrueFormulaBest()
        {
            SimulationResult[] measured = MeasuredPattern("C6H12O6", 0);
            Composition composition = CreateSearch(0);

            composition.CalculateSmartComposition(180.0634, measured.Select(c => c.Mass).ToArray(), measured.Select(c => c.Abundance).ToArray(), Table, 60000);

            Assert.Equal("C6H12O6", composition.ResultList.First().Formula);
        }

        [Fact]
        public void DetailsOfARankedFormulaCoverItsPattern()
        {
            SimulationResult[] measured = MeasuredPattern("C6H12O6", 0);
            Composition composition = CreateSearch(0);
            composition.CalculateSpectralDistance(180.0634, measured.Max(c => c.Abundance), 100, measured.Select(c => c.Mass).ToArray(), measured.Select(c => c.Abundance).ToArray());

            double rankedDistance = composition.ResultList.First().SpectralDistance;

            // Details are recomputed for a formula given as a string, at charge 0.
            SdSpectrumDistanceDetails details = composition.SdGetDetailsForComposition("C6H12O6", 0);

            Assert.True(details.NumberPackets >= 2);
            Assert.Equal(rankedDistance, details.PatternDistance, 6);
            // Asking for details leaves the ranked result as it was.
            Assert.Equal(rankedDistance, composition.ResultList.First().SpectralDistance, 6);
            Assert.Throws<ArgumentException>(() => composition.SdGetDetailsForComposition(string.Empty, 0));
        }

        [Fact]
        public void MsMsFragmentsAreMatchedToThePrecursorFormula()
        {
            SimulationResult[] measured = MeasuredPattern("C6H13O6", 1);
            Composition composition = CreateSearch(1);
            composition.ReRankSpectralDistanceResults = true;
            // [M+H]+ of glucose losing one to four waters.
            double[] fragments = { 163.0601, 145.0495, 127.0390, 85.0284 };

            // The precursor passed is the most intense measured centroid. 163.0601 is 181.0707 −
            // 18.0106, one water less, and 145.0495 and 127.0390 follow at further 18.0106 steps.
            composition.CalculateSpectralDistance(measured.OrderByDescending(c => c.Abundance).First().Mass, measured.Max(c => c.Abundance), 100,
                measured.Select(c => c.Mass).ToArray(), measured.Select(c => c.Abundance).ToArray(),
                fragments, new[] { 1e5, 5e4, 3e4, 2e4 }, new[] { 100.0, 100, 100, 100 });

            CompositionResult best = composition.ResultList.First();
            Assert.Equal("C6H13O6", best.Formula);
            // All four fragments must be matched for the top formula.
            Assert.Equal(4, best.MsMsMatchedPeaks);
        }
    }
}
