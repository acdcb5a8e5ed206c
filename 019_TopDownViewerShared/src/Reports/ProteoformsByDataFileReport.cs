/*
 * Builds an Excel sheet of -log10 global Q-values with one row per proteoform record number and
 * one column per data file. The SQL groups level-0 hits at or under the cutoff by record number
 * and data file name and keeps the smallest Q-value. It sorts by file name, so each file's rows
 * are contiguous. Run adds a column at each change of file name, creates a row array the first
 * time a record number appears, and exports through CreateExcelFromData, returning the file path.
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
    public class ProteoformsByDataFileReport : ReportBase, IReport
    {
        public ProteoformsByDataFileReport(IReadOnlyDataSetProvider provider) : base(provider)
        {
        }

        public string Name
        {
            get
            {
                return "Proteoforms By Data File";
            }
        }

        public string Description
        {
            get
            {
                return "Show all of the -LOG Q-values in this project displayed by PFR and which data file they came from.";
            }
        }

        public string Run(double falseDiscoveryRateCutoff)
        {
            // Invariant culture formats the cutoff with '.' as the decimal separator, because it
            // is inserted directly into the SQL.
            string sql = string.Format(CultureInfo.InvariantCulture,
@"
select bio.ProteoformRecordNum, e.AccessionNumber, d.Name, min(q.GlobalQvalue) as GlobalQvalue
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join DataFile d on d.Id = h.DataFileId
inner join GlobalQualitativeConfidence q on q.HitId = h.Id and q.AggregationLevel = 0
where q.GlobalQvalue <= {0}
group by bio.ProteoformRecordNum, d.Name
order by d.Name;"
                
                , falseDiscoveryRateCutoff);

            List<ExportColumn> columns = new List<ExportColumn>()
            {
                new ExportColumn { Header = "PFR" },
                new ExportColumn { Header = "Accession" }
            };

            Dictionary<int, IList<object>> rows = new Dictionary<int, IList<object>>();
            // After the first file raises it to 2, values go to the slot that follows the PFR and
            // Accession cells.
            int numHeaderColumns = 1; // start at 1 so we skip the PFR field
            string previousDataFileName = null;
            // Rows hold two leading fields plus one slot per data file in the project. Files with
            // no passing hits never get a column, and their slots stay null.
            int numDataFiles = Convert.ToInt32(RunRawSQLSingleResult("select count(*) from DataFile;"));

            foreach (var row in RunRawSQL(sql).ToList())
            {
                int proteoformRecordNum = row[0].GetSafe(0);
                string accession = (string)row[1];
                string dataFileName = (string)row[2];
                // For example a Q-value of 0.01 gives 2.
                double globalQValue = -Math.Log10((double)row[3]);

                // Because rows are ordered by file name, each distinct name adds exactly one
                // column.
                if (dataFileName != previousDataFileName)
                {
                    columns.Add(new ExportColumn { Header = dataFileName });

                    previousDataFileName = dataFileName;
                    numHeaderColumns++;
                }

                // Accession comes from the first row seen for a record number; later rows only
                // fill Q-value slots.
                if (!rows.ContainsKey(proteoformRecordNum))
                {
                    object[] newRow = new object[numDataFiles + 2];
                    newRow[0] = proteoformRecordNum;
                    newRow[1] = accession;
                    rows.Add(proteoformRecordNum, newRow);
                }

                rows[proteoformRecordNum][numHeaderColumns] = globalQValue;
            }

            return CreateExcelFromData(rows.Values.ToArray(), columns);
        }
    }
}
