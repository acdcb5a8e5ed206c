/*
 * Runs BasicSearchRunner, DecoyProteoformSearch and BasicSearch.ProSightSearchRunner over targets
 * whose spectra hold exactly the theoretical precursor and fragment masses of a sequence. The
 * sequence Known, the Provider, Candidates and MakeTarget come from SearchEngineTests through the
 * static using. OldTarget turns a MakeTarget result into a Target of mass mappings. Runner wraps
 * given candidate sequences in a BasicSearchRunner. Most tests then take the hit with the lowest
 * P-score across all coverages and check its sequence, counts and scores. StoredMass and
 * SpectrumSummary are the minimal mass and spectrum records these mappings need.
 */
using TopDown.InstrumentData;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// The older search runner (028) joined to the newer matcher and scores, on targets made from the
/// theoretical fragments of a known proteoform.
/// </summary>
public class BasicSearchRunnerTests
{
    /// <summary>
    /// The older target model: an MS1 spectrum with the precursor and an HCD spectrum with the b
    /// and y ions of the proteoform (plus the given noise masses).
    /// </summary>
    internal static Target OldTarget(int id, ChemicalProteoform proteoform, double precursorShift = 0, params double[] noise)
    {
        // Reads only Precursors[0], and Single() throws unless MakeTarget produced exactly one
        // fragment set.
        var made = MakeTarget(proteoform, precursorShift, noise);
        var target = new Target(made.Precursors[0].Mass / 10) { Id = id };
        // The precursor goes into a level-1 summary with no fragmentation method, at intensity
        // 1e6.
        target.CreateAndAddMapping(new SpectrumSummary(1, 1, null), new StoredMass(made.Precursors[0].Mass, 1e6));
        // Every fragment below is mapped under this one HCD summary object, which has id 2 and
        // level 2.
        var ms2 = new SpectrumSummary(2, 2, "HCD");
        foreach (var fragment in made.FragmentSets.Single().Fragments)
            target.CreateAndAddMapping(ms2, new StoredMass(fragment.Mass, fragment.Intensity));
        return target;
    }

    /// <summary>
    /// The lambda model is cast to LambdaModel because the runner's constructor takes that type; it
    /// is what gives hits a C-score.
    /// </summary>
    private static BasicSearchRunner Runner(SearchParameters parameters, params string[] sequences)
        => new BasicSearchRunner(parameters, Provider, Candidates(sequences), (LambdaModel)LambdaModel.CreateFromCurrentVersion(Provider));

    /// <summary>
    /// Default parameters with the decoy search switched on; callers change further flags on the
    /// returned object.
    /// </summary>
    private static SearchParameters AbsoluteMass()
    {
        var parameters = SearchParameters.GetDefaultSearchParameters();
        parameters.RunDecoySearch = true;
        return parameters;
    }

    [Fact]
    public void RunSearch_AbsoluteMass_TheKnownProteoformWinsWithItsScores()
    {
        // Known competes with two other 22-residue sequences and an unrelated peptide, so it has
        // to win on fragments, not merely be the only candidate.
        var runner = Runner(AbsoluteMass(), "QRSFHSKVFSIQRQKAIYATKM", Known, "MKTAYIAKQRQISFVKSHFRSQ", "PEPTIDEKPEPTIDEK");

        // The noise mass 1234.5678 is added to the HCD spectrum; one target in gives one pair out,
        // hence Single().
        var pair = runner.RunSearch(new[] { OldTarget(1, new ChemicalProteoform(Known), 0, 1234.5678) }).Single();

        var best = pair.FragmentCoverages.SelectMany(c => c.Hits).OrderBy(h => h.ProbabilityScore).First();
        Assert.Equal(Known, best.Proteoform.Proteoform.Sequence);
        // The test expects every fragment MakeTarget made to match, which it counts as 2 * (length
        // - 2), e.g. 36 for a 20-residue sequence.
        Assert.Equal(2 * (Known.Length - 2), best.FragmentCoverage.MatchingFragmentsCount);
        Assert.NotNull(best.FragmentCoverage.MatchingPrecursor);
        Assert.True(best.ProbabilityScore < 1e-10);
        // Three candidates of the same composition were searched: the E-value is the P-score times them.
        Assert.True(best.ExpectedValueScore >= best.ProbabilityScore);
        // The C-score is positive only because Runner supplied a lambda model; compare the NaN in
        // the test without one.
        Assert.True(best.CScore > 0);
        Assert.True(best.ParsimonyScore >= 0);
        // The decoy search ran and its aggregates were gathered.
        Assert.NotNull(pair.DecoyAggregates);
    }

