namespace TopDown.Partitioners
{
    /// <summary>
    /// Splits an ordered sequence into groups of neighbouring items.
    /// </summary>
    public interface IPartitioner<T>
    {
        IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0);
    }
}
