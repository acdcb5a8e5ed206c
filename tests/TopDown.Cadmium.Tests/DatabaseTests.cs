/*
 * Runs the Cadmium pipeline from simulated .stori files into a new .i2ms SQLite file, then checks
 * the stored rows over a plain SQLite connection. The loader is filled in one fixed sequence:
 * group, processed ions, charge-assigned ions, calibration summary, threshold aggregates,
 * finalize, commit. It is disposed before the file is read back. A second test checks that the
 * loader will not take a path where a file already exists.
 */
using SQLite;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Database.I2MS;
using TopDown.Cadmium.Transients;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class DatabaseTests
{
    private static readonly ParallelOptions Serial = new() { MaxDegreeOfParallelism = 1 };

    [Fact]
    public void LoaderCreatesAnI2msDatabaseAndStoriGroupLoaderFillsItWithTheProcessedIons()
    {
        // Scan 1 holds charges 10 and 15 and scan 2 holds charge 12. That gives three ions over
        // two scans, which the count asserts rely on.
        var folder = CadmiumSimulation.WriteStoriFolder(
            CadmiumSimulation.Simulate(1, (12000, 10), (12000, 15)),
            CadmiumSimulation.Simulate(2, (12000, 12)));
        var provider = FlatBufferProvider.CreateFromDirectory(folder);
        var path = Path.Combine(folder.FullName, "result.i2ms");
        // Each charge z from 1 to 30 gets two calibration slopes, at 98% and 102% of its expected
        // slope. For example, z = 10 gives 4.9e6 and 5.1e6, so each simulated ion fits only its
        // own charge. The 30 entries become 30 CalibrationChargeState rows.
        var chargeData = EmpiricalChargeData.CreateFromDictionary(Enumerable.Range(1, 30).ToDictionary(z => z,
            z => (IList<double>)new List<double> { CadmiumSimulation.SlopePerCharge * z * 0.98, CadmiumSimulation.SlopePerCharge * z * 1.02 }));

        using (var loader = new SQLiteI2msLoader(path))
        {
            // The group is registered before processing because ProcessDirectory receives its
            // loader.
            var group = loader.AddStoriGroupLoader(folder.FullName, provider);
            var ions = new TransientDirectoryProcessor().ProcessDirectory(provider, new StoriBytesReader(),
                CadmiumSimulation.StoriProcessor(), group, po: Serial).ToList();
            loader.LoadChargeAssignedIons(new SingleIonChargeAssigner(new BayesianChargeFinder(chargeData)).Assign(ions));
            loader.LoadCalibrationSummary(chargeData);
            loader.LoadThresholdAggregates(new ThresholdAggregator());
            loader.FinalizeIons();
            loader.Commit();
        }

        // The connection is opened after the using block, so the loader has already committed and
        // released the file.
        using var conn = new SQLiteConnection(path);
        Assert.Equal("1.15", conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", SQLiteI2msDatabaseAdmin.VersionKeyStatic));
        Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from StoriGroup where FilePath = ? and ScanCount = 2", folder.FullName));
        Assert.Equal(new[] { 10, 12, 15 }, conn.QueryScalars<int>("select Charge from Ion order by Charge").ToArray());
        Assert.Equal(3, conn.ExecuteScalar<int>("select sum(ChargeAssigned) from ScanIonCount"));
        Assert.Equal(30, conn.ExecuteScalar<int>("select count(*) from CalibrationChargeState"));
    }

    [Fact]
    public void LoaderRefusesAnExistingFile()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "result.i2ms");
        // Even an empty file counts as existing.
        File.WriteAllText(path, "");

        Assert.Throws<TopDownException>(() => new SQLiteI2msLoader(path));
    }
}
