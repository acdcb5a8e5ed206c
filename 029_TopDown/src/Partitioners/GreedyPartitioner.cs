namespace TopDown.Partitioners
{
    /// <summary>
    /// Groups keys in input order and never sorts, so callers must order keys first.
    /// </summary>
    public class GreedyPartitioner<T>:IPartitioner<T>
    {
        private readonly Func<IList<T>, T, bool> _partitionFunc;

        public GreedyPartitioner(Func<IList<T>, T, bool> shouldBeInPartition)
        {
            _partitionFunc = shouldBeInPartition;
        }

        /// <summary>
        /// An enumerable must be odered correctly for this partition formula (or an equivalent) to be applied correctly.
        /// Partitions the enumerable based on a separation token
        /// Greedy partitioning looks at each key and puts it into the partition until the partition is exceeded
        /// Once a key does not belong in the partition, that key starts the next partition
        /// </summary>
        /// <param name="orderedEnumerable">An enumerable that has been ordered according to <see cref="_partitionFunc"/></param>
        /// <param name="capacity">The inital partition capacity</param>
        /// <returns>A collection of collections for each partitition</returns>
        public IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0)
        {
            // the collection of partitions
            IList<IList<T>> partitions = new List<IList<T>>(capacity);
            // the current partition
            IList<T> currentPartition = new List<T>();

            // Checked per call, so a null function fails here, even for empty input.
            if (_partitionFunc == null)
            {
                throw new TopDownException("Partition function must not be null.");
            }

            foreach (var key in orderedEnumerable)
            {
                // A partition's first key enters unchecked; later keys are tested against the
                // whole current partition.
                if (currentPartition.Count > 0 && !_partitionFunc(currentPartition, key))
                {
                    partitions.Add(currentPartition);
                    currentPartition = new List<T>();
                }

                currentPartition.Add(key);
            }

            // Flushes the last partition; empty input yields an empty list.
            if (currentPartition.Count != 0)
            {
                partitions.Add(currentPartition);
            }

            return partitions;
        }

        /// <summary>
        /// PartitionTokenFunc is true when two keys will be in the same partition
        /// </summary>
        /// <param name="partitionFunc">True for when keys are in the same partition. The first key in a partition is checked against that partition to see if if should belong.</param>
        /// <param name="include">A filter</param>
        /// <param name="nums">The keys to be parititoned</param>
        /// <returns>The partitions</returns>
        public T[][] PartitionOrderedArray(Func<T, T, bool> partitionFunc, Func<T,bool> include, T[] nums)
        {
            // Worst case is one bucket per key; trimmed at the end.
            T[][] buckets = new T[nums.Length][];
            T[] currentBucket = new T[nums.Length];
            int currentBucketIndex = 0;
            int currentBucketSize = 0;

            for (int i = 0; i < nums.Length; i++)
            {
                // Excluded keys are skipped outright and never close a bucket.
                if (include(nums[i]))
                {
                    // Keys are compared with the bucket's first key, not the previous one: with
                    // 1,2,3,4 and |a-b| <= 2 the buckets are {1,2,3} and {4}.
                    if (currentBucketSize > 0 && !partitionFunc(currentBucket[0], nums[i]))
                    {
                        buckets[currentBucketIndex] = new T[currentBucketSize];

                        for (int j = 0; j < currentBucketSize; j++)
                        {
                            buckets[currentBucketIndex][j] = currentBucket[j];
                        }

                        currentBucketIndex++;
                        currentBucketSize = 0;
                    }

                    currentBucket[currentBucketSize++] = nums[i];
                }
            }

            if (currentBucketSize > 0)
            {
                buckets[currentBucketIndex] = new T[currentBucketSize];

                for (int j = 0; j < currentBucketSize; j++)
                {
                    buckets[currentBucketIndex][j] = currentBucket[j];
                }

                currentBucketIndex++;
            }

            // Empty or fully excluded input gives an empty array.
            Array.Resize(ref buckets, currentBucketIndex);
            return buckets;
        }

        /// <summary>
        /// PartitionTokenFunc is true when two keys will be in the same partition
        /// </summary>
        /// <param name="partitionFunc">True for when keys are in the same partition. The first key in a partition is checked against that partition to see if if should belong.</param>
        /// <param name="nums">The keys to be parititoned</param>
        /// <param name="size">The number of partitions</param>
        /// <returns>The partitions</returns>
        public (int start, int end)[] PartitionOrderedTuples(Func<T, T, bool> partitionFunc, T[] nums, out int size)
        {
            (int start, int end)[] buckets = new (int start, int end)[nums.Length];
            int currentBucketIndex = 0;
            size = 0;

            if (nums.Length == 0)
            {
                return buckets;
            }

            // At i = 0 nums[0] is compared with itself, so partitionFunc must hold for equal keys.
            for (int i = 0; i < nums.Length; i++)
            {
                if (!partitionFunc(nums[currentBucketIndex], nums[i]))
                {
                    // Ends are inclusive: 1,2,3,4 with |a-b| <= 2 gives (0,2) and (3,3), size 2.
                    buckets[size++] = new(currentBucketIndex, i - 1);
                    currentBucketIndex = i;
                }
            }
            buckets[size++] = new(currentBucketIndex, nums.Length - 1);

            // Array length is nums.Length; only the first size entries are valid.
            return buckets;
        }
    }
}
