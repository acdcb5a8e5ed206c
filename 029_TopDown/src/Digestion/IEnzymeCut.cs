namespace TopDown.Digestion
{
    /// <summary>
    /// A sequence the enzyme recognises and the position within it where the cut falls.
    /// </summary>
    public interface IEnzymeCut
    {
        string MatchSequence { get; }

        int Location { get; }
    }
}
