namespace TopDown.Search
{
    /// <summary>
    /// Which modifications of the PSI-MOD list a search takes: all of them, or the fixed ones only.
    /// </summary>
    public enum ListType
    {
        All,
        FixedOnly,
        None
    }
}
