namespace TopDown.Database
{
    /// <summary>
    /// One protein entry's membership in a protein complex, by the entry's accession number.
    /// </summary>
    public class ProteinComplexMembership
    {
        public virtual int Id { get; set; }

        public virtual ProteinComplex Complex { get; set; }

        public virtual string AccessionNumber { get; set; }
    }
}
