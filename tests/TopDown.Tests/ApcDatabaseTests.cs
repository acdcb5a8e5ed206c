using SQLite;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Search.Apc;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// The APC candidate database: made by its admin, filled by its loader, read by the candidate provider and the
/// slow entry provider.
/// </summary>
public class ApcDatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit creates a class instance for each test, so every test gets its own unique folder,
    /// which Dispose removes.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("apc").FullName;
    readonly ICoreInformationProvider _provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

    public void Dispose()
    {
        // The delete is recursive, taking the database file with it. Connections opened with using
        // var in a test are already disposed when the test method returns.
        Directory.Delete(_dir, true);
    }

    class Target : ITarget
    {
        /// <summary>
        /// The mass type defaults to monoisotopic; the average-mass test passes Average explicitly.
        /// </summary>
        public Target(double mass, MassType massType = MassType.Monoisotopic) => Precursors = new List<IInferredNeutralMass> { new NeutralMass(mass, massType) };
        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSet> FragmentSets { get; } = new List<IFragmentSet>();
        public bool HasPrecursor() => Precursors.Count > 0;
    }

    class NeutralMass : IInferredNeutralMass
    {
        public NeutralMass(double mass, MassType massType) { Mass = mass; MassType = massType; }
        public double Mass { get; }
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType { get; }
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }

    /// <summary>
    /// Entry P00001 (canonical isoform P00001-1, PEPTIDEK, with a cross-reference) and entry P00002 (P00002-1,
    /// ACDEFGHIK); PEPTIDEK and its N-terminal fragment PEPT as curated proteoforms of P00001, ACDEFGHIK as a
    /// proteoform of its own, and one cross-link.
    /// </summary>
    string CreateDatabase()
    {
        var path = Path.Combine(_dir, "candidates.apc");
        // The schema is created first so the loader opens an existing database.
        new SQLiteApcDatabaseAdmin(path).CreateDatabase();

        var first = new ProteinEntry("P00001", "GENE1", "first protein", 9606);
        first.AddCrossReference("GeneID", "1001");
        var canonical = (ProteinIsoform)first.CreateIsoform("P00001-1", "first isoform", "PEPTIDEK");
        // Marks PEPTIDEK as the canonical isoform of P00001.
        canonical.IsCanonical = true;
        var second = new ProteinEntry("P00002", "GENE2", "second protein", 9606);
        second.CreateIsoform("P00002-1", "second isoform", "ACDEFGHIK");

        using var loader = new SQLiteApcDatabaseLoader(path);
        loader.LoadProteinEntries(new IProteinEntry[] { first, second });
        // Curated proteoforms are given by entry accession. The stored rows are expected under
        // isoform P00001-1 with HasCuratedProteoforms set.
        loader.LoadCuratedProteoforms("P00001", new IChemicalProteoform[] { new ChemicalProteoform("PEPTIDEK"), new ChemicalProteoform("PEPT") }, _provider);
        // This proteoform is loaded with no entry, so its IsoformId is expected to be NULL.
        loader.LoadProteoforms(new IChemicalProteoform[] { new ChemicalProteoform("ACDEFGHIK") }, _provider);
        loader.LoadCrossLinks(new ICrossLink[] { new CrossLink("PSI-MOD", 1, 1, 2, 2, 3) });
        // The loaded rows are committed before the path is handed to readers.
        loader.Commit();
        return path;
    }

    /// <summary>
    /// Expected masses come from the same core provider the loader used, so they can be compared to
    /// 6 decimals.
    /// </summary>
    double Mass(string sequence) => new ChemicalProteoform(sequence).GetProteoformMass(_provider).GetMass(MassType.Monoisotopic);

    [Fact]
    public void ApcDatabase_MadeThroughTheCode_HoldsItsEntriesProteoformsAndCrossLinks()
    {
        var path = CreateDatabase();

        using var conn = new SQLiteConnection(path);
        Assert.Equal("2.0", conn.ExecuteScalar<string>("SELECT Value FROM DbMetadata WHERE MetadataKey = ?", "apc_version"));
        Assert.Equal(2, conn.ExecuteScalar<int>("SELECT count(*) FROM Entry"));
        Assert.Equal(1, conn.ExecuteScalar<int>("SELECT count(*) FROM CrossLink"));
        // curated proteoforms hang on their isoform, which is marked for them; the other proteoform hangs on none
        Assert.Equal(2, conn.ExecuteScalar<int>("SELECT count(*) FROM Proteoform p JOIN Isoform i ON i.Id = p.IsoformId WHERE i.AccessionNumber = ? AND i.HasCuratedProteoforms", "P00001-1"));
        Assert.Equal(1, conn.ExecuteScalar<int>("SELECT count(*) FROM Proteoform WHERE IsoformId IS NULL"));
        Assert.Equal(Mass("PEPTIDEK"), conn.ExecuteScalar<double>("SELECT MonoisotopicMass FROM Proteoform WHERE Sequence = ?", "PEPTIDEK"), 6);
    }

    [Fact]
    public void ApcCandidateProvider_GivesTheProteoformsWithinTheToleranceOfATargetMass()
    {
        var path = CreateDatabase();
        var parameters = new SQLiteApcCandidateProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        using var apc = new SQLiteApcCandidateProvider(path, _provider, parameters);

        // An offset of 0.0001 falls within the tolerance of 10 and 0.1 falls outside it, as the
        // next empty result shows. Only PEPT lies near this target.
        var candidate = Assert.Single(apc.GetCandidates(new[] { new Target(Mass("PEPT") + 0.0001) }));
        Assert.Equal("PEPT", candidate.Proteoform.Sequence);
        // The candidate links back through the curated proteoform to the canonical isoform's
        // accession.
        Assert.Equal("P00001-1", candidate.Proteoform.BiologicalProteoform.Isoform.AccessionNumber);
        Assert.Equal(Mass("PEPT"), candidate.GetMass(MassType.Monoisotopic), 6);

        Assert.Empty(apc.GetCandidates(new[] { new Target(Mass("PEPT") + 0.1) }));
        // both targets at once: one candidate each, whatever their order
        Assert.Equal(new[] { "PEPT", "PEPTIDEK" },
            apc.GetCandidates(new[] { new Target(Mass("PEPTIDEK")), new Target(Mass("PEPT")) }).Select(c => c.Proteoform.Sequence).OrderBy(s => s));

        var entry = apc.GetProteinEntry("P00001");
        Assert.Equal("PEPTIDEK", Assert.Single(entry.Isoforms).Sequence);
    }

    [Fact]
    public void ApcCandidateProvider_OnAnInjectedConnection_LeavesItOpenForItsOwner()
    {
        using var conn = new SQLiteConnection(CreateDatabase());
        var parameters = new SQLiteApcCandidateProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        using var apc = new SQLiteApcCandidateProvider(conn, _provider, parameters);

        Assert.Equal("PEPT", Assert.Single(apc.GetCandidates(new[] { new Target(Mass("PEPT")) })).Proteoform.Sequence);
        // The injected connection still works here and sees all three proteoforms: PEPTIDEK, PEPT
        // and ACDEFGHIK.
        Assert.Equal(3, conn.ExecuteScalar<int>("SELECT count(*) FROM Proteoform"));
    }

    [Fact]
    public void ApcCandidateProvider_WithAnEntryFilter_CountsForProgressAndGivesThatEntrysCandidates()
    {
        var parameters = new SQLiteApcCandidateProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        // The filter value is given as a quoted SQL literal.
        parameters.SetParameter(SQLiteApcCandidateProvider.Parameters.ProtienEntryAccessionFilterKey, "'P00001'");
        using var apc = new SQLiteApcCandidateProvider(CreateDatabase(), _provider, parameters);

        // With no targets the filter alone picks the candidates, here both curated proteoforms of
        // P00001.
        var candidates = apc.GetCandidates(null, progress: new Progress<double>()).Select(c => c.Proteoform.Sequence);
        Assert.Equal(new[] { "PEPT", "PEPTIDEK" }, candidates.OrderBy(s => s));
    }

    [Fact]
    public void ApcCandidateProvider_MatchesAverageMassPrecursorsOnTheAverageMass_PastTwentyRanges()
    {
        var parameters = new SQLiteApcCandidateProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        using var apc = new SQLiteApcCandidateProvider(CreateDatabase(), _provider, parameters);
        var average = new ChemicalProteoform("PEPT").GetProteoformMass(_provider).GetMass(MassType.Average);

        // 21 windows apart, so the rows are checked one by one against the precursors
        var targets = Enumerable.Range(1, 20).Select(k => new Target(2000 + 100 * k, MassType.Average)).Append(new Target(average, MassType.Average));
        Assert.Equal("PEPT", Assert.Single(apc.GetCandidates(targets)).Proteoform.Sequence);
    }

    [Fact]
    public void SlowApcEntryProvider_ReadsTheEntriesBack()
    {
        var path = CreateDatabase();
        using var slow = new SQLiteSlowApcProteinEntryProvider(path);

        Assert.Equal(2, slow.GetEntryCount());
        var entries = slow.GetProteinEntries().ToList();
        // Entries are read back in no guaranteed order, so their accessions are sorted.
        Assert.Equal(new[] { "P00001", "P00002" }, entries.Select(e => e.AccessionNumber).OrderBy(a => a));
        var first = slow.GetProteinEntry("P00001");
        Assert.Equal("first protein", first.Description);
        Assert.Equal("ACDEFGHIK", Assert.Single(slow.GetProteinEntry("P00002").Isoforms).Sequence);
    }
}
