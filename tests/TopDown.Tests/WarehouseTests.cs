/*
 * Tests the SQLite warehouse repository, which lists warehouse files in a Warehouses folder under
 * the test binaries, and the composite repository, which joins one adding repository with others.
 * It also checks that ApcDatabaseLoader passes entries to a warehouse loader. The constructor and
 * Dispose both delete that folder, so each test starts and ends without it. The collection
 * attribute keeps these tests from running in parallel with others in the same xUnit collection.
 * ListWarehouseRepository and BatchLoader are in-memory doubles defined here.
 */
using System.Collections.ObjectModel;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Search;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// Candidate warehouses: the SQLite warehouse folder under the application directory, and the composite
/// that shows several repositories as one list.
/// </summary>
[Collection("Warehouses folder")]
public class WarehouseTests : IDisposable
{
    /// <summary>
    /// One fixed path shared by every test. The tests rely on the repository reading this same
    /// folder.
    /// </summary>
    static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Warehouses");

    public WarehouseTests()
    {
        // Removes warehouses left by an earlier test or run before the repository under test scans
        // the folder.
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }

    public void Dispose()
    {
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }

    /// <summary>A repository holding the warehouses it is given, as a second source for the composite.</summary>
    class ListWarehouseRepository : IWarehouseRepository
    {
        readonly ObservableCollection<CandidateDatabase> _list;

        public ListWarehouseRepository(params CandidateDatabase[] warehouses)
        {
            // The read-only view wraps this same collection, so Save and Remove show up in
            // CandidateWarehouses at once.
            _list = new ObservableCollection<CandidateDatabase>(warehouses);
            CandidateWarehouses = new ReadOnlyObservableCollection<CandidateDatabase>(_list);
        }

        public ReadOnlyObservableCollection<CandidateDatabase> CandidateWarehouses { get; }
        /// <summary>
        /// Appends without checking ids, so unlike the SQLite repository a second save of one id
        /// adds a duplicate.
        /// </summary>
        public void SaveCandidateWarehouse(CandidateDatabase warehouse) => _list.Add(warehouse);
        public void RemoveCandidateWarehouse(CandidateDatabase warehouse) => _list.Remove(warehouse);
        /// <summary>
        /// Single throws InvalidOperationException when no warehouse, or more than one, has the id.
        /// </summary>
        public CandidateDatabase GetCandidateDatabase(string id) => _list.Single(w => w.InternalId == id);
    }

    [Fact]
    public void SqLiteWarehouseRepository_ListsTheWarehouseFilesByName_AndKeepsSavedOnes()
    {
        Directory.CreateDirectory(Folder);
        // An empty file is enough. The warehouse is listed by the file name without its extension,
        // which serves as both Name and id.
        File.WriteAllBytes(Path.Combine(Folder, "taxon9606_reviewed.db"), Array.Empty<byte>());

        var repository = new SqLiteWarehouseRepository(readOnly: false);

        var warehouse = Assert.Single(repository.CandidateWarehouses);
        Assert.Equal("taxon9606_reviewed", warehouse.Name);
        Assert.False(warehouse.ReadOnly);
        Assert.Same(warehouse, repository.GetCandidateDatabase("taxon9606_reviewed"));

        // a second save of one id is ignored
        repository.SaveCandidateWarehouse(new CandidateDatabase(false) { InternalId = "mine", Name = "mine" });
        repository.SaveCandidateWarehouse(new CandidateDatabase(false) { InternalId = "mine", Name = "mine" });
        // Two entries: the warehouse from the file and "mine", with the repeated save not counted.
        Assert.Equal(2, repository.CandidateWarehouses.Count);

        repository.RemoveCandidateWarehouse(repository.GetCandidateDatabase("mine"));
        // Looking up a removed id throws rather than returning null.
        Assert.Throws<InvalidOperationException>(() => repository.GetCandidateDatabase("mine"));
    }

    [Fact]
    public void SqLiteWarehouseRepository_RemovingAWarehouse_DeletesItsFile()
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllBytes(Path.Combine(Folder, "taxon9606_reviewed.db"), Array.Empty<byte>());

        var repository = new SqLiteWarehouseRepository(readOnly: false);
        repository.RemoveCandidateWarehouse(repository.GetCandidateDatabase("taxon9606_reviewed"));

        // the folder is read again: the removed warehouse does not come back
        Assert.Empty(new SqLiteWarehouseRepository(readOnly: false).CandidateWarehouses);
    }

    [Fact]
    public void CompositeWarehouseRepository_ListsAllRepositories_SavesToTheAdder_AndRefusesReadOnlyWarehouses()
    {
        var adder = new ListWarehouseRepository(new CandidateDatabase(false) { InternalId = "a", Name = "a" });
        var other = new ListWarehouseRepository(new CandidateDatabase(true) { InternalId = "shared", Name = "shared" });
        // The first argument receives saves and removals, and the array lists the other sources.
        var composite = new CompositeWarehouseRepository(adder, new[] { other });

        // The adder's warehouses are listed first, then those of the other repositories in order.
        Assert.Equal(new[] { "a", "shared" }, composite.CandidateWarehouses.Select(w => w.InternalId));
        Assert.True(composite.GetCandidateDatabase("shared").ReadOnly);

        var added = new CandidateDatabase(false) { InternalId = "b", Name = "b" };
        composite.SaveCandidateWarehouse(added);
        Assert.Same(added, adder.GetCandidateDatabase("b"));
        Assert.Equal(3, composite.CandidateWarehouses.Count);

        // "shared" was built with ReadOnly true, so the composite refuses to remove it.
        Assert.Throws<InvalidOperationException>(() => composite.RemoveCandidateWarehouse(composite.GetCandidateDatabase("shared")));
        // A warehouse the adder holds is removed from the adder, leaving only "a" there.
        composite.RemoveCandidateWarehouse(added);
        Assert.Equal(new[] { "a" }, adder.CandidateWarehouses.Select(w => w.InternalId));
    }

    /// <summary>A warehouse loader that keeps the batches it is given.</summary>
    class BatchLoader : ICandidateWarehouseLoader
    {
        public List<List<ProteinEntry>> Batches { get; } = new();
        /// <summary>
        /// Each call records one batch, materialised with ToList so the test can inspect it
        /// afterwards.
        /// </summary>
        public void LoadProteinEntries(IEnumerable<ProteinEntry> proteinEntries) => Batches.Add(proteinEntries.ToList());
    }

    [Fact]
    public void ApcDatabaseLoader_HandsTheEntriesToTheWarehouse_WithGeneratedCandidateSequences()
    {
        var entry = new ProteinEntry("P00001", "GENE", "test protein");
        entry.CreateIsoform("P00001-1", "test isoform", "MPEPTIDEK");
        var loader = new ApcDatabaseLoader();
        var progress = new List<int>();
        loader.ProgressUpdated += (_, e) => progress.Add(e.Progress);
        var warehouse = new BatchLoader();

        // The provider argument is null and autoGenerateCandidates is false.
        loader.LoadCandidateWarehouse(new[] { entry }, 1, warehouse, (IExtendedInformationProvider)null!, autoGenerateCandidates: false);
        Assert.Same(entry, Assert.Single(Assert.Single(warehouse.Batches)));
        // With generation off, the isoform ends up with no candidate sequences.
        Assert.Empty(entry.Isoforms.Single().CandidateIsoformSequences);
        // Progress is reported twice, first as 0 and then as 1.
        Assert.Equal(new[] { 0, 1 }, progress);
    }
}
