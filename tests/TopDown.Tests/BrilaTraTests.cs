/*
 * Checks SQLiteBrilaTraCandidateProteoformProvider against a SQLite file written into a temporary
 * directory that Dispose removes. CreateDatabase stores one protein sequence, one gene row
 * pointing at it, and three forms of that gene. Each form gets its monoisotopic mass from the same
 * in-memory provider the tests use, so tolerance matching lines up exactly. The tests query with
 * minimal targets carrying just one precursor mass.
 */
using SQLite;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Search.BrilaTra;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// BrilaTra candidates from a SQLite database with the tables the provider reads (nothing in the tree makes
/// one): protein_sequence, gene and protein_form, whose RESID strings mark modifications before residues.
/// </summary>
public class BrilaTraTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own directory and database
    /// file.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("brilatra").FullName;
    readonly ICoreInformationProvider _provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>
    /// Deletes recursively, so the database file goes with the directory.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// One precursor and no fragment sets; HasPrecursor is therefore always true.
    /// </summary>
    class Target : ITarget
    {
        public Target(double mass) => Precursors = new List<IInferredNeutralMass> { new NeutralMass(mass) };
        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSet> FragmentSets { get; } = new List<IFragmentSet>();
        public bool HasPrecursor() => Precursors.Count > 0;
    }

    class NeutralMass : IInferredNeutralMass
    {
        public NeutralMass(double mass) => Mass = mass;
        public double Mass { get; }
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }

    /// <summary>
    /// Monoisotopic mass of an unmodified sequence, used both to fill the table and to build query
    /// masses.
    /// </summary>
    double Mass(string sequence) => new ChemicalProteoform(sequence).GetProteoformMass(_provider).GetMass(MassType.Monoisotopic);

    string CreateDatabase()
    {
        var path = Path.Combine(_dir, "brilatra.db");
        // The using declaration closes the connection when the method returns, before the provider
        // opens the file.
        using var conn = new SQLiteConnection(path);
        conn.Execute("CREATE TABLE protein_sequence (id INTEGER PRIMARY KEY, Sequence TEXT)");
        conn.Execute("CREATE TABLE gene (id INTEGER PRIMARY KEY, description TEXT, ProteinSequenceid INTEGER)");
        conn.Execute("CREATE TABLE protein_form (fid INTEGER PRIMARY KEY, id INTEGER, seq TEXT, monoMass REAL, avMass REAL, numBases INTEGER, basicSeq INTEGER)");
        conn.Execute("INSERT INTO protein_sequence VALUES (?, ?)", 1, "MPEPTIDEK");
        // Gene 7 points at protein sequence 1; the test reads an accession, an isoform description
        // and an entry description out of this text.
        conn.Execute("INSERT INTO gene VALUES (?, ?, ?)", 7, ">gene7, P00007-1; Isoform 1 in Gene seven protein", 1);
        foreach (var (fid, seq) in new[] { (1, "MPEPTIDEK"), (2, "PEPTIDEK"), (3, "PEPT") })
            conn.Execute("INSERT INTO protein_form VALUES (?, ?, ?, ?, ?, ?, ?)", fid, 7, seq, Mass(seq), Mass(seq) + 5, seq.Length, fid == 1 ? 1 : 0);
        return path;
    }

    [Fact]
    public void BrilaTraProvider_GivesTheFormsWithinToleranceOfAPrecursorMass()
    {
        var parameters = new SQLiteBrilaTraCandidateProteoformProvider.Parameters(Tolerance.Create(10));
        // EnsureDefaultValues fills the parameters not given to the constructor before the
        // provider uses them.
        parameters.EnsureDefaultValues();
        var provider = new SQLiteBrilaTraCandidateProteoformProvider(CreateDatabase(), _provider, parameters, null, null, null);

        // A query 0.001 Da above PEPTIDEK's mass must return that form alone.
        var candidate = Assert.Single(provider.GetCandidates(new[] { new Target(Mass("PEPTIDEK") + 0.001) }));
        Assert.Equal("PEPTIDEK", candidate.Proteoform.Sequence);
        Assert.Equal(Mass("PEPTIDEK"), candidate.GetMass(MassType.Monoisotopic), 6);
        // the gene description names the isoform, its summary and the entry's description
        var isoform = candidate.Proteoform.BiologicalProteoform.Isoform;
        Assert.Equal("P00007-1", isoform.AccessionNumber);
        Assert.Equal("Isoform 1", isoform.Description);
        Assert.Equal("Gene seven protein", isoform.ProteinEntry.Description);
        // StartIndex is zero-based: PEPTIDEK begins after the leading M of MPEPTIDEK, at index 1.
        Assert.Equal(1, candidate.Proteoform.BiologicalProteoform.StartIndex);

        // One dalton away, no form is within tolerance.
        Assert.Empty(provider.GetCandidates(new[] { new Target(Mass("PEPTIDEK") + 1) }));
        // Null targets give every form in the table, all three.
        Assert.Equal(3, provider.GetCandidates(null).Count());
    }

    [Fact]
    public void BrilaTraProvider_GivesATruncatedFormItsEndWithinTheProtein()
    {
        var parameters = new SQLiteBrilaTraCandidateProteoformProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        var provider = new SQLiteBrilaTraCandidateProteoformProvider(CreateDatabase(), _provider, parameters, null, null, null);

        // PEPT in MPEPTIDEK: residues 1 to 4
        var form = Assert.Single(provider.GetCandidates(new[] { new Target(Mass("PEPT")) })).Proteoform.BiologicalProteoform;
        // Both ends are zero-based and inclusive: indices 1 to 4 of MPEPTIDEK are P, E, P, T.
        Assert.Equal((1, 4), (form.StartIndex, form.EndIndex));
    }
}
