namespace TopDown
{
    /// <summary>
    /// What a search runs against: a taxon, or one entry picked by accession or by a custom key,
    /// from a named database version.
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
