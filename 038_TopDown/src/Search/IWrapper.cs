namespace TopDown.Search
{
    /// <summary>
    /// An object that wraps another of the same kind and hands it out.
    /// </summary>
    public interface IWrapper<out T>
    {
        T Wrapped { get; }
    }
}
