/*
 * Runs the search pipeline that SearchRunnerBuilder assembles on targets whose fragments are
 * computed from a known sequence, and checks hits, scores and proteoform level flags. The static
 * helpers are shared with the scoring tests. MakeTarget fragments a proteoform with the HCD ion
 * types into terminal neutral masses plus optional noise, and sets the precursor to the
 * proteoform's monoisotopic mass plus a shift. Candidates builds the candidate provider for a list
 * of sequences. Mass, FragmentSet and MadeTarget are minimal interface implementations that carry
 * these masses into the search.
 */
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// The newer search engine (038) as SearchRunnerBuilder joins it, on targets made from the
/// theoretical fragments of a known proteoform.
/// </summary>
public class SearchEngineTests
{
    /// <summary>
    /// A 22-residue sequence; expected ion counts are derived from its length.
    /// </summary>
    internal const string Known = "MKTAYIAKQRQISFVKSHFSRQ";

    /// <summary>
    /// One provider built from embedded data, created once and shared by these tests and the
    /// scoring tests.
    /// </summary>
    internal static ICoreInformationProvider Provider { get; } = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>
    /// A target whose fragments are the b and y ions of the sequence (neutral masses), plus a few
    /// noise masses, and whose precursor is the sequence's mass.
    /// </summary>
    internal static MadeTarget MakeTarget(string sequence, double precursorShift = 0, params double[] noise)
        => MakeTarget(new ChemicalProteoform(sequence), precursorShift, noise);

