using System.Collections.Generic;

namespace TopDown.ResultReport
{
    /// <summary>
    /// DefaultScoreIndex and DecoyScoreIndex refer to positions in ScoreTypes.
    /// </summary>
    public interface IResultSetSummary
    {
        int Id { get; }

        string Name { get; }

        bool IsActive { get; }

        /// <summary>
        /// Information on scores are embedded in this list, property TopDownHit.Scores
        /// is an array of scores of which this list describes its meaning. The positions
        /// in both the ScoreType list and TopDownHit.Scores array must match.
        /// </summary>
        IList<IScoreType> ScoreTypes { get; }

        int DefaultScoreIndex { get; }

        int DecoyScoreIndex { get; }

        IList<bool> ScoreVisibilityFlags { get; }
    }
}
