namespace TopDown.Results
{
    /// <summary>
    /// What a quantitative hit compares (stored as its number)
    /// </summary>
    public enum QuantHitType
    {
        Mass = 0,
        Proteoform = 1,
        Isoform = 2,
        Entry = 3
    }
}