    [Fact]
    public void RunSearch_Biomarker_SlidesTheCandidateToTheTruncatedForm()
    {
        var parameters = SearchParameters.GetDefaultSearchParameters();
        // Absolute-mass mode is switched off so that biomarker mode, with a tolerance of 10 in the
        // default unit, decides the candidate window.
        parameters.AbsoluteMass = false;
        parameters.Biomarker = true;
        parameters.BiomarkerTolerance = Tolerance.Create(10);
        // The target is the candidate without its first three residues.
        string truncated = Known.Substring(3);

        // Only the full Known sequence is a candidate, so a hit on the truncated sequence shows
        // the runner derived the shorter form itself.
        var pair = Runner(parameters, Known, "PEPTIDEKPEPTIDEK").RunSearch(new[] { OldTarget(1, new ChemicalProteoform(truncated)) }).Single();

        var best = pair.FragmentCoverages.SelectMany(c => c.Hits).OrderBy(h => h.ProbabilityScore).First();
        Assert.True(best.IsBiomarkerHit);
        Assert.Equal(truncated, best.Proteoform.Proteoform.Sequence);
        // Counted on the truncated length: if Known had 22 residues, the 19-residue form would
        // need 2 * 17 = 34 matches.
        Assert.Equal(2 * (truncated.Length - 2), best.MatchedTheoreticalFragmentsCount);
    }

    [Fact]
    public void RunSearch_DeltaM_MatchesFragmentsThroughAnUnexplainedMassShift()
    {
        var parameters = AbsoluteMass();
        // DeltaM lets a precursor match despite an unexplained mass difference; the 100 Da window
        // keeps the 42 Da shift inside it.
        parameters.DeltaM = true;
        parameters.PrecursorWindowTolerance = Tolerance.Create(100, MassUnit.Da);
        // The precursor is 42.0106 Da heavier than the candidate (an unannotated acetylation).
        var target = OldTarget(1, new ChemicalProteoform(Known), 42.0106);

        var pair = Runner(parameters, Known).RunSearch(new[] { target }).Single();

        var best = pair.FragmentCoverages.SelectMany(c => c.Hits).OrderBy(h => h.ProbabilityScore).First();
        // Compared to three decimal places, so the reported difference must lie within about
        // 0.0005 of the shift.
        Assert.Equal(42.0106, best.MassDifferenceDaltons, 3);
        // Only at least four matches are required here, not the full fragment set.
        Assert.True(best.MatchedTheoreticalFragmentsCount >= 4);
    }

    [Fact]
    public void RunSingleCandidate_AndRunSearchOnPrecursor_ScoreTheOneCandidateOrPrecursor()
    {
        // Id 7 is checked later to show RunSearchOnPrecursor keeps the target it was given.
        var target = OldTarget(7, new ChemicalProteoform(Known));
        var runner = Runner(AbsoluteMass(), Known, "MKTAYIAKQRQISFVKSHFRSQ");

        // RunSingleCandidate scores the given proteoform directly, while RunSearchOnPrecursor
        // searches the runner's candidates against one chosen precursor.
        FragmentCoverage single = runner.RunSingleCandidate(target, new ChemicalProteoform(Known));
        var onPrecursor = runner.RunSearchOnPrecursor(target, target.Precursors.Single());

        Assert.Equal(2 * (Known.Length - 2), single.MatchingFragmentsCount);
        Assert.Equal(7, onPrecursor.Target.Id);
        Assert.Equal(Known, onPrecursor.FragmentCoverages.SelectMany(c => c.Hits).OrderBy(h => h.ProbabilityScore).First().Proteoform.Proteoform.Sequence);
    }

    [Fact]
    public void RunSingleCandidate_OnABiomarkerRunner_ScoresTheCandidate()
    {
        var parameters = SearchParameters.GetDefaultSearchParameters();
        parameters.AbsoluteMass = false;
        parameters.Biomarker = true;

        // Biomarker mode without an explicit tolerance still scores the candidate it is handed
        // with full coverage.
        FragmentCoverage single = Runner(parameters, Known).RunSingleCandidate(OldTarget(7, new ChemicalProteoform(Known)), new ChemicalProteoform(Known));

        Assert.Equal(2 * (Known.Length - 2), single.MatchingFragmentsCount);
    }

