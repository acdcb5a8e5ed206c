namespace TopDown.ResultReport
{
    /// <summary>
    /// Score types are evaluated in order to help to rank hits.
    /// </summary>
    public enum ScoreDirection
    {
        /// <summary>
        /// Values start at 1, so a default of 0 is not a valid direction.
        /// </summary>
        LowerIsBetter = 1,
        HigherIsBetter = 2,
        LowerIndicatesBestMatch = LowerIsBetter,
        HigherIndicatesBestMatch = HigherIsBetter,
        Ascending = LowerIsBetter,
        Descending = HigherIsBetter,
        MinimizeGoodValues = LowerIsBetter,
        MaximizeGoodValues = HigherIsBetter
    }
}
