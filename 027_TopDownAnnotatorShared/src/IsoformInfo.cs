namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Represents information about a protein isoform captured in a database.
    /// </summary>
    public class IsoformInfo
    {
        /// <summary>
        /// The id in the database of the protein.
        /// </summary>
        public int EntryId { get; set; }

        /// <summary>
        /// The record id of the isoform in this database.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The accession number of the isoform.
        /// </summary>
        public string AccessionNumber { get; set; }

        /// <summary>
        /// The description of the isoform.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// True if the isoform isn't the full length protein, false if it is.
        /// </summary>
        public bool IsSubsequence { get; set; }

        /// <summary>
        /// The prior frequency weight for the isoform.
        /// </summary>
        public double PriorWeight { get; set; }

        /// <summary>
        /// The unmodified amino acid sequence of the isoform.
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// True if the isoform is determined to be the canonical isoform, false if it is not canonical.
        /// </summary>
        public bool IsCanonical { get; set; }

        /// <summary>
        /// True if this is an alternate isoform.
        /// </summary>
        public bool IsAlternateIsoform { get; set; }

        /// <summary>
        /// True if the first protein amino acid is included in this isoform's sequence, otherwise false.
        /// </summary>
        public bool ContainsNTerminus { get; set; }

        /// <summary>
        /// True if the last protein amino acid is included in this isoform's sequence, otherwise false.
        /// </summary>
        public bool ContainsCTerminus { get; set; }

        /// <summary>
        /// True if this isoform has proteoforms that have manually been input into the database as significant proteoforms.
        /// </summary>
        public bool HasCuratedProteoforms { get; set; }
    }
}
