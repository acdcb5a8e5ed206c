namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// One DBSequence of an mzIdentML file: the searched protein sequence with its accession and
    /// description.
    /// </summary>
    public class MzIdentMLDatabaseSequence
    {
        public string Id { get; set; }
        public string Accession { get; set; }
        public string ProteinDescription { get; set; }
        public string Sequence { get; set; }
    }
}
