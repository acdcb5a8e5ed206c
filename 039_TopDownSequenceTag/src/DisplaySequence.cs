namespace TopDown.SequenceTag
{
    /// <summary>
    /// A candidate sequence for display: the plain residues and the same residues with each tag
    /// match set in braces.
    /// </summary>
    public class DisplaySequence
    {
        public string Resid { get; set; }

        public string Format { get; set; }
    }
}
