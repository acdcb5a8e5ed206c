/*
 * Splits each partition from a base partitioner around its highest-key members. Each round takes
 * the element with the largest key as a tracer, removes it, and pulls out every remaining element
 * the predicate accepts. Rounds repeat until the partition is empty, so each element lands in
 * exactly one sub-list. The base partitioner's lists are emptied along the way.
 */
using System;
using System.Collections.Generic;
using TopDown.Tools;

namespace TopDown.Partitioners
{
    public class TrimmingPartitioner<T> : IPartitioner<T>
    {
        private readonly IPartitioner<T> _basePartitioner;
        private readonly Func<T, double> _keySelector;
        private readonly Func<T, T, bool> _shouldStayInPartition;

        public TrimmingPartitioner(IPartitioner<T> basePartitioner, Func<T, double> keySelector, Func<T, T, bool> shouldStayInPartition)
        {
            _basePartitioner = basePartitioner;
            _keySelector = keySelector;
            _shouldStayInPartition = shouldStayInPartition;
        }
        
        public IList<IList<T>> PartitionOrderedEnumerable(IEnumerable<T> orderedEnumerable, int capacity = 0)
        {
            IList<IList<T>> partitions = _basePartitioner.PartitionOrderedEnumerable(orderedEnumerable);
            IList<IList<T>> result = [];

            foreach (IList<T> partition in partitions)
            {
                while(partition.Count > 0)
                {
                    var specIndex = partition.IndexOfMax(_keySelector);

                    var tracer = partition[specIndex];
                    List<T> partitionRev = [partition[specIndex]];
                    partition.RemoveAt(specIndex);

                    // Elements after the tracer go in as the predicate's second argument and
                    // elements before it as the first, so the predicate always sees the
                    // earlier-positioned element first. Neither scan stops at the first rejection.
                    var i = specIndex;
                    while (i < partition.Count)
                    {
                        if (_shouldStayInPartition(tracer, partition[i]))
                        {
                            // Add it to the sub-list.
                            partitionRev.Add(partition[i]);
                            // The index is not advanced after a removal, because the next element
                            // shifts into slot i.
                            partition.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    i = specIndex - 1;
                    while (i >= 0)
                    {
                        if (_shouldStayInPartition(partition[i], tracer))
                        {
                            // Add it to the sub-list.
                            partitionRev.Add(partition[i]);
                            partition.RemoveAt(i);
                        }
                        i--;
                    }

                    // Each sub-list holds the tracer, then the later matches in order, then the
                    // earlier matches nearest first.
                    result.Add(partitionRev);
                }
            }

            return result;
        }
    }
}
