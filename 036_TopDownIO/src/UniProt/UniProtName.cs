namespace TopDown.IO.UniProt
{
    /// <summary>
    /// A protein or gene name: the full name, its short form when given, and the name type
    /// (e.g. "primary" for a gene name).
    /// </summary>
    public class UniProtName
    {
        public string Full { get; set; }

        public string Short { get; set; }

        public string Type { get; set; }
    }
}
