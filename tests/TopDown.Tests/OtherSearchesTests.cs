/*
 * Covers several searches and scores: the intact-mass search against real and decoy proteoforms,
 * finding modification sites with ModMiner and ModMinerRecursive, a normal-normal Bayes update,
 * isomer detection scores and p-values, folding equal-mass hits into one ambiguous hit and merging
 * their hash strings, and searches on MS1 envelopes. Targets, candidate lists, Known and Provider
 * come from the SearchEngineTests helpers imported statically. Fragment data is made from Known
 * carrying a modification at a chosen index. MS1 spectra are built from the isotope envelopes of
 * given formulas.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Scoring;
using TopDown.Search;
using TopDown.Search.ModLocalizer;
using TopDown.SpectralProcessing;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// The intact-mass search, the PTM miner, ambiguous-hit merging and isomer scores (038).
/// </summary>
public class OtherSearchesTests
{
    [Fact]
    public void IntactMassTagSearch_MatchesTheProteoformAtTheMeasuredMassWithASmallPValue()
    {
        // The candidate set holds Known plus two other sequences, and decoys are created from the
        // proteoforms of this set.
        var candidates = Candidates(Known, "PEPTIDEKPEPTIDEK", "GASPVTKLMWGASPVTKLMW");
        var proteoforms = new CandidateToAmbiguousProteoformConverter(candidates, Provider);
        var decoys = RandomFromRealDistributionDecoyAmbiguousProteoformFactory.Create(proteoforms);
        double knownMass = proteoforms.GetProteoforms().Single(p => p.Sequence == Known).GetMass(MassType.Monoisotopic);
        // The measured mass sits 0.005 Da above Known's monoisotopic mass.
        var measured = new List<IInferredNeutralMass> { new Mass(knownMass + 0.005, 1000) };

        var hit = new IntactMassTagSearch(Provider, minNumDecoys: 300).Search(measured, Tolerance.Create(10), proteoforms, decoys);

        var match = Assert.Single(hit.RealMatches);
        Assert.Equal(Known, match.Proteoform.Sequence);
        // The match score is that mass difference itself, 0.005.
        Assert.Equal(0.005, match.Score, 6);
        // minNumDecoys of 300 shows up as at least 300 decoy matches behind the p-value.
        Assert.True(hit.DecoyMatches.Count >= 300);
        // Random sequences of the same length almost never fall within 5 mDa of the measured mass.
        Assert.True(match.PValue < 0.05, $"p = {match.PValue}");
    }

    /// <summary>
    /// Static, so the provider lookup runs once for the class.
    /// </summary>
    private static readonly IModification Phospho = Provider.GetModification(new ModificationIdentifier("PSI-MOD", 46));

    /// <summary>
    /// Known with Phospho added at index, the source of fragment sets in which that site is
    /// modified.
    /// </summary>
    private static ChemicalProteoform PhosphoAt(int index)
    {
        var proteoform = new ChemicalProteoform(Known);
        proteoform.AddModification(index, Phospho);
        return proteoform;
    }

    /// <summary>
    /// Packs fragments and precursor into the matcher input used by ModMiner.Match and the isomer
    /// scores, with HCD ion types and tolerance 10. The one precursor value fills both precursor
    /// arguments.
    /// </summary>
    private static IMatcherTargetInfo MatcherTarget(IEnumerable<IInferredNeutralMass> fragments, double precursor)
        => ModMiner.GetTarget(Provider, Tolerance.Create(10), fragments, Provider.GetIonTypesByFragmentationMethodId("HCD").ToList(), precursor, precursor, MassType.Monoisotopic);

    [Fact]
    public void ModMiner_MineModifications_FindsTheSiteTheFragmentsShow()
    {
        // Fragments come from Known with the phosphate at 12, while the miner is given the
        // unmodified sequence and must recover that site.
        var target = MakeTarget(PhosphoAt(12));
        var fragments = target.FragmentSets.Single().Fragments;
        var miner = new ModMiner(Tolerance.Create(10), 1, 0, 200, fragments, Known, Provider.GetIonTypesByFragmentationMethodId("HCD").ToList(), target.Precursors[0].Mass, MassType.Monoisotopic);
        var possibleMods = new List<IModification> { Phospho };

        var candidates = miner.GenerateCandidates(Provider, possibleMods);
        // The candidate with the highest Net must have both Neti and Grossi at 12.
        var scored = miner.MineModifications(Provider, candidates, possibleMods).OrderByDescending(m => m.Net).First();

        Assert.Equal(12, scored.Neti);
        Assert.Equal(12, scored.Grossi);
        // The mined mass explains fragments the unmodified form could not.
        Assert.True(scored.Hit.MatchedTheoreticalFragmentsCount > scored.UnmodifiedHit.MatchedTheoreticalFragmentsCount);
    }

    [Fact]
    public void ModMiner_MineModifications_PriorOfOneCandidateHasThePoissonMeanAndVariance()
    {
        var target = MakeTarget(PhosphoAt(12));
        var miner = new ModMiner(Tolerance.Create(10), 1, 0, 200, target.FragmentSets.Single().Fragments, Known, Provider.GetIonTypesByFragmentationMethodId("HCD").ToList(), target.Precursors[0].Mass, MassType.Monoisotopic);
        var candidates = miner.GenerateCandidates(Provider, new List<IModification> { Phospho });

        // With one candidate the best chance score is the Poisson count itself: mean = variance.
        var prior = Assert.Single(miner.MineModifications(Provider, candidates)).Prior;
        // Mean equals StDev squared, the variance, to six places.
        Assert.Equal(prior.Mean, prior.StDev * prior.StDev, 6);
    }

    [Fact]
    public void ModMinerRecursive_MineModifications_KeepsALaterCandidateAfterOneWithoutNetGain()
    {
        // Phosphate at 19: its shifted ions come with their unmodified twins, so it has the top
        // Gross but no Net gain. Five acetylated b ions (no twins) give the acetyl a lower Gross
        // and a positive Net.
        static List<double> Masses(ChemicalProteoform p) => MakeTarget(p).FragmentSets.Single().Fragments.Select(f => f.Mass).ToList();
        // Two masses closer than 1e-6 count as the same ion.
        static bool In(List<double> masses, double m) => masses.Any(x => Math.Abs(x - m) < 1e-6);
        var acetylAt0 = new ChemicalProteoform(Known);
        acetylAt0.AddModification(0, Provider.GetModification(new ModificationIdentifier("PSI-MOD", 394)));
        var unmodified = Masses(new ChemicalProteoform(Known));
        var phospho = Masses(PhosphoAt(19));
        // Keeps only ions that differ: phospho-shifted ions not in the unmodified set, unmodified
        // ions not in the phospho set, and the five lightest acetyl-shifted ions not in the
        // unmodified set.
        var masses = phospho.Where(m => !In(unmodified, m))
            .Concat(unmodified.Where(m => !In(phospho, m)))
            .Concat(Masses(acetylAt0).Where(m => !In(unmodified, m)).OrderBy(m => m).Take(5));
        var fragments = masses.Select(m => (IInferredNeutralMass)new Mass(m, 1000)).ToList();
        var miner = new ModMinerRecursive(Tolerance.Create(10), 0, 200, fragments, Known, Provider.GetIonTypesByFragmentationMethodId("HCD").ToList(), 3000, MassType.Monoisotopic);

        // Depth 1 with both candidate mods. Only the acetyl comes back, with Gross 5 from its five
        // b ions.
        var found = miner.MineModifications(Provider, 1, new List<IModification> { Phospho, Provider.GetModification(new ModificationIdentifier("PSI-MOD", 394)) }).ToList();

        var acetyl = Assert.Single(found);
        Assert.Equal(5, acetyl.ScoredMod.Gross);
        Assert.Equal(394, acetyl.Proteoform.Modifications.Single().ModificationId);
    }

    [Fact]
    public void NormalNormalBayesModel_GetUpdatedModel_TheTighterValuePullsHarder()
    {
        // Prior 0 with variance 1, observation 10 with variance 4: (4*0 + 1*10)/5 = 2.
        var updated = new TopDown.Search.Scoring.Bayes.NormalNormalBayesModel(0, 1).GetUpdatedModel(10, 2);

        Assert.Equal(2, updated.Mean, 12);
        Assert.Equal(Math.Sqrt(0.8), updated.StDev, 12);
    }

    [Fact]
    public void IsomerDetection_OneSiteHasNoConflictsAndTwoSitesAreDetected()
    {
        var one = MakeTarget(PhosphoAt(12));
        // The mixture joins the fragments of the phosphate at 12 and at 16, so both sites have
        // support.
        var both = one.FragmentSets.Single().Fragments.Concat(MakeTarget(PhosphoAt(16)).FragmentSets.Single().Fragments).ToList();
        var unmodified = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(Known), Provider);
        double precursor = one.Precursors[0].Mass;

        // Both are scored against the unmodified candidate with Phospho as the mod to place.
        // Single-site data should point to 12 without conflicts.
        var single = new IsomerDetectionScore().Score(MatcherTarget(one.FragmentSets.Single().Fragments, precursor), unmodified, Tolerance.Create(10), Phospho, Provider, false);
        var mixture = new IsomerDetectionScore().Score(MatcherTarget(both, precursor), unmodified, Tolerance.Create(10), Phospho, Provider, false);

        Assert.Equal(12, single.MostLikelyModIndex);
        Assert.Equal(0, single.ConflictCount);
        Assert.True(mixture.ConflictCount > 0);
        // Conflicting evidence lowers the score below the single-site one.
        Assert.True(mixture.Score < single.Score);

        // Twenty shuffled candidates form the null distribution. The single site's p-value comes
        // out at 1, the mixture's below 0.05.
        var singleP = new IsomerDetectionPValue().Score(MatcherTarget(one.FragmentSets.Single().Fragments, precursor), unmodified, Tolerance.Create(10), Phospho, Provider, false, 20, new ShuffleCandidateProteoformFactory());
        var mixtureP = new IsomerDetectionPValue().Score(MatcherTarget(both, precursor), unmodified, Tolerance.Create(10), Phospho, Provider, false, 20, new ShuffleCandidateProteoformFactory());
        Assert.Equal(20, singleP.NullDistribution.Count());
        Assert.Equal(1, singleP.PValue);
        Assert.True(mixtureP.PValue < 0.05);
    }

    [Fact]
    public void AmbiguousHit_GetProformaIndexHash_ListsAModOnlyAWitnessCarries()
    {
        // Phosphoserine at 12 and phosphothreonine at 2 have the same mass, so they fold into one hit.
        var threonine = new ChemicalProteoform(Known);
        threonine.AddModification(2, Provider.GetModification(new ModificationIdentifier("PSI-MOD", 47)));
        // Precursor 0. Both proteoforms are matched against the same phospho-at-12 fragments.
        var info = MatcherTarget(MakeTarget(PhosphoAt(12)).FragmentSets.Single().Fragments, 0);
        var hits = new[] { PhosphoAt(12), threonine }
            .Select(p => ModMiner.Match(Provider, info, CandidateProteoform.CreateWithoutBiologicalInfo(p, Provider))).ToList();

        // The hash lists each hit's modification as [set:id@index], joined by '|'.
        Assert.Equal("[PSI-MOD:46@12]|[PSI-MOD:47@2]", AmbiguousHit.GetProformaIndexHash(new AmbiguousHit(hits[0], hits)));
    }

    [Fact]
    public void AmbiguousHitMerger_MergesAnAmbiguousPlacementIntoEachPlacementItAllows()
    {
        // "[P:46@1,2]" allows position 1 or 2, so it may join either single-site hash.
        var merged = new AmbiguousHitMerger().MergeAmbiguousHits(new[] { "[P:46@1,2]", "[P:46@1]", "[P:46@2]", "[P:21@5]" })
            .ToDictionary(m => m.LeastAmbiguousHash, m => m.Hashes.OrderBy(h => h).ToArray());

        // The two-position hash joins both single-site groups, each keyed by its least ambiguous
        // hash, while the unrelated mod at 5 stays alone: three groups.
        Assert.Equal(3, merged.Count);
        Assert.Equal(new[] { "[P:46@1,2]", "[P:46@1]" }, merged["[P:46@1]"]);
        Assert.Equal(new[] { "[P:46@1,2]", "[P:46@2]" }, merged["[P:46@2]"]);
        Assert.Equal(new[] { "[P:21@5]" }, merged["[P:21@5]"]);
    }

    /// <summary>
    /// A centroid spectrum holding the isotope envelopes of the given formulas at charges 8 to 10,
    /// and with floor set, weak peaks every 0.5 m/z from 100 to 3000 (so every window holds peaks).
    /// </summary>
    private static TopDown.MassSpectrometry.CentroidSpectrum EnvelopeSpectrum(bool floor, params TopDownProteomics.Chemistry.ChemicalFormula[] formulas)
    {
        var peaks = new List<(double Mz, double Intensity)>();
        var generator = new TopDownProteomics.MassSpectrometry.Mercury7(1e-10);
        foreach (var formula in formulas)
            for (int z = 8; z <= 10; z++)
            {
                // One charged distribution each for charges 8, 9 and 10, with intensities scaled
                // by 1000 so they stand far above the floor peaks of 1.0.
                var charged = generator.GenerateIsotopicDistribution(formula).CreateChargedDistribution(z);
                double[] mz = charged.GetMz(), intensity = charged.GetIntensity();
                for (int k = 0; k < charged.Length; k++)
                    peaks.Add((mz[k], 1000 * intensity[k]));
            }
        if (floor)
            peaks.AddRange(Enumerable.Range(0, 5801).Select(i => (100 + 0.5 * i, 1.0)));
        // Tuples sort by m/z first, giving the ascending m/z order the spectrum arrays are built
        // in.
        peaks.Sort();
        return new TopDown.MassSpectrometry.CentroidSpectrum(peaks.Select(p => p.Mz).ToArray(), peaks.Select(p => p.Intensity).ToArray(), peaks.Select(p => 100000.0).ToArray());
    }

    private static TopDown.Deconvolution.IsotopicDistributionQualityValidator Validator()
        => new(new TopDown.Deconvolution.IsotopicValidationParameters(10, 10, 5));

    [Fact]
    public void IntactSpectrumSearch_FindsTheProteoformWhoseEnvelopeIsInTheSpectrum()
    {
        var proteoforms = new CandidateToAmbiguousProteoformConverter(Candidates(Known, "PEPTIDEKPEPTIDEK"), Provider);
        var known = proteoforms.GetProteoforms().Single(p => p.Sequence == Known);
        // The spectrum holds Known's envelopes at charges 8 to 10 plus the floor, and the search
        // range is also 8 to 10.
        var spectrum = EnvelopeSpectrum(true, known.ChemicalFormula);
        var search = new IntactSpectrumSearch(Validator(), new TopDownProteomics.MassSpectrometry.Mercury7(1e-10), Provider, 8, 10, minDecoys: 200);

        var hit = search.Search(spectrum, 0.8, proteoforms, RandomFromRealDistributionDecoyAmbiguousProteoformFactory.Create(proteoforms));

        var match = Assert.Single(hit.RealMatches);
        Assert.Equal(Known, match.Proteoform.Sequence);
        // The fit is above 0.99 because the spectrum carries Known's generated envelopes
        // themselves.
        Assert.True(match.FitScore > 0.99);
        Assert.True(hit.DecoyMatches.Count >= 200);
        Assert.True(match.PValue < 0.05, $"p = {match.PValue}");
    }

    [Fact]
    public void MS1PTMFinder_FindModifiedForms_FindsTheModifiedFormsTheSpectrumShows()
    {
        var proteoforms = new CandidateToAmbiguousProteoformConverter(Candidates(Known), Provider);
        var known = proteoforms.GetProteoforms().First(p => p.Sequence == Known && p.BaseProteoform);
        var acetyl = Provider.GetModification(new ModificationIdentifier("PSI-MOD", 394));
        // No floor: the spectrum holds only the unmodified envelopes and those with one phosphate
        // added.
        var spectrum = EnvelopeSpectrum(false, known.ChemicalFormula, known.ChemicalFormula.Add(Phospho.GetChemicalFormula()));
        var finder = new TopDown.Search.SearchV3.MS1PTMFinder(Provider, Validator(), new TopDownProteomics.MassSpectrometry.Mercury7(1e-10), 0.8);

        var found = finder.FindModifiedForms(known, new[] { Phospho, acetyl }, spectrum, 2).ToList();

        // The unmodified form and the single phosphate; no second phosphate and no acetylation.
        Assert.Equal(2, found.Count);
        // The unmodified form comes first and has null Modifications, not an empty list.
        Assert.Null(found[0].AmbiguousProteoform.Modifications);
        Assert.Equal(Phospho.ModificationId, found[1].AmbiguousProteoform.Modifications.Single().ModificationId);
    }
}
