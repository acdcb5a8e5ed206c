using System;
using System.IO;
using TopDown.Search.PufDb;
using SQLite;

/// <summary>
/// Writes a small search result (.pufdb) file through the code's own admin: one data file, one search, and one
/// target per hit (30 forward hits with good p-scores and worse ones, 15 decoys), each with its precursor, one
/// fragment and one matched ion.
/// </summary>
public static class DemoPufDb
{
    public static void Write(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        var folder = Path.GetDirectoryName(path);
        new SQLitePufDbDatabaseAdmin(path).CreateDatabase();
        // the data file the results came from has to be beside them; its scans are not read by the example
        File.WriteAllBytes(Path.Combine(folder, "demo.raw"), Array.Empty<byte>());

        var random = new Random(7);
        using var conn = new SQLiteConnection(path);
        conn.BeginTransaction();
        conn.Execute("insert into DataFile (Id, Name, FilePath) values (1, 'demo.raw', ?)", Path.Combine(folder, "demo.raw"));
        conn.Execute("insert into Search (Id, Name) values (1, 'Absolute Mass')");

        for (var n = 1; n <= 45; n++)
        {
            var isDecoy = n > 30;
            // forwards: -log10 p from 2 to 20; decoys: -log10 p from 0.1 to 4
            var negLogP = isDecoy ? 0.1 + 3.9 * random.NextDouble() : 2 + 18 * random.NextDouble();
            var sequence = "PEPTIDE" + new string('K', n % 5 + 1);

            conn.Execute("insert into Target (Id, DataFileId, Mz, PrecursorScanNumbers) values (?, 1, 800.5, ?)", n, (10 * n).ToString());
            conn.Execute("insert into Precursor (Id, TargetId, Mass, Intensity, Score, MassType) values (?, ?, 8000.1, 1e6, 1, 0)", n, n);
            conn.Execute("insert into FragmentSet (Id, TargetId, FragmentationMethodId, ScanNumbers) values (?, ?, 'HCD', ?)", n, n, (10 * n + 1).ToString());
            conn.Execute("insert into Fragment (Id, FragmentSetId, Mass, Intensity, Score, MassType) values (?, ?, 500.25, 1e5, 1, 0)", n, n);
            conn.Execute("insert into FragmentChargeState (FragmentId, Charge, Intensity) values (?, 1, 1e5)", n);
            conn.Execute("insert into SearchInstance (Id, TargetId, SearchId) values (?, ?, 1)", n, n);
            var accession = (isDecoy ? "D" : "P") + n.ToString("00000");
            conn.Execute("insert into Entry (Id, AccessionNumber, Description, TaxonId) values (?, ?, 'demo protein', 9606)", n, accession);
            conn.Execute("insert into Isoform (Id, EntryId, AccessionNumber, Description, Sequence) values (?, ?, ?, 'demo isoform', ?)", n, n, accession + "-1", sequence);
            conn.Execute("insert into ChemicalProteoform (Id, Sequence, MonoisotopicMass, AverageMass, ModificationHash) values (?, ?, 927.45, 928.0, '')", n, sequence);
            conn.Execute("insert into BiologicalProteoform (Id, ChemicalProteoformId, IsoformId, StartIndex, EndIndex) values (?, ?, ?, 0, ?)", n, n, n, sequence.Length - 1);
            conn.Execute("insert into Hit (Id, SearchInstanceId, ChemicalProteoformId, MatchingPrecursorId, IsDecoy, MatchedTheoreticalFragmentsCount, ProbabilityScore, EmpiricalPScore, ExpectedValueScore, ProteoformLevel, CScore) values (?, ?, ?, ?, ?, 5, ?, 0, ?, 0, 50)",
                n, n, n, n, isDecoy ? 1 : 0, Math.Pow(10, -negLogP), Math.Pow(10, -negLogP) * 100);
            conn.Execute("insert into MatchedTheoreticalFragment (Id, HitId, IonTypeId, CleavageSiteIndex, IonNumber, Name, TheoreticalMass) values (?, ?, 'B', 3, 4, 'b4', 500.24)", n, n);
            conn.Execute("insert into MatchedObservedFragment (MatchedTheoreticalFragmentId, MatchingFragmentId, Mass, IsDeltaM) values (?, ?, 500.25, 0)", n, n);
        }

        conn.Commit();
    }
}
