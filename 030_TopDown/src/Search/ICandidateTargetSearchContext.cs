namespace TopDown.Search
{
    /// <summary>
    /// One candidate with its decoys and the search context it is matched against.
    /// </summary>
    public interface ICandidateTargetSearchContext
    {
        ICandidateProteoform CandidateProteoform { get; }

        ICandidateProteoform[] DecoyCandidateProteoforms { get; }

        ITargetSearchContextNew TargetSearchContext { get; }
    }
}