    [Fact]
    public void RunSingleCandidate_WithTwoPrecursorsInTolerance_GivesOneCoverage()
    {
        var target = OldTarget(7, new ChemicalProteoform(Known));
        // A second intact mass 0.01 Da away from the first, both within the precursor tolerance.
        target.CreateAndAddMapping(new SpectrumSummary(1, 1, null), new StoredMass(target.Precursors.Single().Mass + 0.01, 1e6));

        // Both intact masses fit the candidate, yet the call returns one coverage with the full
        // fragment count.
        FragmentCoverage single = Runner(AbsoluteMass(), Known).RunSingleCandidate(target, new ChemicalProteoform(Known));

        Assert.Equal(2 * (Known.Length - 2), single.MatchingFragmentsCount);
    }

    [Fact]
    public void RunSearch_WithoutALambdaModel_GivesNoCScore()
    {
        // A null lambda model is accepted; one candidate gives one coverage holding one hit.
        var runner = new BasicSearchRunner(AbsoluteMass(), Provider, Candidates(Known), null);

        var hit = runner.RunSearch(new[] { OldTarget(1, new ChemicalProteoform(Known)) }).Single().FragmentCoverages.Single().Hits.Single();

        Assert.True(hit.ProbabilityScore < 1e-10);
        // Without a model the C-score is left as NaN rather than zero.
        Assert.True(double.IsNaN(hit.CScore));
    }

    [Fact]
    public void DecoyProteoformSearch_RunDecoys_MatchesShuffledFormsWorseThanTheRealOne()
    {
        var made = MakeTarget(Known);
        var tolerance = Tolerance.Create(10);
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("HCD").ToArray();
        var fragments = made.FragmentSets.Single().Fragments;
        // The fragments are turned into shifted fragments with a shift of 0, at the same tolerance
        // the P-score uses.
        var shifted = ShiftedFragments.CreateFromFragments(Provider, fragments, ionTypes, MassType.Monoisotopic, 0, tolerance, new ShiftedFragmentFactory());
        // Target info is built by hand from one precursor, the shifted fragments, the HCD method
        // and a PScore sized from the fragment count, the tolerance at the largest fragment mass
        // and the number of HCD ion types.
        var info = new MatcherTargetInfo(new INeutralMassSummary[] { new StoredMass(made.Precursors[0].Mass, 1e6) }, MassType.Monoisotopic, shifted, MassType.Monoisotopic,
            Provider.GetFragmentationMethod("HCD"), new Scoring.PScore(fragments.Count, tolerance.GetTolerance(fragments.Max(f => f.Mass)), ionTypes.Length, false, 1), new PosteriorProbabilityScore());
        var mass = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform(Known), Provider);
        // The monoisotopic and average masses come from a candidate built without biological
        // information.
        var proteoform = new Proteoform { UnmodifiedSequence = Known, MonoisotopicMass = mass.GetMass(MassType.Monoisotopic), AverageMass = mass.GetMass(MassType.Average) };
        var search = new DecoyProteoformSearch((LambdaModel)LambdaModel.CreateFromCurrentVersion(Provider), new ProteoformMatcher(1, Provider), Provider);

        // Asks for five decoys of the known proteoform, checked against the same target info.
        var result = search.RunDecoys(info, tolerance, proteoform, 5);

