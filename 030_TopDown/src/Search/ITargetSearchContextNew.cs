namespace TopDown.Search
{
    /// <summary>
    /// A target together with what a search has found for it.
    /// </summary>
    public interface ITargetSearchContextNew
    {
        ITarget Target { get; }

        ITargetMatchInfo TargetMatchInfo { get; }
    }
}
