using System.Collections.Generic;

namespace TopDown.IO
{
    /// <summary>
    /// What a protein database holds, counted without building its entries.
    /// </summary>
    public interface IProteinDatabaseSummary
    {
        /// <summary>
        /// Number of protein database entries.
        /// </summary>
        int TotalEntries { get; }

        /// <summary>
        /// Modifications present in the protein database.
        /// </summary>
        ICollection<string> Modifications { get; }

        /// <summary>
        /// Number of single nucleotide polymorphisms in protein database.
        /// </summary>
        int SnpCount { get; }

        /// <summary>
        /// Number of disulfide bonds.
        /// </summary>
        int DisulfideBondCount { get; }
    }
}
