using System.ComponentModel;
using TopDown.ResultReport;

namespace TopDown.Viewer.Shared.Behaviors
{
    /// <summary>
    /// Compares two objects containing search scores using the scores themselves as opposed to the displayed strings.
    /// </summary>
    public class CustomScoreComparer : ICustomSorter
    {
        private int _direction;
        private ListSortDirection _sortDirection;

        /// <summary>
        /// Create a score comparer.
        /// </summary>
        /// <param name="scoreIndex">
        /// Index of the the score to use for sorting.
        /// </param>
        public CustomScoreComparer(int scoreIndex)
        {
            ScoreIndex = scoreIndex;
        }

        /// <summary>
        /// Gets the index of the score to use for sorting.
        /// </summary>
        public int ScoreIndex { get; }

        /// <summary>
        /// Gets or sets unused.
        /// </summary>
        public string SortMemberPath { get; set; }

        /// <summary>
        /// Gets or sets the direction to sort (ascending or decending).
        /// </summary>
        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                _sortDirection = value;
                // Compare multiplies by this value: 1 keeps natural order and -1 reverses it.
                _direction = _sortDirection == ListSortDirection.Ascending ? 1 : -1;
            }
        }

        /// <summary>
        /// Compares two objects that have search scores.
        /// This also handles missing values (nulls).
        /// </summary>
        /// <param name="x">
        /// First object to compare.
        /// </param>
        /// <param name="y">
        /// Second object to compare.
        /// </param>
        /// <returns>
        /// Result of comparison.
        /// </returns>
        public int Compare(object x, object y)
        {
            // Both items must implement ISearchScoresArray, and ScoreIndex must be a valid index
            // into their SearchScores.
            var xScore = ((ISearchScoresArray)x).SearchScores[ScoreIndex];
            var yScore = ((ISearchScoresArray)y).SearchScores[ScoreIndex];
            if (xScore.HasValue && yScore.HasValue)
                return xScore.Value.CompareTo(yScore.Value) * _direction;
            if (!xScore.HasValue && !yScore.HasValue)
                return 0;
            // This result ignores direction, so rows with a missing score always sort after rows
            // with a score, ascending or descending.
            return xScore.HasValue ? -1 : 1;
        }
    }
}
