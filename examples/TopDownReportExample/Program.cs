using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TopDown.Database.ResultDataSet;
using TopDown.Reporting;
using TopDown.Reporting.Statistics;
using TopDown.ResultReport;
using TopDown.SpectralProcessing;

// Makes a .tdReport from a folder of search result (.pufdb) files: the embedded core information is loaded into a new
// report, the result-set generator reads the hits, the FDR calculator gives them local and global q-values, the
// reporting loader writes what passes the cutoff into the report, which is then reopened (and upgraded if needed) and
// summarised.
//
//   TopDownReportExample <folder with .pufdb files and their data files> <report.tdReport> [fdr cutoff, 0.05]
//   TopDownReportExample --demo <folder> <report.tdReport>     (first writes a small demo .pufdb into the folder)

if (args.Length < 2 || (args[0] == "--demo" && args.Length < 3))
{
    Console.WriteLine("usage: TopDownReportExample <pufdb folder> <report.tdReport> [fdr cutoff]");
    Console.WriteLine("       TopDownReportExample --demo <folder> <report.tdReport>");
    return 1;
}

var demo = args[0] == "--demo";
var folder = new DirectoryInfo(demo ? args[1] : args[0]);
var reportPath = Path.GetFullPath(demo ? args[2] : args[1]);
var cutoff = !demo && args.Length > 2 ? double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 0.05;

if (demo)
{
    folder.Create();
    DemoPufDb.Write(Path.Combine(folder.FullName, "demo.pufdb"));
    Console.WriteLine($"Wrote {Path.Combine(folder.FullName, "demo.pufdb")}");
}

if (!folder.Exists)
{
    Console.WriteLine($"No folder {folder.FullName}");
    return 1;
}

new SQLiteReportingDatabaseAdmin(reportPath).CreateDatabase(overwrite: true);
// the viewer reads ion types, residues, modifications and elements from the report: load them before the hits
ReportCoreInformation.Load(reportPath);

var generator = new PufDbResultSetGenerator(folder, folder, new ParallelOptions { MaxDegreeOfParallelism = 1 }, 1);
var output = await generator.Generate(null, null, reportPath, CancellationToken.None, null);

var resultSets = output.ResultSets.ToList();
var calculator = resultSets.All(x => x.DecoyHits.Count > 0) && resultSets.Count > 0
    ? (IQValueCalculator)new EnhancedQValueCalculator()
    : new EmpiricalQValueCalculator();
var fdrResults = new FdrCalculator(calculator, HitAggregateType.Max)
    .CalculateFdr(output, false, cutoff, CancellationToken.None, null).ToList();

using (var loader = new SQLiteReportingLoader(reportPath))
{
    loader.LoadMetadata("ResultFolder", folder.FullName);
    loader.LoadMetadata("FdrCutoff", cutoff.ToString(System.Globalization.CultureInfo.InvariantCulture));
    // the data files' scans are not read here (no reader is given), so no spectra are stored
    await loader.LoadFdrResults(fdrResults, output.DataFilePaths, path => Task.FromResult<IInstrumentDataFileReader>(null), null, null, null, generator, false);
    loader.Commit();
}

// Reopen the report as the viewer does (SQLiteResultRepositoryFactory.Open, which upgrades an older file), list its
// result sets through the result repository, then count what was stored
var factory = SQLiteResultRepositoryFactory.Open(reportPath, Console.WriteLine);
using (var repository = factory.GetResultRepository())
{
    foreach (var set in repository.GetResultSets())
    {
        Console.WriteLine($"Result set '{set.Name}' (scores: {string.Join(", ", set.ScoreTypes.Select(x => x.Name))})");
    }
}
using var conn = new SQLiteConnection(reportPath, SQLiteOpenFlags.ReadOnly);

Console.WriteLine($"Report {reportPath} (reporting version {conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", SQLiteReportingDatabaseAdmin.VersionKeyStatic)})");
Console.WriteLine($"Data files: {conn.ExecuteScalar<int>("select count(*) from DataFile")}");
foreach (var (id, name) in conn.Query<ResultSetRow>("select Id, Name from ResultSet order by Id").Select(x => (x.Id, x.Name)))
{
    var hits = conn.ExecuteScalar<int>("select count(*) from Hit where ResultSetId = ?", id);
    var decoys = conn.ExecuteScalar<int>("select count(*) from DecoyHit where ResultSetId = ?", id);
    Console.WriteLine($"Result set {id} '{name}': {hits} hits kept, {decoys} decoy hits");
}

Console.WriteLine($"FDR summary (global q-values, cutoff {cutoff}):");
foreach (var result in fdrResults)
{
    foreach (var level in new[] { TopDown.Results.AggregationLevel.Proteoform, TopDown.Results.AggregationLevel.Isoform, TopDown.Results.AggregationLevel.Accession, TopDown.Results.AggregationLevel.IndividualHit })
    {
        var values = result.Wrappers.SelectMany(w => w.QualitativeConfidences).Where(c => c.AggregationLevel == level && c.GlobalQvalue.HasValue).Select(c => c.GlobalQvalue.Value).ToList();
        var best = values.Count > 0 ? values.Min().ToString("g3") : "-";
        Console.WriteLine($"  {result.ResultSet.Name} / {level}: {values.Count(v => v <= 0.01)} at 1%, {values.Count(v => v <= cutoff)} within the cutoff, best q {best}");
    }
}

return 0;

internal class ResultSetRow
{
    public int Id { get; set; }

    public string Name { get; set; }
}
