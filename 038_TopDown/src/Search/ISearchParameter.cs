namespace TopDown.Search
{
    /// <summary>
    /// One search setting as a key and its value.
    /// </summary>
    public interface ISearchParameter
    {
        string Key { get; }

        string Value { get; }
    }
}
