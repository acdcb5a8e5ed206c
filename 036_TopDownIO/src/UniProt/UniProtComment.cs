namespace TopDown.IO.UniProt
{
    /// <summary>
    /// A comment of an entry: its type (e.g. "function") and text.
    /// </summary>
    public class UniProtComment
    {
        public string Type { get; set; }

        public string Text { get; set; }
    }
}
