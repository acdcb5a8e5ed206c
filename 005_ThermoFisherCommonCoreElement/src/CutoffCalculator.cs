using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Finds the lowest probability cutoff at which the combinations of an element list number
    /// no more than a given limit, by bisection of the cutoff on a log scale between the start
    /// cutoff and 1. With StrictDynamicRange the cutoff never goes below the dynamic-range floor.
    /// CutoffAggression (0..1) ends the search earlier, at a coarser cutoff.
    /// </summary>
    internal class CutoffCalculator
    {
        private readonly double _startCutoff;

        public CutoffCalculator(double startCutoff)
        {
            _startCutoff = startCutoff;
        }

        public double CutoffAggression { get; set; }

        public bool StrictDynamicRange { get; set; }

        public bool MayUseThreads { get; set; }

        /// <summary>
        /// Returns the number of combinations above the cutoff, and the cutoff. resultsIn is set to
        /// the count and firstResolutionCutoff to the cutoff.
        /// </summary>
        public Tuple<long, double> FindCutoff(ElementList list, double totalPossible, long maxIonCombinations,
            ref double resultsIn, ref double firstResolutionCutoff, double dynamicRangeLimit)
        {
            var counter = new IsotopeCounter(MayUseThreads);
            long ceiling = maxIonCombinations + 1;
            double low = _startCutoff;
            if (StrictDynamicRange && low < dynamicRangeLimit)
            {
                low = dynamicRangeLimit;
            }
            if (low <= 0)
            {
                low = 1e-300;
            }
            long count = counter.GetIsotopeCount(list, low, ceiling);
            if (count <= maxIonCombinations)
            {
                resultsIn = count;
                firstResolutionCutoff = low;
                return Tuple.Create(count, low);
            }

            // low gives too many, high gives few enough.
            double high = 1.0;
            long highCount = counter.GetIsotopeCount(list, high, ceiling);
            double stopRatio = 1.0 + Math.Max(0.001, Math.Min(1.0, CutoffAggression));
            for (int step = 0; step < 200 && high / low > stopRatio; step++)
            {
                double middle = Math.Sqrt(low * high);
                long middleCount = counter.GetIsotopeCount(list, middle, ceiling);
                if (middleCount <= maxIonCombinations)
                {
                    high = middle;
                    highCount = middleCount;
                }
                else
                {
                    low = middle;
                }
            }
            resultsIn = highCount;
            firstResolutionCutoff = high;
            return Tuple.Create(highCount, high);
        }
    }
}
