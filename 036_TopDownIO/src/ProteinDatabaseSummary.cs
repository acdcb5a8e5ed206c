using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.IO
{
    /// <summary>
    /// Implementation of protein database summary.
    /// </summary>
    public class ProteinDatabaseSummary : IProteinDatabaseSummary
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProteinDatabaseSummary"/> class
        /// with given parameters.
        /// </summary>
        public ProteinDatabaseSummary(int totalEntries, ICollection<string> modifications, int snpCount, int disulfideBondCount)
        {
            // Values are stored as given, with no range or null checks.
            TotalEntries = totalEntries;
            // The collection is kept by reference, so later changes the caller makes to it show
            // through this property.
            Modifications = modifications;
            // The parsers fill this count from the database's variant records.
            SnpCount = snpCount;
            DisulfideBondCount = disulfideBondCount;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Number of protein database entries.
        /// </summary>
        public int TotalEntries { get; }

        /// <summary>
        /// Modifications present in the protein database.
        /// </summary>
        public ICollection<string> Modifications { get; }

        /// <summary>
        /// Number of single nucleotide polymorphisms in protein database.
        /// </summary>
        public int SnpCount { get; }

        /// <summary>
        /// Number of disulfide bonds.
        /// </summary>
        public int DisulfideBondCount { get; }

        #endregion
    }
}
