namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// One PeptideEvidence of an mzIdentML file: where a proteoform lies in a database sequence
    /// (Start and End are 1-based).
    /// </summary>
    public class MzIdentMLProteoformEvidence
    {
        public string Id { get; set; }
        public string DatabaseSequenceId { get; set; }
        public string ProteoformId { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
    }
}
