/*
 * Builds an Excel sheet of -log10 global Q-values with one row per protein entry and one column
 * per data file. A grouped SQL query keeps, for each accession and data file, the smallest level-0
 * global Q-value at or under the cutoff, sorted by file name. Run walks the rows, adding a column
 * whenever the file name changes and creating a row array the first time a Uniprot id appears. It
 * then passes rows and columns to CreateExcelFromData and returns the path of the written file.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

using EvleRen.OpenXml;
using TopDown.Tools;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Reports
{
    public class EntriesByDataFileReport : ReportBase, IReport
    {
        public EntriesByDataFileReport(IReadOnlyDataSetProvider provider) : base(provider)
        {
        }

        public string Name
        {
            get
            {
                return "Protein Entries By Data File";
            }
        }

        public string Description
        {
            get
            {
                return "Show all of the -LOG Q-values in this project displayed by accession and which data file they came from.";
            }
        }

        public string Run(double falseDiscoveryRateCutoff)
        {
            // Invariant culture keeps the cutoff's decimal separator as '.', because the number is
            // pasted straight into the SQL text.
            string sql = string.Format(CultureInfo.InvariantCulture,
@"
select e.UniprotId, e.AccessionNumber, d.Name, min(q.GlobalQvalue) as GlobalQvalue
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join DataFile d on d.Id = h.DataFileId
inner join GlobalQualitativeConfidence q on q.HitId = h.Id and q.AggregationLevel = 0
where q.GlobalQvalue <= {0}
group by e.AccessionNumber, d.Name
order by d.Name;"
                
                , falseDiscoveryRateCutoff);

            List<ExportColumn> columns = new List<ExportColumn>()
            {
                new ExportColumn { Header = "Uniprot Id" },
                new ExportColumn { Header = "Accession" }
            };

            Dictionary<string, IList<object>> rows = new Dictionary<string, IList<object>>();
            // The first data file raises this to 2, so its values land in the slot after the
            // Uniprot Id and Accession cells, and each later file takes the next slot.
            int numHeaderColumns = 1; // start at 1 so we skip the accession field
            string previousDataFileName = null;
            // Each row array gets the two leading fields plus one slot per data file in the
            // project, so slots for files with no passing hits stay null.
            int numDataFiles = Convert.ToInt32(RunRawSQLSingleResult("select count(*) from DataFile;"));

            foreach (var row in RunRawSQL(sql).ToList())
            {
                string uniprotId = (string)row[0];
                string accession = (string)row[1];
                string dataFileName = (string)row[2];
                // For example a Q-value of 0.001 becomes 3, and a Q-value of exactly 0 gives
                // positive infinity.
                double globalQValue = -Math.Log10((double)row[3]);

                // This depends on the query's order by d.Name: all rows of one file arrive
                // together, so each file adds exactly one column.
                if (dataFileName != previousDataFileName)
                {
                    columns.Add(new ExportColumn { Header = dataFileName });

                    previousDataFileName = dataFileName;
                    numHeaderColumns++;
                }

                if (!rows.ContainsKey(uniprotId))
                {
                    object[] newRow = new object[numDataFiles + 2];
                    newRow[0] = uniprotId;
                    newRow[1] = accession;
                    rows.Add(uniprotId, newRow);
                }

                rows[uniprotId][numHeaderColumns] = globalQValue;
            }

            return CreateExcelFromData(rows.Values.ToArray(), columns);
        }
    }
}
