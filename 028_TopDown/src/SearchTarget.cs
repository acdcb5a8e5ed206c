namespace TopDown
{
    /// <summary>
    /// A protein database a search may be run against (by taxon or accession, or a custom one),
    /// as the organization repository stores it.
    /// </summary>
    public class SearchTarget
    {
        public virtual int Id { get; set; }

        public virtual int TaxonId { get; set; }

        public virtual string Accession { get; set; }

        public virtual string CustomKey { get; set; }

        public virtual string CustomText { get; set; }

        public virtual string Name { get; set; }

        public virtual string Version { get; set; }

        public virtual bool ReviewedOnly { get; set; }

        public virtual bool Active { get; set; }
    }
}
