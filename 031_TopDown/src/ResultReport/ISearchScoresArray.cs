namespace TopDown.ResultReport
{
    /// <summary>
    /// A result row with one score slot per requested result set or score type (null where there is
    /// no score), so grids can sort by a score column on the numbers rather than the shown text.
    /// </summary>
    public interface ISearchScoresArray
    {
        double?[] SearchScores { get; }
    }
}
