namespace TopDown.Digestion
{
    /// <summary>
    /// A sequence that, found on the given side of a cut site, prevents the cut.
    /// </summary>
    public interface ICleavageInhibitor
    {
        string InhibitingSequence { get; }

        Terminus Terminus { get; }
    }
}
