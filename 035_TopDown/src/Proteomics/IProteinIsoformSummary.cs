namespace TopDown.Proteomics
{
    /// <summary>
    /// The accession, description and sequence of an isoform with a summary of its entry.
    /// </summary>
    public interface IProteinIsoformSummary
    {
        string AccessionNumber { get; }

        string Description { get; }

        string Sequence { get; }

        IProteinEntrySummary ProteinEntry { get; }

        /// <summary>
        /// The stored id of the isoform (the gene row id of the proteoform databases); 0 when none
        /// was assigned.
        /// </summary>
        int Id => 0;
    }
}
