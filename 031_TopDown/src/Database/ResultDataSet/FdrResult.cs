using System.Collections.Generic;
using TopDown.ResultReport;
using TopDown.Reporting;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Data for FDR analysis from setup and files
    /// </summary>
    public class FdrResult
    {
        /// <summary>
        /// Creates a FdrResult using an IResultSet
        /// </summary>
        /// <param name="resultSet"></param>
        public FdrResult(IResultSet resultSet)
        {
            // Both collections start empty, never null, so callers can add target wrappers and
            // decoy scores without checking. DecoyScores can only be replaced from inside this
            // class; Wrappers can be swapped by any caller.
            ResultSet = resultSet;
            Wrappers = new List<IMinimalHitWrapper>();
            DecoyScores = new List<IDecoyScore>();
        }

        /// <summary>
        /// Gets the results from which this FdrResult is created
        /// </summary>
        public IResultSet ResultSet { get; }

        /// <summary>
        /// Gets or sets the target wrappers
        /// </summary>
        public ICollection<IMinimalHitWrapper> Wrappers { get; set; }

        /// <summary>
        /// Gets the decoy scores from the companion decoy search
        /// </summary>
        public ICollection<IDecoyScore> DecoyScores {get;private set;}
    }
}
