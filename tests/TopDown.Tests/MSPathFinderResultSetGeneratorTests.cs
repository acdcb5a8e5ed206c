/*
 * Writes tab-separated search results into a temporary folder and a subfolder. It checks that
 * GetAllEntryAccessions reads only files ending in _IcTda.tsv, at any depth, and keeps the
 * accessions from rows that pass the fragment and q-value limits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Reporting;
using Xunit;

namespace TopDown.Tests
{
    public class MSPathFinderResultSetGeneratorTests
    {
        [Fact]
        public async Task GetAllEntryAccessions_ReadsTheIcTdaFilesBelowTheFolderAndFilters()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mspf-" + Guid.NewGuid().ToString("N")));
            try
            {
                var sub = folder.CreateSubdirectory("run2");
                const string header = "Scan\tSequence\tProteinName\t#MatchedFragments\tQValue";
                File.WriteAllLines(Path.Combine(folder.FullName, "run1_IcTda.tsv"), new[]
                {
                    header,
                    "10\tPEPTIDE\tsp|P12345|ALBU_HUMAN\t12\t0.001",
                    "11\tPEPTIDE\tsp|P12345|ALBU_HUMAN\t9\t0.002",
                    // too few fragments
                    "12\tPEPTIDE\tsp|Q9Y6K9|NEMO_HUMAN\t0\t0.001",
                    // above the q-value cutoff
                    "13\tPEPTIDE\tsp|P69905|HBA_HUMAN\t20\t0.5",
                    // no accession in the name
                    "14\tPEPTIDE\tcontaminant\t20\t0.001",
                });
                File.WriteAllLines(Path.Combine(sub.FullName, "run2_IcTda.tsv"), new[] { header, "20\tPEPTIDE\ttr|O00512|BCL9_HUMAN\t5\t0.01" });
                // not a result file
                File.WriteAllLines(Path.Combine(folder.FullName, "notes.tsv"), new[] { header, "1\tX\tsp|P68871|HBB_HUMAN\t5\t0" });

                // A parallelism of 1 keeps the file reads sequential.
                var generator = new MSPathFinderResultSetGenerator(folder, folder, new ParallelOptions { MaxDegreeOfParallelism = 1 }, null, null, minimumMatchingFragments: 1, fdrCutoff: 0.1);
                // P12345 appears on two rows but is listed once. O00512 comes from the subfolder
                // with a q-value of 0.01, under the 0.1 cutoff. Every other row or file is
                // dropped.
                var accessions = (await generator.GetAllEntryAccessions(CancellationToken.None, null)).OrderBy(x => x).ToList();

                Assert.Equal(new[] { "O00512", "P12345" }, accessions);
            }
            finally
            {
                // Deletes the folder recursively, even when an assertion fails.
                folder.Delete(true);
            }
        }
    }
}
