namespace TopDown
{
    /// <summary>
    /// A candidate proteoform with the decoy made from it, searched side by side.
    /// </summary>
    public interface ICandidateProteoformForwardDecoyPair
    {
        ICandidateProteoform Forward { get; }

        ICandidateProteoform Decoy { get; }
    }
}
