/*
 * Checks that targets written by the SQLite PufDb loader, or inserted straight into its tables,
 * come back from the reader with their masses, charge states, scan numbers and fragment sets. The
 * nested classes implement the charge state, neutral mass, fragment set, target and data file
 * interfaces with fixed values. Together they give one target with one precursor and one fragment
 * set of two fragments. Each test creates the schema with the admin at a fresh path, writes and
 * commits through the loader or with raw SQL, and then opens a reader on the same file. The
 * temporary folder is deleted on Dispose.
 */
using TopDown.MassSpectrometry;
using TopDown.Search;
using TopDown.Search.PufDb;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// A PufDb search file made by its admin and filled with targets by its loader gives the targets back through
/// the reader, with their precursor and fragment masses, charge states and scan numbers.
/// </summary>
public class PufDbTargetTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and the fixed
    /// file name search.pufdb never clashes.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("pufdb").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The most abundant and average m/z are fixed offsets from the monoisotopic m/z, and through
    /// lifted nullable arithmetic they are null whenever it is null.
    /// </summary>
    class ChargeState : IInferredChargeState
    {
        public ChargeState(int charge, double mz) { Charge = charge; MonoisotopicMz = mz; }
        public int Charge { get; }
        public double Intensity => 10;
        public double? MonoisotopicMz { get; }
        public double? MostAbundantMz => MonoisotopicMz + 0.5;
        public double? AverageMz => MonoisotopicMz + 0.6;
        public double Score => 0.9;
        public double ScalingFactor => 1;
        public double? AppliedPpmShift => null;
    }

    class NeutralMass : IInferredNeutralMass
    {
        /// <summary>
        /// Each mass carries one charge state at mass/charge plus 1.00728, the proton mass: the
        /// precursor 10000.5 at charge 10 gives 1001.05728.
        /// </summary>
        public NeutralMass(double mass, int charge) { Mass = mass; ChargeStates = new List<IInferredChargeState> { new ChargeState(charge, mass / charge + 1.00728) }; }
        public double Mass { get; }
        public double Intensity => 100;
        public double Score => 0.8;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates { get; }
        public double SumIntensity => 120;
    }

    class FragmentSet : IFragmentSetWithSource
    {
        public string FragmentationMethodId => "HCD";
        /// <summary>
        /// Two fragments at charges 1 and 2; they are compared sorted when read back, so the
        /// reader's order does not matter.
        /// </summary>
        public ICollection<IInferredNeutralMass> Fragments { get; } = new List<IInferredNeutralMass> { new NeutralMass(500.25, 1), new NeutralMass(1200.5, 2) };
        public ICollection<int> ScanNumbers { get; } = new List<int> { 12, 13 };
    }

    class Target : ITargetWithSource
    {
        public IList<IInferredNeutralMass> Precursors { get; } = new List<IInferredNeutralMass> { new NeutralMass(10000.5, 10) };
        public double Mz => 1001.06;
        public ICollection<int> PrecursorScanNumbers { get; } = new List<int> { 11 };
        public ICollection<IFragmentSetWithSource> FragmentSets { get; } = new List<IFragmentSetWithSource> { new FragmentSet() };
        /// <summary>
        /// The explicit ITarget member casts into a new list on each call, so changes made to that
        /// list do not reach FragmentSets.
        /// </summary>
        ICollection<IFragmentSet> ITarget.FragmentSets => FragmentSets.Cast<IFragmentSet>().ToList();
        public bool HasPrecursor() => Precursors.Count > 0;
    }

    class DataFile : IInstrumentDataFile
    {
        public string Creator => "test";
        public DateTime CreationDate => new(2026, 1, 2);
        public string Name => "run1";
        public string Description => "a run";
        public string FilePath => "run1.raw";
    }

    [Fact]
    public async Task PufDb_LoadedTargets_AreReadBackWithTheirMassesAndScans()
    {
        var path = Path.Combine(_dir, "search.pufdb");
        new SQLitePufDbDatabaseAdmin(path).CreateDatabase();
        using (var loader = new SQLitePufDbLoader(path))
        {
            // The loader takes ITarget references; the target passed here also implements
            // ITargetWithSource, which carries the m/z and scan numbers checked later.
            await loader.LoadTargets(new ITarget[] { new Target() }, new DataFile());
            // Committed before the loader is disposed so that the reader opened next sees the
            // rows.
            loader.Commit();
        }

        using var reader = new SQLitePufDbReader(path);
        // The result is cast to ITargetWithSource to reach Mz and the scan numbers, which plain
        // ITarget does not expose.
        var target = (ITargetWithSource)Assert.Single(await reader.CreateTargets());

        Assert.Equal(1001.06, target.Mz);
        Assert.Equal(new[] { 11 }, target.PrecursorScanNumbers);
        var precursor = Assert.Single(target.Precursors);
        Assert.Equal(10000.5, precursor.Mass);
        Assert.Equal(10, Assert.Single(precursor.ChargeStates).Charge);
        var fragments = Assert.Single(target.FragmentSets);
        Assert.Equal("HCD", fragments.FragmentationMethodId);
        Assert.Equal(new[] { 12, 13 }, fragments.ScanNumbers);
        // Sorted before comparing, so the check does not depend on the order in which fragments
        // are read back.
        Assert.Equal(new[] { 500.25, 1200.5 }, fragments.Fragments.Select(f => f.Mass).OrderBy(m => m));
    }

    [Fact]
    public async Task PufDb_FragmentSetWithoutScanNumbers_IsReadBackWithNone()
    {
        var path = Path.Combine(_dir, "search.pufdb");
        new SQLitePufDbDatabaseAdmin(path).CreateDatabase();
        // ScanNumbers is the concrete List that FragmentSet builds, so it can be cleared through a
        // cast before loading; the empty list must be read back as empty.
        var target = new Target();
        ((List<int>)target.FragmentSets.Single().ScanNumbers).Clear();
        using (var loader = new SQLitePufDbLoader(path))
        {
            await loader.LoadTargets(new ITarget[] { target }, new DataFile());
            loader.Commit();
        }

        using var reader = new SQLitePufDbReader(path);
        var read = (ITargetWithSource)Assert.Single(await reader.CreateTargets());
        Assert.Empty(Assert.Single(read.FragmentSets).ScanNumbers);
    }

    [Fact]
    public async Task PufDb_FragmentSetsWithInterleavedFragmentIds_AreReadBackWhole()
    {
        var path = Path.Combine(_dir, "search.pufdb");
        new SQLitePufDbDatabaseAdmin(path).CreateDatabase();
        using (var conn = new SQLite.SQLiteConnection(path))
        {
            // Rows are inserted by hand so that fragment Ids can alternate between the two
            // fragment sets of one target.
            conn.Execute("insert into Target (Id, DataFileId, Mz, PrecursorScanNumbers) values (1, 1, 800.5, '10')");
            conn.Execute("insert into Precursor (Id, TargetId, Mass, Intensity, Score, MassType) values (1, 1, 8000.1, 1e6, 1, 0)");
            conn.Execute("insert into PrecursorChargeState (PrecursorId, Charge, Intensity) values (1, 10, 1e6)");
            conn.Execute("insert into FragmentSet (Id, TargetId, FragmentationMethodId, ScanNumbers) values (1, 1, 'HCD', '11'), (2, 1, 'ETD', '12')");
            // fragments 1 and 3 in the HCD set, 2 in the ETD set
            conn.Execute("insert into Fragment (Id, FragmentSetId, Mass, Intensity, Score, MassType) values (1, 1, 500, 1, 1, 0), (2, 2, 600, 1, 1, 0), (3, 1, 700, 1, 1, 0)");
            // Each fragment gets one charge state, at charge 1.
            conn.Execute("insert into FragmentChargeState (FragmentId, Charge, Intensity) values (1, 1, 1), (2, 1, 1), (3, 1, 1)");
        }

        using var reader = new SQLitePufDbReader(path);
        var target = Assert.Single(await reader.CreateTargets());
        // Each set is reduced to a method:masses label and the labels are sorted, so the reader
        // passes only if it groups fragments by their FragmentSetId, not by runs of consecutive
        // Ids.
        Assert.Equal(new[] { "ETD:600", "HCD:500,700" },
            target.FragmentSets.Select(s => s.FragmentationMethodId + ":" + string.Join(",", s.Fragments.Select(f => f.Mass))).OrderBy(x => x));
    }
}
