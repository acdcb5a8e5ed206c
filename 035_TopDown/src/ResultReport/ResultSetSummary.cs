/*
 * Holds the summary of one result set: id, name, active flag, score types with their visibility
 * flags, and the default and decoy score indexes. Every property has a public setter, so it is
 * filled either by the full constructor or property by property after the empty one.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public class ResultSetSummary : IResultSetSummary
    {
        public ResultSetSummary()
        {
            
        }
        public ResultSetSummary(
            int id, 
            string name, 
            bool isActive, 
            IList<IScoreType> scoreTypes,
            int defaultScoreIndex,
            int decoyScoreIndex,
            IList<bool> scoreVisibilityFlags)
        {
            Id = id;

            Name = name;

            IsActive = isActive;

            ScoreTypes = scoreTypes;

            // Both indexes are taken as given; nothing here checks them against ScoreTypes or
            // ScoreVisibilityFlags.
            DefaultScoreIndex = defaultScoreIndex;

            DecoyScoreIndex = decoyScoreIndex;

            ScoreVisibilityFlags = scoreVisibilityFlags;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public IList<IScoreType> ScoreTypes { get; set; }

        public int DefaultScoreIndex { get; set; }

        public int DecoyScoreIndex { get; set; }

        public IList<bool> ScoreVisibilityFlags { get; set; }
        
    }
}
