using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Works the items of a source in parallel and hands the items each one gives to the caller as
    /// they come, while later source items are still being worked. An error in the source or the work ends the
    /// results early and is kept in Exception.
    /// </summary>
    public abstract class BlockingParallelProducerBase<TItem, TSource>
    {
        private readonly ParallelOptions _parallelOptions;

        protected BlockingParallelProducerBase(ParallelOptions po)
        {
            _parallelOptions = po ?? new ParallelOptions();
        }

        public Exception Exception { get; private set; }

        protected abstract IEnumerable<TSource> GetSourceEnumerable();

        protected abstract IEnumerable<TItem> DoLoopWork(TSource source);

        /// <summary>
        /// Lazy: the work starts when the results are first enumerated. The order of the results
        /// follows the order the work finishes in.
        /// </summary>
        public IEnumerable<TItem> GetItems(CancellationToken cancellationToken)
        {
            Exception = null;
            using (var results = new BlockingCollection<TItem>())
            {
                var options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = _parallelOptions.MaxDegreeOfParallelism,
                    TaskScheduler = _parallelOptions.TaskScheduler ?? TaskScheduler.Default,
                    CancellationToken = cancellationToken
                };

                var producer = Task.Run(() =>
                {
                    try
                    {
                        Parallel.ForEach(GetSourceEnumerable(), options, source =>
                        {
                            foreach (var result in DoLoopWork(source))
                                results.Add(result);
                        });
                    }
                    catch (AggregateException e) when (e.InnerExceptions.Count == 1)
                    {
                        Exception = e.InnerException;
                    }
                    catch (Exception e)
                    {
                        Exception = e;
                    }
                    finally
                    {
                        results.CompleteAdding();
                    }
                });

                foreach (var result in results.GetConsumingEnumerable())
                    yield return result;

                producer.Wait();
            }
        }
    }
}