    internal static MadeTarget MakeTarget(ChemicalProteoform proteoform, double precursorShift = 0, params double[] noise)
    {
        var ionTypes = Provider.GetIonTypesByFragmentationMethodId("HCD");
        var fragmentation = TheoreticalFragmentation.CreateFromProteoform(proteoform, ionTypes, Provider, includeInternalFragments: false);
        // Only fragments with a terminal name are kept, at intensity 1000, while noise masses get
        // 100, so the real ions are always the stronger peaks.
        var fragments = fragmentation.TheoreticalChemicalFragments
            .Where(f => f.NamedFragments.Any(n => n.IsTerminalFragment))
            .Select(f => (IInferredNeutralMass)new Mass(f.GetMass(MassType.Monoisotopic), 1000))
            .Concat(noise.Select(n => new Mass(n, 100)))
            .ToList();
        // The precursor is the candidate's monoisotopic mass plus the shift, so a shift of 1.0
        // makes it 1 Da heavier; its intensity is 1e6.
        double precursor = CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, Provider).GetMass(MassType.Monoisotopic) + precursorShift;
        return new MadeTarget(new Mass(precursor, 1e6), "HCD", fragments);
    }

    /// <summary>
    /// The candidates of one unmodified isoform per sequence, as the core's expander gives them
    /// (it keeps those within the precursor tolerance of a target).
    /// </summary>
    internal static ICandidateProteoformProvider Candidates(params string[] sequences)
    {
        // Accessions follow the sequence's position: the second sequence becomes entry P00001 with
        // isoform P00001-1.
        var isoforms = sequences.Select((sequence, i) =>
            new ProteinIsoform($"P0000{i}-1", new ProteinEntry($"P0000{i}", $"GENE{i}", $"protein {i}"), $"isoform {i}", sequence)).ToArray();
        var generator = new CandidateIsoformSequenceGenerator(Provider, isoforms, new CandidateIsoformSequenceGenerator.Parameters());
        // The expander is given a 10 ppm precursor tolerance.
        return new CandidateProteoformExpander(generator, Provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(10)));
    }

    [Fact]
    public void SearchRunnerBuilder_RunSearch_PutsTheKnownProteoformOnTopWithItsScores()
    {
        // Same composition (so same precursor mass), different order: only the fragments tell them apart.
        var candidates = Candidates("QRSFHSKVFSIQRQKAIYATKM", Known, "MKTAYIAKQRQISFVKSHFRSQ");
        var fragmentTolerance = Tolerance.Create(10);
        // ApplyAllScores adds the scores whose keys are checked below: the p-score, the E-value
        // and the lambda-model C-score.
        var builder = new SearchRunnerBuilder()
            .BasicSearchAlgorithm(candidates, new BasicSearchAlgorithm.Parameters())
            .ApplyAllScores(new SearchRunnerBuilder.ScoreParameters(fragmentTolerance, false, false, false,
                LambdaModel.CreateFromCurrentVersion(Provider), true, false, null, 0, 10, false));
        var runner = builder.ToSearchRunner(new SearchRunnerParameters(fragmentTolerance, 0, 10, 7), Provider);

        // The two noise masses match no ion; one target gives one pair of target and hits.
        var pair = runner.RunSearch(new ITarget[] { MakeTarget(Known, 0, 1234.5678, 2345.6789) }, 2, CancellationToken.None, null).Single();

        // The hit with the most matched fragments is taken as best, and it must be the known
        // sequence and also the hit with the lowest p-score.
        var best = pair.Hits.OrderByDescending(h => h.MatchedTheoreticalFragmentsCount).First();
        Assert.Equal(Known, best.Proteoform.Proteoform.Sequence);
        // b and y ions of 2 to n-1 residues (the fragmentation's minimum size is 2).
        Assert.Equal(2 * (Known.Length - 2), best.MatchedTheoreticalFragmentsCount);
        Assert.Equal(best, pair.Hits.OrderBy(h => (double)h.Scores[PScoreAlgorithm.PScoreKey]).First());
        Assert.True((double)best.Scores[PScoreAlgorithm.PScoreKey] < 1e-10);
        Assert.True(best.Scores.ContainsKey(EValueAlgorithm.EValueKey));
        Assert.True(best.Scores.ContainsKey(CScoreAlgorithm.CScoreKey));
        // The decoy trials ran: shuffled decoys of the candidates were matched as well.
        Assert.NotEmpty(pair.DecoyHits);
    }

    [Fact]
    public void RunSearch_TargetWithoutFragmentsIsReportedWithNoHits()
    {
        var fragmentTolerance = Tolerance.Create(10);
        var runner = new SearchRunnerBuilder()
            .BasicSearchAlgorithm(Candidates(Known), new BasicSearchAlgorithm.Parameters())
            .ToSearchRunner(new SearchRunnerParameters(fragmentTolerance, 0, 10), Provider);
        var full = MakeTarget(Known);
        // Same precursor as the full target but an empty fragment list.
        var empty = new MadeTarget(full.Precursors[0], "HCD", new List<IInferredNeutralMass>());

        // One pair per target comes back in target order, including a target with no fragments.
        var pairs = runner.RunSearch(new ITarget[] { full, empty }, 0, CancellationToken.None, null).ToList();

        Assert.Equal(2, pairs.Count);
        Assert.NotEmpty(pairs[0].Hits);
        Assert.Same(empty, pairs[1].Target);
        Assert.Empty(pairs[1].Hits);
    }

    [Fact]
    public void ProteoformLevelClassifiers_ReadPTMsLocalizedFromItsOwnFlag()
    {
        // Bit 1 is ProteoformLevelFlags.PTMsLocalized, bit 2 PTMsIdentified.
        Assert.True(ProteoformLevelAlgorithm.GetProteoformLevelClassifiers((int)ProteoformLevelFlags.PTMsLocalized).PTMsLocalized);
        Assert.False(ProteoformLevelAlgorithm.GetProteoformLevelClassifiers((int)ProteoformLevelFlags.PTMsIdentified).PTMsLocalized);
    }

    /// <summary>
    /// The mass sits in a private property and is exposed only through the explicit
    /// IMassIntensityPair.Mass, so it is read through the interface; ChargeStates is null.
    /// </summary>
    internal class Mass : IInferredNeutralMass
    {
        public Mass(double mass, double intensity)
        {
            Value = mass;
            Intensity = intensity;
        }

        private double Value { get; }
        double IMassIntensityPair.Mass => Value;
        public double Intensity { get; }
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => null;
        public double SumIntensity => Intensity;
    }

    internal class FragmentSet : IFragmentSet
    {
        public FragmentSet(string method, ICollection<IInferredNeutralMass> fragments)
        {
            FragmentationMethodId = method;
            Fragments = fragments;
        }

        public string FragmentationMethodId { get; }
        public ICollection<IInferredNeutralMass> Fragments { get; }
    }

    /// <summary>
    /// Each made target has exactly one precursor and one fragment set.
    /// </summary>
    internal class MadeTarget : ITarget
    {
        public MadeTarget(IInferredNeutralMass precursor, string method, ICollection<IInferredNeutralMass> fragments)
        {
            Precursors = new List<IInferredNeutralMass> { precursor };
            FragmentSets = new List<IFragmentSet> { new FragmentSet(method, fragments) };
        }

        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSet> FragmentSets { get; }
        public bool HasPrecursor() => Precursors.Count > 0;
    }
}
