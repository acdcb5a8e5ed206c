/*
 * Counts the combinations, one isotope from each element of an ElementList chain, whose abundance
 * product exceeds a lower limit, stopping once a counting limit is reached. Tables are read from
 * their last entry down, and loops stop at the first entry too small to qualify, so each table's
 * abundances are treated as ascending. Counting recurses over the chain, with a separate path when
 * the last table is short. Large chains are split by the first element's isotopes into Worker
 * items, run on three tasks plus the calling thread and added to the shared count with
 * Interlocked.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ThermoFisher.CommonCore.Element
{
    internal class IsotopeCounter
    {
        /// <summary>
        /// When false, GetIsotopeCount always counts on the calling thread.
        /// </summary>
        private readonly bool _mayUseThreads;

        // Lower Bound for an isotope pattern possibility/ION
        private double _lowLimit;

        // Number of possible ions of a compound
        private long _ionsOfCompound;

        // Maximum number of ions to generate
        private long _countingLimit;

        // Counting optimization flag
        private bool _isFinalElementShort;

        public IsotopeCounter()
        {
            _mayUseThreads = true;
        }

        public IsotopeCounter(bool mayUseThreads)
        {
            _mayUseThreads = mayUseThreads;
        }

        /// <summary>
        /// The per-call state is reset here, so one instance serves one count at a time. The result
        /// can pass countingLimit, because the limit is checked only after a whole group of counts
        /// is added.
        /// </summary>
        public long GetIsotopeCount(ElementList list, double lowLimit, long countingLimit)
        {
            _lowLimit = lowLimit;
            _ionsOfCompound = 0;
            _countingLimit = countingLimit;
            _isFinalElementShort = CheckForShortFinal(list);

            if (_mayUseThreads)
            {
                GetIsotopeCount(list);
            }
            else
            {
                PerformSimpleCount(list);
            }

            return _ionsOfCompound;
        }

        /// <summary>
        /// Runs one branch of the count on its own instance, so its totals and limits stay apart
        /// from the parent's fields until ProcessWorkItem adds FinalCount.
        /// </summary>
        private class Worker : IsotopeCounter
        {
            public double Limit { get; set; }
            public long MaxCount { get; set; }
            public bool ShortFinal { get; set; }
            public ElementList InitialList { get; set; }
            public double InitialProbability { get; set; }

            public long FinalCount { get; set; }
            public bool StoppedAtLimit { get; set; }

            internal void DoWork()
            {
                _ionsOfCompound = 0;
                _countingLimit = MaxCount;
                _lowLimit = Limit;
                _isFinalElementShort = ShortFinal;
                if (ShortFinal)
                {
                    CountWithShortFinal(InitialList, InitialProbability);
                }
                else
                {
                    CountWithLongFinal(InitialList, InitialProbability);
                }
                StoppedAtLimit = _ionsOfCompound >= _countingLimit;
                FinalCount = _ionsOfCompound;
            }
        }

        // Binary search for the first index whose value is at least start, in an ascending array.
        internal static int FirstAfter(double[] data, int length, double start)
        {
            // length must be at least one. For data {0.1, 0.2, 0.5, 0.9} and start 0.3 the result
            // is 2; a start above 0.9 returns 4, and one at or below 0.1 returns 0.
            int topIndex = length - 1;
            if (data[topIndex] < start)
                return length;

            if (data[0] >= start)
                return 0;

            int botIndex = 0;
            while (topIndex > botIndex + 1)
            {
                int middle = (botIndex + topIndex) / 2;

                // When the midpoint is still below start, a second probe halfway to the top
                // narrows the range faster; botIndex stays below start and topIndex at or above it
                // throughout.
                if (data[middle] < start)
                {
                    if (topIndex > middle + 1)
                    {
                        middle = (topIndex + middle) / 2;
                        if (data[middle] < start)
                            botIndex = middle; // keeping below invariant
                        else
                            topIndex = middle; // keeping above invariant
                    }
                    else
                        return topIndex;
                }
                else
                    topIndex = middle;
            }
            return topIndex;
        }

        /// <summary>
        /// A last table with fewer than 60 entries selects the short-final counting, which scans
        /// that table directly instead of recursing into it.
        /// </summary>
        private bool CheckForShortFinal(ElementList list)
        {
            // advance to last element
            for (; list.Next != null; list = list.Next)
            { }
            return list._tableElementsAllocated < 60;
        }

        /// <summary>
        /// Recurses down the chain, carrying the product of the chosen abundances; an isotope of
        /// this element continues only if its abundance exceeds lowLimit divided by that product.
        /// </summary>
        private void CountWithLongFinal(ElementList currentElement, double probabilitySpace)
        {
            int index = currentElement._tableElementsAllocated;

            if (currentElement.Next != null)
            {
                // when removing method calls this notation tends to help the compiler
                double[] abundances = currentElement._abundances;
                double limit = _lowLimit / probabilitySpace;
                ElementList next = currentElement.Next;
                long maxCount = _countingLimit;

                // If even the smallest entry exceeds the limit, every isotope continues. Otherwise
                // the descending walk stops at the first entry at or below the limit, which entry
                // 0 guarantees before the index passes zero.
                if (abundances[0] <= limit)
                {
                    // Check each isotope while we are still above the limit, if none are left, bail.
                    double probability;
                    while ((probability = abundances[--index]) > limit)
                    {
                        CountWithLongFinal(next, probabilitySpace * probability);

                        if (_ionsOfCompound >= maxCount)
                            return;
                    }
                }
                else
                {
                    // Loop this element including all the isotopes at least once
                    for (int jndex = index - 1; jndex >= 0; jndex--)
                    {
                        CountWithLongFinal(next, probabilitySpace * abundances[jndex]);

                        if (_ionsOfCompound >= maxCount)
                            return;
                    }
                }
            }
            else
            {
                // Last element: count the isotopes above the desired limit.
                int first = FirstAfter(currentElement._abundances, index, _lowLimit / probabilitySpace);
                // The entries from first upward meet the threshold, so 10 entries with first at 7
                // add 3.
                _ionsOfCompound += index - first;
            }
        }

        // No point to having deep recursion for a short ending
        // Will function with long endings, but you will suffocate in unbounded recursion
        private void CountWithShortFinal(ElementList currentElement, double probabilitySpace)
        {
            // Needs at least two elements because it reads currentElement.Next.Next;
            // PerformSimpleCount handles a single element.
            double[] abundances = currentElement._abundances;
            double limit = _lowLimit / probabilitySpace;
            int count = currentElement._tableElementsAllocated;
            ElementList justParent = currentElement.Next;
            if (justParent.Next == null) // The next element is the last one
            {
                // The last element is short enough to scan several isotopes at once,
                // so it is handled here directly.
                double[] abund = justParent._abundances;
                int endpoint = justParent._tableElementsAllocated - 1;
                double lowOne = abund[0];

                // find first of the previous
                double threshold = limit / abund[endpoint];

                // A current isotope at or below limit divided by the last table's largest entry
                // cannot combine with any of its entries, so the walk stops at the first such
                // isotope.
                for (int index = count - 1; index >= 0; index--)
                {
                    double probability;
                    if ((probability = abundances[index]) > threshold)
                    {
                        double thresh;
                        // If the last table's smallest entry exceeds thresh, all its entries
                        // count; otherwise only its entries above thresh are counted, from the
                        // top.
                        if (lowOne <= (thresh = (limit / probability)))
                        {
                            // subtract to find positions
                            int localEnd = endpoint;
                            // Steps down six entries at a time while the entry five lower still
                            // exceeds thresh, then checks up to five positions one by one,
                            // stopping at index 0 at the latest since abund[0] is at or below
                            // thresh. With 10 entries and abund[4] to abund[9] above thresh,
                            // localEnd goes from 9 to 3, abund[3] fails and 6 is added.
                            while (localEnd > 5)
                            {
                                if (abund[localEnd - 5] > thresh)
                                    localEnd -= 6;
                                else
                                    break;
                            }
                            if (abund[localEnd] <= thresh)
                                _ionsOfCompound += (endpoint - localEnd);
                            else if (abund[localEnd - 1] <= thresh)
                                _ionsOfCompound += (endpoint - localEnd + 1);
                            else if (abund[localEnd - 2] <= thresh)
                                _ionsOfCompound += (endpoint - localEnd + 2);
                            else if (abund[localEnd - 3] <= thresh)
                                _ionsOfCompound += (endpoint - localEnd + 3);
                            else if (abund[localEnd - 4] <= thresh)
                                _ionsOfCompound += (endpoint - localEnd + 4);
                            else
                                _ionsOfCompound += (endpoint - localEnd + 5);
                        }
                        else
                            _ionsOfCompound += justParent._tableElementsAllocated;

                        // The limit is checked after each isotope, so the count can pass it by up
                        // to one table's worth.
                        if (_ionsOfCompound >= _countingLimit)
                            break;
                    }
                    else
                        break;
                }
            }
            else
            {
                // Deeper chains recurse one element at a time until the last two are reached.
                for (int index = count - 1; index >= 0; index--)
                {
                    double probability;
                    if ((probability = abundances[index]) > limit)
                    {
                        CountWithShortFinal(justParent, probabilitySpace * probability);
                        if (_ionsOfCompound >= _countingLimit)
                            break;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses between the simple recursive count and the threaded one from the number of
        /// elements, the total table size and the first table's size.
        /// </summary>
        private void GetIsotopeCount(ElementList list)
        {
            int elements = 0;
            int total = 0;
            int firstLength = 0;

            // note elements, get total isotope transitions, and first sub-pattern length
            for (ElementList current = list; current != null; current = current.Next)
            {
                if (elements == 0)
                {
                    firstLength = current._tableElementsAllocated;
                }

                elements++;
                total += current._tableElementsAllocated;
            }

            // decide on code path
            // Don't recurse for only a few elements
            // Don't execute if total size could execute within and cost more than a few milliseconds
            if (total < 500 || elements < 4 || firstLength < 5)
            {
                // A total under 500, fewer than 4 elements, or a first table under 5 entries
                // selects this single-threaded path.
                PerformSimpleCount(list);
            }
            else
            {
                // The collection is disposed only after Task.WaitAll returns, because the tasks
                // read from it until then.
                using (BlockingCollection<Worker> workers = new BlockingCollection<Worker>())
                {
                    // TX out the workitems
                    Task[] tasks = new Task[3];
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        // The three consumers start before any item is added and block until items
                        // arrive or adding is completed.
                        tasks[i] = Task.Factory.StartNew(() => ProcessWorkItem(workers.GetConsumingEnumerable()));
                    }

                    // One Worker is added per qualifying isotope of the first element.
                    // CompleteAdding must follow, so that every consuming loop, including the one
                    // on this thread, ends once the collection is empty.
                    RecurseUsingThreads(workers, list);

                    // Tell the workers we are almost done
                    workers.CompleteAdding();

                    // Process remaining items on this thread too
                    ProcessWorkItem(workers.GetConsumingEnumerable());
                    Task.WaitAll(tasks);
                }
            }
        }

        // Logic gate for decisions on simple vs tree count
        private void PerformSimpleCount(ElementList list, double probabilitySpace = 1d)
        {
            // A single-element chain with a short table is counted here, because
            // CountWithShortFinal reads two elements ahead; entries {0.1, 0.3, 0.6} with limit 0.2
            // add 2.
            if (_isFinalElementShort)
            {
                if (list.Next == null)
                {
                    int endpoint = list._tableElementsAllocated - 1;
                    double limit = _lowLimit / probabilitySpace;
                    double[] abund = list._abundances;
                    int first = endpoint;
                    for (; first >= 0; first--)
                    {
                        if (abund[first] <= limit)
                            break;
                    }
                    _ionsOfCompound += (endpoint - first);
                    return;
                }
                CountWithShortFinal(list, probabilitySpace);
            }
            else
            {
                CountWithLongFinal(list, probabilitySpace);
            }
        }

        /// <summary>
        /// Items are skipped once the shared count reaches the limit, but a started worker counts
        /// up to its own MaxCount, so the total can exceed the limit.
        /// </summary>
        private void ProcessWorkItem(IEnumerable<Worker> workers)
        {
            foreach (Worker work in workers)
            {
                if (Interlocked.Read(ref _ionsOfCompound) < work.MaxCount)
                {
                    work.DoWork();
                    Interlocked.Add(ref _ionsOfCompound, work.FinalCount);
                }
            }
        }

        // Our "base" element generates a number of workers which can continue isotope
        // count work at "max speed" without checking against the limit
        private void RecurseUsingThreads(BlockingCollection<Worker> workers, ElementList firstElement)
        {
            // Each isotope of the first element above lowLimit becomes one Worker, starting at the
            // second element with that abundance as its product. The walk goes from the largest
            // entry down and stops at the first that fails.
            double[] pft = firstElement._abundances;
            int at = firstElement._tableElementsAllocated;
            ElementList chain = firstElement.Next;
            for (int index = at - 1; index >= 0; index--)
            {
                double probability;
                if ((probability = pft[index]) > _lowLimit)
                {
                    workers.Add(new Worker
                    {
                        InitialList = chain,
                        InitialProbability = probability,
                        MaxCount = _countingLimit,
                        Limit = _lowLimit,
                        ShortFinal = _isFinalElementShort
                    });
                }
                else
                    break;
            }
        }
    }
}
