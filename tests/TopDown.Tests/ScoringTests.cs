/*
 * Tests the proteoform matcher, the lambda likelihood model with the posterior probability and
 * C-score, the p-score and E-value, M-score localization and the compensated quad summers. Targets
 * are built from theoretical fragments with the search engine tests' helpers and shared provider.
 * MatcherTarget turns a made target into matcher input by expanding its one fragment set with the
 * HCD ion types into shifted fragments and pairing them with the precursors, all as monoisotopic
 * masses. Most tests match a candidate built from a sequence against that input, then check the
 * hit or the scores computed from it.
 */
using Quadruple;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Scoring;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// The matcher and the scores of the newer search engine (038) on spectra the tests make.
/// </summary>
public class ScoringTests
{
    /// <summary>
    /// Takes the single fragment set that MakeTarget builds; Single throws if a target has more or
    /// fewer than one.
    /// </summary>
    private static MatcherTargetInfo MatcherTarget(MadeTarget target, ITolerance fragmentTolerance)
    {
        var fragments = target.FragmentSets.Single().Fragments;
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("HCD").ToArray();
        var shifted = ShiftedFragments.CreateFromFragments(Provider, fragments, ionTypes, MassType.Monoisotopic, 0, fragmentTolerance, new ShiftedFragmentFactory());
        return new MatcherTargetInfo(target.Precursors.ToArray(), MassType.Monoisotopic, shifted, MassType.Monoisotopic, "HCD");
    }

    [Fact]
    public void ShiftedFragments_CreateNewWithDeltaMFragments_OfNoFragmentsIsEmpty()
    {
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("HCD").ToArray();
        // An empty fragment list still gives a ShiftedFragments object, and shifting it by a
        // delta-M mass leaves it empty.
        var none = ShiftedFragments.CreateFromFragments(Provider, new List<IInferredNeutralMass>(), ionTypes, MassType.Monoisotopic, 0, Tolerance.Create(10), new ShiftedFragmentFactory());

        Assert.Empty(none.CreateNewWithDeltaMFragments(79.97).GetShiftedFragments());
    }

    [Fact]
    public void ProteoformMatcher_Match_FindsEveryTerminalIonAndThePrecursorDifference()
    {
        // The noise mass 777.7 matches no ion, so it must not raise either ion count.
        var target = MakeTarget(Known, 1.0, 777.7);
        var info = MatcherTarget(target, Tolerance.Create(10));
        var candidate = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(Known), Provider);

        IHit hit = new ProteoformMatcher(1, Provider).Match(info, candidate, target.Precursors, false, false);

