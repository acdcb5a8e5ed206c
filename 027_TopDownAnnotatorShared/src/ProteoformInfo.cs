namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Represents info about a proteoform in a proteoform database.
    /// </summary>
    public class ProteoformInfo
    {
        /// <summary>
        /// The id of the isoform in the database for which the Proteoform is being described.
        /// </summary>
        public int IsoformId { get; set; }

        /// <summary>
        /// The amino acid sequence of the proteoform. Ideally, it should match the sequence of 
        /// the parent isoform and be the same within this database.
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// The monoisotopic mass of the proteoform in Daltons.
        /// </summary>
        public double MonoisotopicMass { get; set; }

        /// <summary>
        /// The average mass of the proteoform in Daltons.
        /// </summary>
        public double AverageMass { get; set; }
    }
}
