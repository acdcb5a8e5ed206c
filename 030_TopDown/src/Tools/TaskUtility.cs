using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TopDown.Tools
{
    /// <summary>
    /// Runs a body over every item in parallel, or one item after another on the calling thread
    /// when the options allow a single degree of parallelism (which keeps runs repeatable).
    /// </summary>
    public static class TaskUtility
    {
        private static bool IsSerial(ParallelOptions parallelOptions) => parallelOptions?.MaxDegreeOfParallelism == 1;

        public static void RunParallelOrSerialForEach<T>(this IEnumerable<T> source, ParallelOptions parallelOptions, Action<T> body)
        {
            RunParallelOrSerialForEach(source, parallelOptions, (item, _) => body(item));
        }

        /// <summary>
        /// The loop state lets the body stop or break the loop in both modes.
        /// </summary>
        public static void RunParallelOrSerialForEach<T>(this IEnumerable<T> source, ParallelOptions parallelOptions, Action<T, ParallelLoopState> body, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.CanBeCanceled)
            {
                // A cancelled token stops the loop: items already running finish, no new one starts.
                var inner = body;
                body = (item, state) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        state.Stop();
                        return;
                    }

                    inner(item, state);
                };
            }


            if (!IsSerial(parallelOptions))
            {
                Parallel.ForEach(source, parallelOptions ?? new ParallelOptions(), body);
                return;
            }

            // A one-wide Parallel.ForEach runs the items in order and still gives a loop state.
            Parallel.ForEach(new OrderedSerial<T>(source), parallelOptions, body);
        }

        /// <summary>
        /// Over a partitioner (e.g. a consuming one), serially the items come from one partition.
        /// </summary>
        public static void RunParallelOrSerialForEach<T>(this Partitioner<T> source, ParallelOptions parallelOptions, Action<T> body)
        {
            if (!IsSerial(parallelOptions))
            {
                Parallel.ForEach(source, parallelOptions ?? new ParallelOptions(), body);
                return;
            }

            using var partition = source.GetPartitions(1)[0];
            while (partition.MoveNext())
            {
                body(partition.Current);
            }
        }

        public static async Task RunParallelOrSerialForEachAsync<T>(IEnumerable<T> source, ParallelOptions parallelOptions, Func<T, CancellationToken, ValueTask> body)
        {
            var cancellationToken = parallelOptions?.CancellationToken ?? CancellationToken.None;

            if (!IsSerial(parallelOptions))
            {
                await Parallel.ForEachAsync(source, parallelOptions ?? new ParallelOptions(), body);
                return;
            }

            foreach (var item in source)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await body(item, cancellationToken);
            }
        }

        /// <summary>
        /// As above, reporting the number of items finished after each one, and stopping with the token.
        /// </summary>
        public static async Task RunParallelOrSerialForEachAsync<T>(IEnumerable<T> source, ParallelOptions parallelOptions, Func<T, CancellationToken, ValueTask> body, Action<int> progress, CancellationToken cancellationToken)
        {
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = parallelOptions?.MaxDegreeOfParallelism ?? -1,
                CancellationToken = cancellationToken,
            };

            var finished = 0;
            await RunParallelOrSerialForEachAsync(source, options, async (item, token) =>
            {
                await body(item, token);
                progress?.Invoke(Interlocked.Increment(ref finished));
            });
        }

        /// <summary>
        /// Hands the items out one at a time in their original order.
        /// </summary>
        private class OrderedSerial<T> : System.Collections.Concurrent.OrderablePartitioner<T>
        {
            private readonly IEnumerable<T> _source;

            public OrderedSerial(IEnumerable<T> source) : base(true, true, true)
            {
                _source = source;
            }

            public override IList<IEnumerator<KeyValuePair<long, T>>> GetOrderablePartitions(int partitionCount)
            {
                var partitions = new List<IEnumerator<KeyValuePair<long, T>>> { Enumerate().GetEnumerator() };
                for (int i = 1; i < partitionCount; i++)
                {
                    partitions.Add(((IEnumerable<KeyValuePair<long, T>>)Array.Empty<KeyValuePair<long, T>>()).GetEnumerator());
                }

                return partitions;
            }

            private IEnumerable<KeyValuePair<long, T>> Enumerate()
            {
                long index = 0;
                foreach (var item in _source)
                {
                    yield return new KeyValuePair<long, T>(index++, item);
                }
            }
        }
    }
}
