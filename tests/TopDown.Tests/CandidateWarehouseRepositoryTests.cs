/*
 * Round-trips two protein entries through each warehouse back end. The NHibernate repository is
 * created and loaded, then reopened with OpenRepository and checked by one shared assertion
 * helper. The SQLite directory server saves the same entries under a taxon and under a name. Each
 * test instance gets its own temporary directory, removed recursively in Dispose, while the
 * MariaDB test writes to whichever database the environment names.
 */
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Proteomics;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// NHibernate candidate warehouses: a SQLite file and a MariaDB database (on "localhost"; user, password and
/// database from TOPDOWN_MYSQL_USER / _PASSWORD / _DATABASE, by default topdown / topdown / topdown_warehouse,
/// which .ci/run makes) take protein entries and give them back; the SQLite directory server keeps one file per
/// name or taxon.
/// </summary>
[Collection("Warehouses folder")]
public class CandidateWarehouseRepositoryTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a fresh, uniquely named folder, and xUnit builds a new class
    /// instance for each test, so each test works in its own folder.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("warehouse").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Only an unset variable falls back, because ?? reacts to null alone; a variable set to an
    /// empty string is used as it is.
    /// </summary>
    static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    /// <summary>
    /// Builds new objects on each call, so the name-server test can call it twice without sharing
    /// instances. The first entry carries a cross reference, one isoform and one feature at index
    /// 3; the second has only a bare isoform.
    /// </summary>
    static ProteinEntry[] Entries()
    {
        var first = new ProteinEntry("P00001", "GENE1_HUMAN", "first protein", 9606);
        first.AddCrossReference("GeneID", "1001");
        var isoform = (ProteinIsoform)first.CreateIsoform("P00001-1", "first isoform", "MPEPTIDEK");
        isoform.AddFeature(3, "PSI-MOD", 46, 0.5);
        var second = new ProteinEntry("P00002", "GENE2_HUMAN", "second protein", 9606);
        second.CreateIsoform("P00002-1", "second isoform", "ACDEFGHIK");
        return new[] { first, second };
    }

    /// <summary>
    /// The accessions are sorted before comparing, so storage order does not matter. An unknown
    /// accession must give null rather than throw.
    /// </summary>
    static void AssertEntriesCameBack(IEntryProvider provider)
    {
        Assert.Equal(2, provider.GetEntryCount());
        Assert.Equal(new[] { "P00001", "P00002" }, provider.GetProteinEntries().Select(e => e.AccessionNumber).OrderBy(a => a));

        var first = provider.GetProteinEntry("P00001");
        Assert.Equal("first protein", first.Description);
        Assert.Equal(9606, first.TaxonId);
        var isoform = Assert.Single(first.Isoforms);
        Assert.Equal("MPEPTIDEK", isoform.Sequence);
        var feature = Assert.Single(isoform.Features);
        Assert.Equal(3, feature.StartIndex);
        Assert.Equal(46, feature.ModificationId);
        Assert.Null(provider.GetProteinEntry("P99999"));
    }

    [Fact]
    public void SQLiteWarehouse_CreatedAndLoaded_OpensWithItsEntries()
    {
        var path = Path.Combine(_dir, "warehouse.db");
        // Loading goes through one repository and the checks through a second one opened from the
        // same path, so the data must come back through a new opening of the file.
        NHibernateCandidateWarehouseRepository.CreateSQLite(path).LoadProteinEntries(Entries());

        using var provider = NHibernateCandidateWarehouseRepository.OpenRepository(path);
        AssertEntriesCameBack(provider);
    }

    [Fact]
    public void MySqlWarehouse_CreatedAndLoaded_OpensWithItsEntries()
    {
        string user = Setting("TOPDOWN_MYSQL_USER", "topdown"), password = Setting("TOPDOWN_MYSQL_PASSWORD", "topdown"),
            database = Setting("TOPDOWN_MYSQL_DATABASE", "topdown_warehouse");
        // Needs a reachable server on localhost, and the same three settings go to both creation
        // and opening, so both reach one database.
        NHibernateCandidateWarehouseRepository.CreateMySql(user, password, database, "localhost").LoadProteinEntries(Entries());

        using var provider = NHibernateCandidateWarehouseRepository.OpenRepository(user, password, database, "localhost");
        AssertEntriesCameBack(provider);
        // The second entry is checked only here, confirming that its isoform sequence also
        // survives the MySQL round trip.
        Assert.Equal("ACDEFGHIK", Assert.Single(provider.GetProteinEntry("P00002").Isoforms).Sequence);
    }

    [Fact]
    public void SqLiteDirectoryIsoformServer_SavesEntriesByNameAndTaxon_AndGivesThemBack()
    {
        using var server = new SqLiteDirectoryIsoformServer(Path.Combine(_dir, "entries"), InMemoryCoreInformationProvider.CreateFromEmbedded());

        server.SaveEntries(9606, true, Entries());
        // Take(1) stores only P00001 under the name, which the single-element check on byName
        // relies on.
        server.SaveEntries("mine", Entries().Take(1));

        // The taxon and the reviewed flag together pick the file name. The unreviewed variant has
        // no file, so HasEntries is false and GetEntries returns null instead of throwing.
        Assert.True(File.Exists(Path.Combine(_dir, "entries", "taxon9606_reviewed.db")));
        Assert.True(server.HasEntries(9606, true));
        Assert.False(server.HasEntries(9606, false));
        Assert.Null(server.GetEntries(9606, false));
        using (var byTaxon = server.GetEntries(9606, true))
            AssertEntriesCameBack(byTaxon);
        using var byName = server.GetEntries("mine");
        Assert.Equal("P00001", Assert.Single(byName.GetProteinEntries()).AccessionNumber);
    }
}