        // Every b and y ion is matched: fragments of 2 to n-1 residues give n-2 of each, which is
        // 20 for the 22-residue sequence.
        Assert.Equal(Known.Length - 2, hit.NTerminalIonsCount);
        Assert.Equal(Known.Length - 2, hit.CTerminalIonsCount);
        // The target's masses are the exact theoretical ones, so each theoretical fragment has
        // exactly one observed match within 1 ppm.
        Assert.All(hit.MatchedTheoreticalFragments, f => Assert.True(Math.Abs(f.Matches.Single().MassDifferencePpm) < 1));
        // The precursor was made 1 Da heavier than the proteoform (observed minus theoretical).
        Assert.Equal(1.0, hit.MassDifferenceDaltons, 6);
    }

    [Fact]
    public void ProteoformMatcher_Match_WithoutPrecursorsMarksTheDifferenceMinusOne()
    {
        var target = MakeTarget(Known);
        var candidate = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(Known), Provider);

        IHit hit = new ProteoformMatcher(1, Provider).Match(MatcherTarget(target, Tolerance.Create(10)), candidate, null, false, false);

        // With null precursors the mass difference is set to -1 and no matching precursor is
        // recorded.
        Assert.Equal(-1, hit.MassDifferenceDaltons);
        Assert.Null(hit.MatchingPrecursor);
    }

    [Fact]
    public void LambdaModel_CreateFromVersion_GivesTheNamedVersionsAndRejectsOthers()
    {
        // The current model is version 0.9, and 1.0 can be requested by its version.
        Assert.Equal(new Version(0, 9), LambdaModel.CreateFromCurrentVersion(Provider).Version);
        Assert.Equal(new Version(1, 0), LambdaModel.CreateFromVersion(new Version(1, 0), Provider).Version);
        // Versions are matched on their two-part string form.
        Assert.Throws<ArgumentException>(() => LambdaModel.CreateFromVersion(new Version(1, 0, 0), Provider));
        // 0.8 is not one of the known versions and is rejected.
        Assert.Throws<ArgumentException>(() => LambdaModel.CreateFromVersion(new Version(0, 8), Provider));
    }

    [Fact]
    public void LambdaModel_ScoresTheRightProteoformMostLikely()
    {
        var target = MakeTarget(Known);
        var tolerance = Tolerance.Create(10);
        var info = MatcherTarget(target, tolerance);
        var model = LambdaModel.CreateFromCurrentVersion(Provider);
        var posterior = new PosteriorProbabilityScore();
        var matcher = new ProteoformMatcher(1, Provider);

        // Matches one sequence against the same target and returns the model's likelihood over
        // residues 0 to length-1; the shared posterior is passed to every call, so the probability
        // checked below is taken against what these calls aggregated.
        Quad Likelihood(string sequence)
        {
            var candidate = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(sequence), Provider);
            var hit = matcher.Match(info, candidate, target.Precursors, false, false);
            return model.CalculateAndAggregateLikelihood(info, hit, candidate, 0, sequence.Length - 1, tolerance, posterior);
        }

        Quad right = Likelihood(Known);
        // Same residues as Known with S and R swapped near the C-terminus, so the precursor mass
        // matches and only the fragments differ.
        Quad wrong = Likelihood("MKTAYIAKQRQISFVKSHFRSQ");

        Assert.True(right > wrong);
        Assert.True(posterior.ComputePostProbability(right, 1) > (Quad)0.5);
        // The C-score is computed from one minus the posterior probability, and the right sequence
        // must score higher.
        double cScore = model.CalculateCScore(posterior.ComputeOneMinusPostProb(right, 1));
        Assert.True(cScore > model.CalculateCScore(posterior.ComputeOneMinusPostProb(wrong, 1)));
    }

    [Fact]
    public void PScore_FallsWithMoreMatchesAndEValueScalesWithCandidates()
    {
        // The last argument, 1000, is the total candidate count that the E-value multiplies by.
        var pScore = new PScore(100, 0.01, 2, 1000);

        // With no matches the p-score is exactly 1.
        Assert.Equal(1, pScore.Calculate(0, false));
        Assert.True(pScore.Calculate(10, false) < pScore.Calculate(5, false));
        // A delta-M search doubles the rate, so the same matches are less significant.
        Assert.True(pScore.Calculate(5, true) > pScore.Calculate(5, false));
        double p = pScore.Calculate(5, false);
        // The E-value is p times the 1000 candidates, and in a delta-M search it is multiplied by
        // 1000 once more.
        Assert.Equal(p * 1000, pScore.CalculateEValue(p, false), 12);
        Assert.Equal(p * 1000 * 1000, pScore.CalculateEValue(p, true), 6);
    }

    [Fact]
    public void PScore_CountsCandidatesOnlyWhenNoTotalWasGiven()
    {
        // Without a fixed total the increments are summed, 3 + 4 = 7; when 50 is given the
        // increment is ignored.
        var counted = new PScore(100, 0.01, 2);
        counted.IncrementTotalCandidates(3);
        counted.IncrementTotalCandidates(4);
        var fixedTotal = new PScore(100, 0.01, 2, 50);
        fixedTotal.IncrementTotalCandidates(3);

        Assert.Equal(7, counted.TotalCandidates);
        Assert.Equal(50, fixedTotal.TotalCandidates);
    }

    [Fact]
    public void PosteriorProbabilityScore_GivesEachLikelihoodItsShareOfTheSum()
    {
        var posterior = new PosteriorProbabilityScore();
        // With both priors 1 the sum is 1 + 3 = 4, so likelihood 3 has share 3/4 and one minus it
        // 1/4; once 1 is removed, 3 is the whole sum and its share is 1.
        posterior.AggregateMarginalLikelihoodAndPrior(1, 1);
        posterior.AggregateMarginalLikelihoodAndPrior(3, 1);

        Assert.Equal(0.75, (double)posterior.ComputePostProbability(3, 1), 12);
        Assert.Equal(0.25, (double)posterior.ComputeOneMinusPostProb(3, 1), 12);

        posterior.RemoveFromAggregate(1, 1);
        Assert.Equal(1.0, (double)posterior.ComputePostProbability(3, 1), 12);
    }

    [Fact]
    public void MScore_Score_PutsThePhosphateOnTheResidueTheFragmentsShow()
    {
        // The phosphate sits on the serine at index 12; the target's fragments come from that form.
        var phospho = Provider.GetModification(new ModificationIdentifier("PSI-MOD", 46));
        var modified = new ChemicalProteoform(Known);
        modified.AddModification(12, phospho);
        var target = MakeTarget(modified);
        var tolerance = Tolerance.Create(10);
        var info = MatcherTarget(target, tolerance);
        var candidate = CandidateProteoform.CreateWithoutBiologicalInfo(modified, Provider);
        var hit = new ProteoformMatcher(1, Provider).Match(info, candidate, target.Precursors, false, false);

        var results = new MScore().Score(info, tolerance, hit, 12, Provider);

        // Takes the position with the highest score; OrderByDescending is stable, so ties go to
        // the lowest index.
        int best = Enumerable.Range(0, Known.Length).OrderByDescending(i => results.IndexScores[i]).First();
        Assert.Equal(12, best);
        Assert.True(results.IndexScores[12] > (Quad)0.5);
    }

    [Fact]
    public void MScoreResults_FindRangeAboveProbability_ReachesBothTermini()
    {
        // Positions -1 (N-terminus), 0..2 and 3 (C-terminus).
        var cTerm = new MScore.Results(new Quad[] { 0.1, 0.1, 0.1 }, 0.1, 0.6);
        var nTerm = new MScore.Results(new Quad[] { 0.5, 0.1, 0.1 }, 0.25, 0.05);

        Assert.Equal(Tuple.Create(3, 3), cTerm.FindRangeAboveProbability(0.5, 0.5));
        Assert.Equal(Tuple.Create(-1, 0), nTerm.FindRangeAboveProbability(0.5, 0.4));
    }

    [Fact]
    public void CompensatedSummers_KeepTheDigitsAPlainSumLoses()
    {
        // Added largest first (the doubly compensated summer expects decreasing magnitudes): each
        // 1 is below half an ulp of 1e20, so a plain sum drops all four.
        Quad[] values = { (Quad)1e20, 1, 1, 1, 1 };
        // The plain Quad sum that the summers are compared against.
        Quad plain = 0;
        foreach (var v in values)
            plain += v;

        Assert.Equal(0.0, (double)(plain - (Quad)1e20));
        // Every summer, the base QuadSummer included, must keep all four ones once 1e20 is
        // subtracted from its sum.
        foreach (QuadSummer summer in new QuadSummer[] { new QuadSummer(), new ChainedQuadSummer(), new KahanBabuskaSummer(), new DoublyCompensatedSummer() })
        {
            foreach (var v in values)
                summer.Add(v);
            Assert.True(4.0 == (double)summer.GetSumMinusValue((Quad)1e20), summer.GetType().Name);
        }
    }

    [Fact]
    public void CompensatedSummers_RecoverASmallSumAfterCancellation()
    {
        // A plain sum gives 1 here, since the first 1 is lost to 1e20 before it cancels; the
        // summers must give 2.
        Quad[] values = { (Quad)1e20, 1, (Quad)(-1e20), 1 };
        foreach (QuadSummer summer in new QuadSummer[] { new QuadSummer(), new ChainedQuadSummer(), new KahanBabuskaSummer() })
        {
            foreach (var v in values)
                summer.Add(v);
            Assert.True(2.0 == (double)summer.GetSum(), summer.GetType().Name);
        }
    }
}
