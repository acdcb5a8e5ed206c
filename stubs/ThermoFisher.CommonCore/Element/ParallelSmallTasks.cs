// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ThermoFisher.CommonCore.Data
{
    /// <summary>
    /// Runs many small jobs on a few workers. The jobs are handed out in batches of BatchSize
    /// from a shared cursor; at most MaxWorkers workers run at once (0: one per processor). The
    /// call returns when every job has run; the first exception of a job is thrown again.
    /// </summary>
    public class ParallelSmallTasks
    {
        public ParallelSmallTasks()
        {
            BatchSize = 1;
        }

        public int BatchSize { get; set; }

        public int MaxWorkers { get; set; }

        public void RunInParallel(IExecute[] jobs)
        {
            if (jobs == null || jobs.Length == 0)
            {
                return;
            }

            int batch = Math.Max(1, BatchSize);
            int workers = MaxWorkers > 0 ? MaxWorkers : Environment.ProcessorCount;
            workers = Math.Max(1, Math.Min(workers, (jobs.Length + batch - 1) / batch));
            if (workers == 1)
            {
                foreach (IExecute job in jobs)
                {
                    job.Execute();
                }
                return;
            }

            int cursor = 0;
            var tasks = new Task[workers];
            for (int w = 0; w < workers; w++)
            {
                tasks[w] = Task.Run(() =>
                {
                    while (true)
                    {
                        int start = Interlocked.Add(ref cursor, batch) - batch;
                        if (start >= jobs.Length)
                        {
                            return;
                        }
                        int end = Math.Min(jobs.Length, start + batch);
                        for (int i = start; i < end; i++)
                        {
                            jobs[i].Execute();
                        }
                    }
                });
            }
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex)
            {
                throw ex.Flatten().InnerExceptions[0];
            }
        }
    }
}
