namespace TopDown.ResultReport
{
    /// <summary>
    /// Generic interface to expose the minimum information required to update isoform information
    /// It is meant to communicate what happen in the accession mapping to get a matching isoform sequence
    /// with a given protein accession
    /// </summary>
    public interface IMinimalIsoformInfo
    {
        /// <summary>
        /// Protein accession
        /// </summary>
        string Accession { get; }
        /// <summary>
        /// Protein UniProt identifier
        /// </summary>
        string UniprotId { get; }
        /// <summary>
        /// Organism taxonomy ID
        /// </summary>
        int TaxonId { get; }
        /// <summary>
        /// Isoform sequence
        /// </summary>
        string IsoformSequence { get; }
        /// <summary>
        /// Relative start on the original sequence
        /// </summary>
        int StartIndex { get; }
        /// <summary>
        /// Relative end on the original sequence
        /// </summary>
        int EndIndex { get; }

    }
}
