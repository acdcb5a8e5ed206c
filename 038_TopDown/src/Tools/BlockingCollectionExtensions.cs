using System.Collections.Concurrent;
using System.Threading;

namespace TopDown.Tools
{
    /// <summary>
    /// Consuming a blocking collection in parallel without the loop buffering items ahead of the
    /// workers.
    /// </summary>
    public static class BlockingCollectionExtensions
    {
        /// <summary>
        /// Takes items out as workers ask for them, one at a time, until the collection is marked
        /// complete and empty or the token is cancelled.
        /// </summary>
        public static Partitioner<T> GetConsumingPartitioner<T>(this BlockingCollection<T> collection, CancellationToken cancellationToken = default)
        {
            return Partitioner.Create(collection.GetConsumingEnumerable(cancellationToken), EnumerablePartitionerOptions.NoBuffering);
        }
    }
}
