using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TopDown.ResultReport;
using TopDown.Viewer.Shared.Behaviors;
using Xunit;

namespace TopDown.Viewer.Tests
{
    /// <summary>
    /// The Proteins and Proteoforms grids sort a score column with CustomScoreComparer (set on the column by
    /// DataGridColumnUtility, applied by CustomSortBehaviour): by the numbers, rows without that score last.
    /// </summary>
    public class ScoreSortingTests
    {
        private static List<string> Sort(ListSortDirection direction, params ProteinEntryResultInfo[] rows)
        {
            var comparer = new CustomScoreComparer(1) { SortDirection = direction };
            var list = rows.ToList();
            list.Sort(comparer.Compare);
            return list.Select(x => x.Accession).ToList();
        }

        private static ProteinEntryResultInfo Row(string accession, double? score) =>
            new ProteinEntryResultInfo { Accession = accession, SearchScores = new double?[] { 99, score } };

        [Fact]
        public void ScoresSortByValueAndMissingScoresStayLastInBothDirections()
        {
            var rows = new[] { Row("A", 2.5), Row("B", null), Row("C", 10), Row("D", -1) };

            Assert.Equal(new[] { "D", "A", "C", "B" }, Sort(ListSortDirection.Ascending, rows));
            Assert.Equal(new[] { "C", "A", "D", "B" }, Sort(ListSortDirection.Descending, rows));
        }
    }
}
