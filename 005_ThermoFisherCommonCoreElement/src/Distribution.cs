/*
 * Builds the per-element isotope tables first, using table settings taken from Optimizations. It
 * then combines them into peaks with a CompoundDistribution that uses the dynamic range limit, may
 * use threads and includes the monoisotopic peak. Both ComputeDistribution overloads keep that
 * order: one returns the peaks in a result, the other streams them to a publisher. The element
 * step reports totalPossible and largest, which the combining step takes as inputs.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Makes the isotope distribution of an element list: first each element's table of isotope
    /// combinations (ElementDistribution), then their combination into the peaks of the molecule
    /// (CompoundDistribution), kept within Optimizations.DynamicRangeLimit and at most
    /// MaxIonCombinations peaks.
    /// </summary>
    internal class Distribution
    {
        /// <summary>
        /// Default peak ceiling handed to CombineElements as its maximum.
        /// </summary>
        public const long DefaultMaxIonCombinations = 2000000;

        public DistributionOptimizations Optimizations { get; set; } = new DistributionOptimizations();

        public long MaxIonCombinations { get; set; } = DefaultMaxIonCombinations;

        public DistributionResult ComputeDistribution(ElementList elements, bool descriptionsNeeded)
        {
            var result = new DistributionResult();
            // When the element tables cannot be made, the result keeps a null Scan and a count of
            // 0.
            if (!CreateElementTables(elements, descriptionsNeeded, out double totalPossible, out double largest))
            {
                return result;
            }
            CompoundDistribution compound = CreateCompoundDistribution();
            // ions receives the number of peaks written, which the result reports alongside Scan.
            result.Scan = compound.CombineElements(elements, descriptionsNeeded, totalPossible, largest, MaxIonCombinations, out long ions);
            result.NumberOfIonsCalculated = ions;
            return result;
        }

        /// <summary>
        /// Hands each peak of the distribution to the publisher instead of storing them.
        /// </summary>
        public void ComputeDistribution(ElementList elements, IDistributionPublisher publisher)
        {
            // On failure nothing reaches the publisher, and the caller gets no signal of it.
            if (!CreateElementTables(elements, false, out double totalPossible, out double largest))
            {
                return;
            }
            CreateCompoundDistribution().CombineElements(elements, totalPossible, largest, MaxIonCombinations, publisher);
        }

        private bool CreateElementTables(ElementList elements, bool descriptionsNeeded, out double totalPossible, out double largest)
        {
            totalPossible = 1;
            largest = 1;
            // A null list returns false before any table is built, and totalPossible and largest
            // stay at 1.
            if (elements == null)
            {
                return false;
            }
            // A new ElementDistribution is made per call, so a change to Optimizations takes
            // effect from the next computation.
            var elementDistribution = new ElementDistribution
            {
                PowerSeriesOptimization = Optimizations.ElementIsotopePowerSeriesOptimization,
                KeepAbundancesInCutoff = Optimizations.ElementIsotopeCutoffKeepAbundances,
                UseCutoffTable = Optimizations.ElementIsotopeCutoffTableOptimization
            };
            return elementDistribution.CreateElementDistributions(elements, descriptionsNeeded, ref totalPossible, ref largest);
        }

        private CompoundDistribution CreateCompoundDistribution()
        {
            return new CompoundDistribution
            {
                DynamicRangeLimit = Optimizations.DynamicRangeLimit,
                MayUseThreads = true,
                IncludeMonisotopicPeak = true
            };
        }
    }
}
