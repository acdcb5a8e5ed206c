namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// A cvParam of an mzIdentML element, e.g. accession "UNIMOD:21" named "Phospho".
    /// </summary>
    public class MzIdentMLCvParam
    {
        public string Accession { get; set; }
        public string CvRef { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
