namespace TopDown.IO.UniProt
{
    /// <summary>
    /// One sequence feature. Positions are 1-based and inclusive, as UniProt gives them; a
    /// single-position feature has equal start and end. Original and Variation hold the
    /// residues a variant or splice feature replaces and puts in their place (an empty
    /// variation removes them).
    /// </summary>
    public class UniProtFeature
    {
        public UniprotFeatureType Type { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public int StartPosition { get; set; }

        public int EndPosition { get; set; }

        public string Original { get; set; }

        public string Variation { get; set; }
    }
}
