using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Collects candidate formulas and keeps those closest to the target mass. The internal list
    /// may grow to OverSize times MaxListSize before it is trimmed.
    /// </summary>
    internal class CompositionResults
    {
        /// <summary>
        /// The internal list may hold up to twice the requested size, so trimming runs in batches
        /// instead of on every insert.
        /// </summary>
        private const int OverSize = 2;
        /// <summary>
        /// the ideal target mass of the search
        /// </summary>
        readonly double _targetMass;

        private List<CompositionResult> _results;
        /// <summary>
        /// limit on the number of results.  If one tries to put more results than this into set
        /// then it will be skipped
        /// </summary>
        readonly int _maxListSize;
        readonly int _maxInternalListSize;

        /// <summary>
        /// Largest deviation in mass before huge trimming, used in the cut off calculation
        /// </summary>
        private double _largestDeviation;

        /// <summary>
        /// the total deviation on all passing results used in the cut-off calculation
        /// </summary>
        private double _totalDeviation;

        public double TargetMass
        {
            get
            {
                return _targetMass;
            }
        }
        /// <summary>
        /// Maximum number of results that will be returned
        /// </summary>
        public int MaxListSize
        {
            get
            {
                return _maxListSize;
            }
        }

        private readonly IComparer<CompositionResult> _myCompositionResultComparer = new MyComparerCompositionResult();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="size">the maximum number of results to accumulate</param>
        /// <param name="targetMass">the target mass of the calculation</param>
        public CompositionResults(int size, double targetMass)
        {
            _results = new List<CompositionResult>(size);
            _targetMass = targetMass;
            _maxListSize = size;
            // Example: a size of 100 allows up to 200 items internally between trims.
            _maxInternalListSize = _maxListSize * OverSize;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="size">the maximum number of results to accumulate</param>
        /// <param name="targetMass">the target mass of the calculation</param>
        /// <param name="initialListSize">the size of the internal temporary list.  It might grow as high as twice the size</param>
        public CompositionResults(int size, double targetMass, int initialListSize)
        {
            _results = new List<CompositionResult>(initialListSize);
            _targetMass = targetMass;
            _maxListSize = size;
            _maxInternalListSize = _maxListSize * OverSize;
        }

        /// <summary>
        /// Adds a result for the given mass, unless the list is full and its deviation exceeds the largest one kept.
        /// </summary>
        public void SetNextResult(double mass, double rdb, int[] countOfIsotopes)
        {
            // The count is taken before the add, so the trim check below ignores the item just
            // added.
            int currentCount = _results.Count;
            var diff = _targetMass - mass;
            var absDelMass = diff > 0 ? diff : -diff;
            // Once the list is full, a candidate worse than every kept result is dropped. A better
            // one is always accepted.
            if (absDelMass > _largestDeviation)
            {
                if (currentCount >= _maxListSize)
                {
                    return;
                }
                _largestDeviation = absDelMass;
            }
            _results.Add(new CompositionResult
            {
                IsotopeCounts = (int[])countOfIsotopes.Clone(),
                Mass = mass,
                RDBEquivalents = rdb,
                DeltaMass = diff,
                AbsDeltaMass = absDelMass
            });
            _totalDeviation += absDelMass;
            if (currentCount >= _maxInternalListSize)
            {
                var cutoff = FindCutoff();
                KeepItemsBelowCutoff(cutoff);
            }
        }

        /// <summary>
        /// Rebuilds the list with items strictly below the cutoff, recomputing the largest and
        /// total deviation from the survivors only.
        /// </summary>
        private void KeepItemsBelowCutoff(Tuple<int, double> cutoff)
        {
            _largestDeviation = 0;
            _totalDeviation = 0;
            List<CompositionResult> newGoodList = new List<CompositionResult>(cutoff.Item1);
            var desiredCutOff = cutoff.Item2;
            foreach (var item in _results)
            {
                var absDelMass = item.AbsDeltaMass;
                if (absDelMass < desiredCutOff)
                {
                    newGoodList.Add(item);
                    if (absDelMass > _largestDeviation)
                    {
                        _largestDeviation = absDelMass;
                    }
                    _totalDeviation += absDelMass;
                }
            }
            _results = newGoodList;
        }

        private Tuple<int, double> FindCutoff()
        {
            // Starts halfway between the mean and the largest deviation. Example: a mean of 2 and
            // a largest of 10 give a starting cutoff of 6.
            var cutoff = (_totalDeviation / _results.Count + _largestDeviation) / 2;
            int belowCutOff;
            int count = 0;
            // Moves the cutoff toward the largest deviation until at least _maxListSize items fall
            // below it, with at most about 100 steps. It can still end short, because items equal
            // to the largest never pass the strict test.
            while ((belowCutOff = CountBelowCutoff(cutoff)) < _maxListSize && count++ < 100)
            {
                cutoff = (cutoff + _largestDeviation) / 2;
            }
            return new Tuple<int, double>(belowCutOff, cutoff);
        }

        /// <summary>
        /// Counts items strictly below the cutoff. The loop is unrolled by four, and the tail loop
        /// handles the rest.
        /// </summary>
        int CountBelowCutoff(double cutoff)
        {
            var myList = _results;
            int listCount = myList.Count;
            // Subtracting 4 keeps pos + 3 in range. When the count is an exact multiple of 4, the
            // final block falls to the tail loop.
            var limitCount = listCount - 4;
            int ct = 0;
            int pos = 0;
            for(; pos < limitCount; pos += 4)
            {
                if (myList[pos].AbsDeltaMass < cutoff)
                {
                    ct++;
                }
                if (myList[pos + 1].AbsDeltaMass < cutoff)
                {
                    ct++;
                }
                if (myList[pos + 2].AbsDeltaMass < cutoff)
                {
                    ct++;
                }
                if (myList[pos + 3].AbsDeltaMass < cutoff)
                {
                    ct++;
                }
            }
            for (; pos < listCount; pos ++)
            {
                if (myList[pos].AbsDeltaMass < cutoff)
                {
                    ct++;
                }
            }
            return ct;
        }

        /// <summary>
        /// Sorts lowest to highest (delta mass)
        /// just before producing the results, use the isotope distribution to create the the formula string.
        /// This operation may be performed in parallel since it is very slow and the implementation is
        /// embarrassingly parallel.
        /// </summary>
        internal LinkedList<CompositionResult> GetResults(List<Isotope> isotopes, bool useParallelCode)
        {
            // Sorts by ascending absolute deviation, then truncates to MaxListSize, so only the
            // closest results are formatted.
            _results.Sort(_myCompositionResultComparer);
            if (_results.Count > _maxListSize)
            {
                _results.RemoveRange(_maxListSize, _results.Count - _maxListSize);
            }
            LinkedList<CompositionResult> returns = new LinkedList<CompositionResult>();
            if (useParallelCode)
            {
                foreach (var res in _results)
                {
                    // Every result shares one isotope list for formatting, so no per-result copy
                    // is made.
                    res.IsotopeData = isotopes;
                }
                var parallelTasks = new ParallelSmallTasks() {BatchSize = 50};
                parallelTasks.RunInParallel(_results.ToArray());
                foreach (var result in _results)
                {
                    returns.AddLast(result);
                }
            }
            else
            {
                foreach (var result in _results)
                {
                    result.MakeAsciiFormula(isotopes);
                    returns.AddLast(result);
                }
            }
            return returns;
        }

        /// <summary>
        /// Merges another set through the per-item Add, so the same full-list and trim rules apply.
        /// </summary>
        public void Add(CompositionResults results)
        {
            foreach (var item in results._results)
            {
                Add(item);
            }
        }

        public void Add(CompositionResult item)
        {
            int currentCount = _results.Count;
            // The first item sets the largest deviation directly instead of comparing it with a
            // stale value.
            if(currentCount == 0)
            {
                _largestDeviation = item.AbsDeltaMass;
            }
            else if(item.AbsDeltaMass > _largestDeviation)
            {
                if (_results.Count >= _maxListSize)
                {
                    return;
                }
                _largestDeviation = item.AbsDeltaMass;
            }
            _totalDeviation += item.AbsDeltaMass;
            // Trimming runs before the append, so the new item is always kept, even if it would
            // not pass the cutoff.
            if (currentCount >= _maxInternalListSize)
            {
                var cutoff = FindCutoff();
                KeepItemsBelowCutoff(cutoff);
            }
            _results.Add(item);
        }

    /// <summary>
    /// Orders results by absolute mass deviation, smallest first. Ties compare as equal.
    /// </summary>
    private class MyComparerCompositionResult : IComparer<CompositionResult>
    {
        public int Compare(CompositionResult x, CompositionResult y)
        {
            var xx = x.AbsDeltaMass;
            var yy = y.AbsDeltaMass;
            if (xx > yy)
            {
                return 1;
            }
            if (xx < yy)
            {
                return -1;
            }
            return 0;
        }
    }
    }
}
