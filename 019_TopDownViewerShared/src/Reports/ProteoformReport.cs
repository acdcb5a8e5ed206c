/*
 * Exports one row per biological proteoform that passes the cutoff at aggregation level 1. Each
 * row holds identity, sequence span, modifications, masses and global Q-value, then one column per
 * visible score type with that proteoform's best score. The SQL returns one row per proteoform and
 * score type, and Run folds consecutive rows with the same id into one output row. GetScoreTypes
 * collects the visible score types across result sets, sorted by id. That order sets both the
 * score headers built by GetColumns and the slot each score is written to. Terminal and residue
 * modification codes are turned into names through the provider's core information.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

using TopDown.Tools;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using EvleRen.OpenXml;
using TopDown.ResultReport;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Reports
{
    public class ProteoformReport : ReportBase, IReport
    {
        public ProteoformReport(IReadOnlyDataSetProvider provider) : base(provider)
        {
        }

        public string Name
        {
            get
            {
                return "Proteoform Report";
            }
        }

        public string Description
        {
            get
            {
                return "Dumps all proteoforms from the entire project.";
            }
        }

        /// <summary>
        /// The fifteen fixed headers line up with SQL columns 0 to 14. Score headers follow in the
        /// order of scoreTypes, which must match the order Run uses for score slots. Modifications
        /// receives the resolved names, while Modification Codes keeps the raw hash.
        /// </summary>
        private IList<ExportColumn> GetColumns(IList<IScoreType> scoreTypes)
        {
            List<string> headers = new List<string>()
            {
                "PFR",
                "Uniprot Id",
                "Accession",
                "Description",
                "Sequence",
                "Start Index",
                "End Index",
                "Sequence Length",
                "Modifications",
                "Modification Codes",
                "N Terminal Modification Code",
                "C Terminal Modification Code",
                "Monoisotopic Mass",
                "Average Mass",
                "Global Q-value",
            };

            headers.AddRange(scoreTypes.Select(scoreType => "Best " + scoreType.Name));
            return headers.Select(s => new ExportColumn { Header = s }).ToList();
        }

        public string Run(double falseDiscoveryRateCutoff)
        {
            // {0} is aggregation level 1 and {1} is the cutoff. Columns 0 to 14 are the fixed
            // fields, 15 is the score type id, 16 and 17 are the minimum and maximum score, and 18
            // is the biological proteoform id. Grouping by bio.Id and score type yields one SQL
            // row per proteoform per visible score type.
            string sql = string.Format(CultureInfo.InvariantCulture,
@"
select bio.ProteoformRecordNum, 
       e.UniProtId, 
       i.AccessionNumber,
       e.Description,
       p.Sequence, 
       bio.StartIndex, 
       bio.EndIndex, 
       length(p.Sequence),
       p.ModificationHash, 
       p.ModificationHash, 
       case when p.NTerminalModificationSetId is null then null else p.NTerminalModificationSetId || ':' || p.NTerminalModificationId end as NTerminalModification,
       case when p.CTerminalModificationSetId is null then null else p.CTerminalModificationSetId || ':' || p.CTerminalModificationId end as CTerminalModification,
       p.MonoisotopicMass,
       p.AverageMass,
       min(q.GlobalQvalue) as GlobalQvalue, 
       map.ScoreTypeId,
       min(s.Value) as MinResultValue,
       max(s.Value) as MaxResultValue,
       bio.Id as BiologicalProteoformId
from GlobalQualitativeConfidence q
inner join BiologicalProteoform bio on bio.Id = q.ExternalId
inner join ChemicalProteoform p on p.Id	= bio.ChemicalProteoformId
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
where q.AggregationLevel = {0} AND q.GlobalQValue <= {1}
group by bio.Id, map.ScoreTypeId
order by GlobalQvalue, bio.Id;"
                
                , 1, falseDiscoveryRateCutoff);

            IList<IList<object>> rows = new List<IList<object>>();
            IList<IScoreType> scoreTypes = GetScoreTypes(Provider.GetResultSets());
            // A score type's position in this array is its column offset after the fixed fields.
            int[] distinctScoreTypeIds = scoreTypes.Select(x => x.Id).ToArray();

            // Starting at -1 makes the first SQL row open a new output row.
            int lastProteoformRecordNum = -1;
            IList<object> row = null;
            // Matches the fifteen fixed headers and SQL columns 0 to 14 that are copied as they
            // are.
            int numOtherFields = 15;

            foreach (var sqlRow in Provider.RunRawSQL(sql).ToList())
            {
                // Column 18 is bio.Id. Only a change of id opens a new row, so all rows of one
                // proteoform must be adjacent in the ordered result.
                int proteoformRecordNum = sqlRow[18].GetSafe(0);
                if (proteoformRecordNum != lastProteoformRecordNum)
                {
                    lastProteoformRecordNum = proteoformRecordNum;
                    // Score slots for types this proteoform has no score for stay null.
                    row = new object[numOtherFields + distinctScoreTypeIds.Length];
                    for (int i = 0; i < numOtherFields; i++)
                    {
                        row[i] = sqlRow[i];
                    }
                    
                    List<string> modificationsStrings = new List<string>();
                    // A terminal code of the form set:mod gets '@0' appended to make a one-entry
                    // hash. Single throws unless that hash resolves to exactly one modification.
                    // Terminal entries come first in the list, tagged @N or @C.
                    if(row[10] != null && row[10] != DBNull.Value)
                    {
                        IIndexedModification pair = ProteomicsUtilityExtended.CreateModificationsFromHash(string.Format("{0}@0", row[10]), Provider.CoreInformationProvider).Single();
                        modificationsStrings.Add(String.Format("{0}@N", pair.Name));
                    }
                    if (row[11] != null && row[11] != DBNull.Value)
                    {
                        IIndexedModification pair = ProteomicsUtilityExtended.CreateModificationsFromHash(string.Format("{0}@0", row[11]), Provider.CoreInformationProvider).Single();
                        modificationsStrings.Add(String.Format("{0}@C", pair.Name));
                    }

                    // Residue positions are shown 1-based, so a modification at Index 4 is written
                    // as '@5'.
                    var hash = row[8]?.ToString();
                    if (!string.IsNullOrEmpty(hash))
                    {
                        foreach (IIndexedModification pair in ProteomicsUtilityExtended.CreateModificationsFromHash(hash, Provider.CoreInformationProvider))
                        {
                            modificationsStrings.Add(String.Format("{0}@{1}", pair.Name, pair.Index + 1));
                        }
                    }
                    // With no modifications at all, the cell keeps the raw hash value from SQL.
                    if (modificationsStrings.Count > 0)
                    {
                        row[8] = String.Join(", ", modificationsStrings);
                    }


                    // Start and end indexes become 1-based, so a StartIndex of 0 is shown as 1.
                    row[5] = row[5].GetSafe(0) + 1;
                    row[6] = row[6].GetSafe(0) + 1;

                    rows.Add(row);
                }

                // This runs for every SQL row, including the one that opened the output row, and
                // fills the slot for that row's score type.
                int scoreTypeId = sqlRow[15].GetSafe(0);
                var scoreTypeIndex = MathUtility.FindIndex(distinctScoreTypeIds, x => x == scoreTypeId);
                // For a score type that is maximized the MAX column is used, and for any other
                // direction the MIN column is used.
                row[numOtherFields + scoreTypeIndex] = scoreTypes[scoreTypeIndex].ScoreDirection == ScoreDirection.HigherIsBetter ? sqlRow[17].GetSafe(0.0) : sqlRow[16].GetSafe(0.0);
            }

            return CreateExcelFromData(rows, GetColumns(scoreTypes));
        }

        /// <summary>
        /// Keeps each score type whose visibility flag at the same index is set. The set drops
        /// repeats under IScoreType's equality, and sorting by Id fixes the column order.
        /// </summary>
        private IList<IScoreType> GetScoreTypes(IEnumerable<IResultSetSummary> resultSets)
        {
            HashSet<IScoreType> scoreTypes = new HashSet<IScoreType>();
            foreach (IResultSetSummary resultSet in resultSets)
            {
                for (int i = 0; i < resultSet.ScoreTypes.Count; i++) 
                {
                    if (resultSet.ScoreVisibilityFlags[i])
                    {
                        scoreTypes.Add(resultSet.ScoreTypes[i]);
                    }
                }
            }
            
            return scoreTypes.OrderBy(x => x.Id).ToList();
        }
    }
}