        Assert.Equal(5, result.FragmentCoverages.Count());
        foreach (var hit in result.FragmentCoverages.SelectMany(c => c.Hits))
        {
            // Each decoy sequence, once sorted, equals the sorted Known, so decoys are
            // rearrangements of the same residues.
            Assert.Equal(Known.OrderBy(c => c), hit.Proteoform.Proteoform.Sequence.OrderBy(c => c));
            // Every decoy matches fewer fragments than the 2 * (length - 2) the real sequence
            // matches.
            Assert.True(hit.MatchedTheoreticalFragmentsCount < 2 * (Known.Length - 2));
        }
        Assert.True(result.WorstPossibleLambdaLikelihood > 0);
    }

    [Fact]
    public void ProSightSearchRunner_RunSearch_FindsTheKnownProteoformPerTargetAndSkipsTargetsWithoutFragments()
    {
        var factory = new MassWindowFactory(Candidates("QRSFHSKVFSIQRQKAIYATKM", Known, "MKTAYIAKQRQISFVKSHFRSQ", "PEPTIDEKPEPTIDEK"));
        var runner = new BasicSearch.ProSightSearchRunner(SearchParameters.GetDefaultSearchParameters(), factory, Provider, (LambdaModel)LambdaModel.CreateFromCurrentVersion(Provider));
        // This target has a precursor at 5000 but no MS2 mapping, so it has no fragments to
        // search.
        var empty = new Target(500) { Id = 3 };
        empty.CreateAndAddMapping(new SpectrumSummary(1, 1, null), new StoredMass(5000, 1));
        var progress = new List<int>();
        // Records each reported progress value so that their order can be checked.
        runner.ProgressUpdated += (_, e) => progress.Add(e.Progress);

        var pairs = runner.RunSearch(new[] { OldTarget(1, new ChemicalProteoform(Known)), OldTarget(2, new ChemicalProteoform("PEPTIDEKPEPTIDEK")), empty }).ToList();

        // The fragment-less target gives no pair, while the other two keep their input order.
        Assert.Equal(new[] { 1, 2 }, pairs.Select(p => p.Target.Id));
        Assert.Equal(Known, pairs[0].FragmentCoverages.SelectMany(c => c.Hits).OrderBy(h => h.ProbabilityScore).First().Proteoform.Proteoform.Sequence);
        // The mass window around the peptide's precursor holds only that peptide, so exactly one
        // coverage with one hit is expected.
        Assert.Equal("PEPTIDEKPEPTIDEK", pairs[1].FragmentCoverages.Single().Hits.Single().Proteoform.Proteoform.Sequence);
        Assert.All(pairs.SelectMany(p => p.FragmentCoverages).SelectMany(c => c.Hits), h => Assert.True(h.ExpectedValueScore >= h.ProbabilityScore));
        // Progress still counts up once per target, including the skipped one.
        Assert.Equal(new[] { 1, 2, 3 }, progress);
    }

    /// <summary>
    /// Candidates of a fixed list: within a tolerance of a precursor mass, or all of them.
    /// </summary>
    private class MassWindowFactory : ICandidateProteoformProviderFactory
    {
        /// <summary>
        /// The full candidate list that every window filters.
        /// </summary>
        private readonly ICandidateProteoformProvider _all;

        public MassWindowFactory(ICandidateProteoformProvider all) => _all = all;

        public int GetNumberOfCandidatesInDatabase() => _all.GetCandidates().Count();

        /// <summary>
        /// Keeps candidates for which IsWithinTolerance returns 0, comparing each candidate's mass
        /// of the requested type with the precursor mass.
        /// </summary>
        public ICandidateProteoformProvider GetProvider(double precursorMass, MassType massType, Tolerance tolerance)
            => new Window(_all, c => tolerance.IsWithinTolerance(c.GetMass(massType), precursorMass) == 0);

        /// <summary>
        /// Unwindowed requests get the whole list, whatever mass type is asked for.
        /// </summary>
        public ICandidateProteoformProvider GetProvider(MassType massType) => _all;

        private class Window : ICandidateProteoformProvider
        {
            private readonly ICandidateProteoformProvider _all;
            private readonly Func<ICandidateProteoform, bool> _fits;

            public Window(ICandidateProteoformProvider all, Func<ICandidateProteoform, bool> fits)
            {
                _all = all;
                _fits = fits;
            }

            /// <summary>
            /// The targets, messenger, cancellation token and progress are ignored; the full list
            /// is filtered afresh on each call.
            /// </summary>
            public IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets = null, Messaging.IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null)
                => _all.GetCandidates().Where(_fits);

            /// <summary>
            /// A candidate is valid for any target exactly when it lies in this window's mass
            /// range.
            /// </summary>
            public bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target) => _fits(candidateProteoform);
        }
    }
}

/// <summary>
/// Mass is reachable only through the explicit interface member, so code holding a StoredMass must
/// cast it to INeutralMassSummary. Id is always 0, Score always 1 and the type always monoisotopic,
/// and Clone copies the mass and intensity.
/// </summary>
internal class StoredMass : INeutralMassSummary
{
    public StoredMass(double mass, double intensity)
    {
        Value = mass;
        Intensity = intensity;
    }

    private double Value { get; }
    public int Id => 0;
    double INeutralMassSummary.Mass => Value;
    public double Intensity { get; }
    public double Score => 1;
    public MassType MassType => MassType.Monoisotopic;
    public INeutralMassSummary Clone() => new StoredMass(Value, Intensity);
}

/// <summary>
/// ScanHeaders builds a new empty list on each read, so headers added to it are lost; DetectionType
/// is the enum's default.
/// </summary>
internal class SpectrumSummary : ISpectrumSummary
{
    public SpectrumSummary(int id, int level, string method)
    {
        Id = id;
        Level = level;
        FragmentationMethodId = method;
    }

    public int Id { get; }
    public int Level { get; }
    public string FragmentationMethodId { get; }
    public InstrumentData.DetectionType DetectionType => default;
    public ICollection<IScanHeaderSummary> ScanHeaders => new List<IScanHeaderSummary>();
}
