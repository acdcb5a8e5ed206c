/*
 * Checks the q-value code on small score lists whose answers can be worked out by hand. It covers
 * empirical q-values and p-values, the harmonic-sum dependency correction, and the enhanced
 * calculator that only replaces values above the top decoy. It also covers FdrCalculator turning a
 * ResultSet into filtered wrappers with local and global confidences, and the merging of q-value
 * lists from several searches. Forwards are wrapped as string hits named "f" plus the score, so
 * each expected value can be looked up by its score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown;
using TopDown.Reporting;
using TopDown.Reporting.Statistics;
using TopDown.ResultReport;
using TopDown.Results;
using Xunit;

namespace TopDown.Tests
{
    public class FdrTests
    {
        private record TestHitHash(double ScoreForDecoy, int ChemicalProteoformId, int BiologicalProteoformId, int IsoformId, int EntryId,
            bool IsCharacterized, string DataFileName, string ResultFileName, int HitId) : IHitHash;

        /// <summary>
        /// Every level id of the hash gets the same number, so two hashes differ at every level
        /// exactly when their numbers differ.
        /// </summary>
        private static IHitHash Hash(double score, int id) => new TestHitHash(score, id, id, id, id, true, "a.raw", "a.pufdb", id);

        private static IEnumerable<IHitScorePair<string>> Forwards(params double[] scores) =>
            scores.Select(s => new HitScorePair<string>("f" + s, s));

        [Fact]
        public void EmpiricalQValues_AreKnownValues()
        {
            var result = new EmpiricalQValueCalculator().CalculateQValues(Forwards(4, 10, 6, 8), new[] { 7.0, 1, 5, 3 });

            var byHit = result.Results.ToDictionary(x => x.Hit);
            Assert.Equal(1.0, result.DependencyCorrection);
            // The expected q-values match each forward's p-value times four forwards over its
            // rank, lowered to the smallest value at or below it: f6 is 0.4 × 4 / 3 = 1.6/3, f8 is
            // 0.2 × 4 / 2 = 0.4, and f10's 0.2 × 4 / 1 = 0.8 drops to f8's 0.4.
            Assert.Equal(0.4, byHit["f10"].QValue, 10);
            Assert.Equal(0.4, byHit["f8"].QValue, 10);
            Assert.Equal(1.6 / 3, byHit["f6"].QValue, 10);
            Assert.Equal(0.6, byHit["f4"].QValue, 10);
            // (decoys at or above + 1) / (decoys + 1)
            Assert.Equal(0.2, byHit["f10"].PValue, 10);
            // The decoys 7 and 5 lie at or above 4, giving (2 + 1) / (4 + 1) = 0.6.
            Assert.Equal(0.6, byHit["f4"].PValue, 10);
        }

        [Fact]
        public void EmpiricalQValues_DependencyCorrectionMultipliesByHarmonicSum()
        {
            var result = new EmpiricalQValueCalculator().CalculateQValues(Forwards(4, 10, 6, 8), new[] { 7.0, 1, 5, 3 }, true);

            Assert.Equal(1 + 1 / 2.0 + 1 / 3.0 + 1 / 4.0, result.DependencyCorrection, 10);
            // 0.6 * 25/12 is above 1: q-values are capped at 1
            Assert.Equal(1.0, result.Results.Single(x => x.Hit == "f4").QValue, 10);
            // f10 takes its uncorrected 0.4 times 25/12, about 0.83, which stays below the cap.
            Assert.Equal(0.4 * 25 / 12, result.Results.Single(x => x.Hit == "f10").QValue, 10);
        }

        [Fact]
        public void EnhancedQValues_TakeGammaOnlyAboveTheTopDecoy()
        {
            // Ten decoys, with 6.0 at the top; the forwards 40 and 30 lie above it, while 5.2 and
            // 2.2 lie below.
            var decoys = new[] { 2.0, 2.5, 3.0, 3.2, 3.5, 4.0, 4.4, 5.0, 5.5, 6.0 };
            var forwards = Forwards(40, 30, 5.2, 2.2).ToList();

            var empirical = new EmpiricalQValueCalculator().CalculateQValues(forwards, decoys).Results.ToDictionary(x => x.Hit);
            var enhanced = new EnhancedQValueCalculator().CalculateQValues(forwards, decoys).Results.ToDictionary(x => x.Hit);

            // Far above every decoy the gamma tail is tiny, far below the empirical floor of 1/(decoys+1)
            Assert.True(enhanced["f40"].QValue < empirical["f40"].QValue);
            Assert.True(enhanced["f40"].QValue < 1e-3);
            // Below the top decoy the empirical value stands
            Assert.Equal(empirical["f5.2"].QValue, enhanced["f5.2"].QValue);
            Assert.Equal(empirical["f2.2"].QValue, enhanced["f2.2"].QValue);
        }

        [Fact]
        public void EnhancedQValues_NeedForwardsAndDecoys()
        {
            // The first call has no decoys and the second has no forwards, and both are rejected.
            Assert.Throws<TopDownException>(() => new EnhancedQValueCalculator().CalculateQValues(Forwards(3, 2), Array.Empty<double>()));
            Assert.Throws<TopDownException>(() => new EnhancedQValueCalculator().CalculateQValues(Forwards(), new[] { 1.0 }));
        }

        private static ResultSet MakeResultSet(string name, double[] forwardScores, double[] decoyScores, int firstId)
        {
            // Ids continue from the forwards into the decoys, so no decoy shares any level id with
            // a forward.
            var id = firstId;
            var forwards = forwardScores.Select(s => Hash(s, id++)).ToList();
            var decoys = decoyScores.Select(s => Hash(s, id++)).ToList();
            return new ResultSet(name, true, forwards, decoys, true, new List<IScoreType>(), 0, 0, new List<bool>());
        }

        [Fact]
        public void CalculateFdr_GivesLocalAndGlobalQValuesAndFiltersAtTheCutoff()
        {
            var output = new ResultSetGeneratorOutput(new[] { MakeResultSet("search", new[] { 10.0, 8, 6, 4 }, new[] { 7.0, 5, 3, 1 }, 1) }, new[] { "a.raw" });
            var calculator = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max);

            var results = calculator.CalculateFdr(output, false, 0.45, CancellationToken.None, null).ToList();

            var result = Assert.Single(results);
            Assert.Equal("search", result.ResultSet.Name);
            // Only the hits scoring 10 and 8 (q = 0.4) pass a cutoff of 0.45
            Assert.Equal(new[] { 8.0, 10.0 }, result.Wrappers.Select(w => w.HitHash.ScoreForDecoy).OrderBy(x => x));
            // The cutoff drops forwards only: all four decoys keep their wrappers.
            Assert.Equal(4, result.DecoyWrappers.Count);
            // one decoy score per decoy and level
            Assert.Equal(16, result.DecoyScores.Count);

            var top = result.Wrappers.Single(w => w.HitHash.ScoreForDecoy == 10.0);
            var local = top.QualitativeConfidences.Where(c => !c.IsGlobal()).ToList();
            var global = top.QualitativeConfidences.Where(c => c.IsGlobal()).ToList();
            Assert.Equal(4, local.Count);
            Assert.Equal(4, global.Count);
            // Because Hash repeats one id at every level, each level holds the same four forwards
            // and four decoys, and each local entry equals the single-list q-value of f10.
            Assert.All(local, c => Assert.Equal(0.4, c.Qvalue.Value, 10));
            // a single search: the global q-values are the local ones
            Assert.All(global, c => Assert.Equal(0.4, c.GlobalQvalue.Value, 10));
        }

        [Fact]
        public void CalculateFdr_WithoutDecoysMarksLocalValuesAsMissing()
        {
            var output = new ResultSetGeneratorOutput(new[] { MakeResultSet("nodecoys", new[] { 10.0, 8 }, Array.Empty<double>(), 1) }, new[] { "a.raw" });

            var result = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
                .CalculateFdr(output, false, 1.0, CancellationToken.None, null).Single();

            Assert.Equal(2, result.Wrappers.Count);
            // With no decoys no q-value can be formed, so the local entries carry -1, while both
            // forwards still pass the cutoff of 1.0.
            Assert.All(result.Wrappers.SelectMany(w => w.QualitativeConfidences.Where(c => !c.IsGlobal())), c => Assert.Equal(-1, c.Qvalue));
        }

        [Fact]
        public void MergeAndCorrectQValues_CountsAHitFoundByTwoSearchesOnce()
        {
            var first = new List<IHitScorePair<string>> { new HitScorePair<string>("A", 0.1), new HitScorePair<string>("B", 0.2) };
            var second = new List<IHitScorePair<string>> { new HitScorePair<string>("A", 0.1), new HitScorePair<string>("C", 0.3) };

            // The comparer decides when a hit in one list is the same as a hit in another; "A"
            // appears in both lists and counts once.
            var merged = QValueUtility.MergeAndCorrectQValues(new[] { first, second }, StringComparer.Ordinal).ToList();

            // Each input pair is kept, so the duplicate A gives two results and the total is four.
            Assert.Equal(4, merged.Count);
            // at 0.1: two lists pass one hit each at 0.1, one distinct hit -> 0.2
            Assert.All(merged.Where(x => x.Hit == "A"), x => Assert.Equal(0.2, x.Score, 10));
            // at 0.2: 0.2*2 (first list) + 0.1*1 (second list) over two distinct hits
            Assert.Equal(0.25, merged.Single(x => x.Hit == "B").Score, 10);
            // at 0.3: 0.2*2 + 0.3*2 over three distinct hits
            Assert.Equal(1.0 / 3, merged.Single(x => x.Hit == "C").Score, 10);
        }
    }
}
