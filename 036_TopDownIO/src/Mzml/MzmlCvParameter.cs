namespace TopDown.IO.Mzml
{
    /// <summary>
    /// A cvParam: a term of a controlled vocabulary, e.g. accession "MS:1000544" named
    /// "Conversion to mzML", with an optional value.
    /// </summary>
    public class MzmlCvParameter : MzmlParameter
    {
        public MzmlCvParameter(string accession, string name, string value = null, string cvRef = null)
            : base(name, value)
        {
            Accession = accession;
            CvRef = cvRef;
        }

        public string Accession { get; }

        public string CvRef { get; }

        public override void Write(MzmlWriter writer)
        {
            writer.WriteCvParam(this);
        }
    }
}
