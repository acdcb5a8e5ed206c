namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Summarizes information about an entry in a proteoform database.
    /// </summary>
    public class EntryInfo
    {
        /// <summary>
        /// The id number for the entry.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The accession number of this entry, e.g. P09234.
        /// </summary>
        public string AccessionNumber { get; set; }

        /// <summary>
        /// The gene name of this entry, e.g. MSP1
        /// </summary>
        public string GeneName { get; set; }

        /// <summary>
        /// The description of this entry.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The taxon id of the entry. This is optional.
        /// </summary>
        public int? TaxonId { get; set; }
    }
}
