using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Expands the elemental list (<see cref="ElementList"/>, simulating the set of product ions obtained if every
    /// individial isotope has been combined into a compound molecule.
    /// Not only is the mass and spectral distribution of the compound returned, but it can
    /// also return a description of the results predicting how molecular species could combine
    /// to produce each fine structure peak of the pattern (<see cref="SimulationResult"/>).
    /// </summary>
    internal class CompoundDistribution
    {
        /// <summary>
        /// Abundance threshold below which combined peaks are pruned during expansion. Pruning
        /// methods reset it.
        /// </summary>
        private double _lowLimit = DefaultPatternLowLimit;
        private double _dynamicRangeLimit = 1e9;
        private long _ionsOfCompound;
        private const double DefaultPatternLowLimit = 1e-4;
        private double _isotopeMergeTolerance = 80;

        public const double DynamicRangeLimitDefault = 1e9;
        /// <summary>
        /// the permitted dynamic range of the distribution
        /// </summary>
        public double DynamicRangeLimit { get { return _dynamicRangeLimit; } set { _dynamicRangeLimit = value; } }

        private SimulationResult[] _simulatedPattern;

        public bool StrictDynamicRange { get; set; }
        /// <summary>
        /// Allows the calculation to divide the tasks using threading to speed it up
        /// </summary>
        public bool MayUseThreads { get; set; }

        /// <summary>
        /// How close to the target combination count will the algorithm work towards.  Higher values
        /// are faster but produce smaller results.  1 is best, capped at 2.
        /// </summary>
        public double CutoffAggression { get; set; }

        /// <summary>
        /// Merge isotopes at similar mass to speed the results (not permitted for simulated spectra)
        /// </summary>
        public bool MergeIsotopesAtSimilarMass { get; set; }

        /// <summary>
        /// This tolerance, defaulting to 80 peaks per Dalton is used only to merge isotopes at similar mass, and only when 
        /// the number of peaks is too large. It produces an approximated spectrum, but may speed the results several fold
        /// with very large polymers or for simulated high energy spectra of precursor ions.
        /// </summary>
        public double IsotopeMergeTolerance { get { return _isotopeMergeTolerance; } set { _isotopeMergeTolerance = value; } }

        /// <summary>
        /// When normal the most abundant isotope is ignored for speed when determining the cutoff.  This parameter implements more accurate, but slower behavior.
        /// </summary>
        public bool IncludeMonisotopicPeak { get; set; }

        /// <summary>
        /// Publishing variant: it prunes without building a result array, then streams isotopes to
        /// the publisher above _lowLimit. Nothing happens when the element list has no table
        /// entries.
        /// </summary>
        public void CombineElements(ElementList list, double totalPossible, double largestCombinedProbability, long maxIonCombinations, IDistributionPublisher publisher)
        {
            _ionsOfCompound = 0;
            if (list._tableElementsAllocated != 0)
            {
                var count = PerformPruning(list, totalPossible, maxIonCombinations, largestCombinedProbability, false, publisher.CountRequired);
                _ionsOfCompound = 0;
                _countingLimit = maxIonCombinations;
                publisher.PublishBegin(list, count);
                var pub = new PublishDistribution(publisher.PublishIsotope, _lowLimit);
                pub.CreateResults(list);
                publisher.PublishEnd();
            }
        }
        
        /// <summary>
        /// Compute the aggregate isotope distribution.
        /// </summary>
        /// <param name="list">the element list to compute</param>
        /// <param name="descriptionsNeeded">indicates if singulations of the distribution are asked for.</param>
        /// <param name="totalPossible">the upper bound of result count.  To compute this inserting <see cref="UniqueCombinations.Factorial"/> into the numerator in place of each zero in <see cref="IElementList.IndividualElementCounts"/> and each one in the denominator and calling this recursively.  Can be computed on a rough basis by ((accuracy*25)^number of elements)*2  (when that is less than MaxIonCombinations.</param>
        /// <param name="largestCombinedProbability">the largest isotope probability possible in this compound</param>
        /// <param name="maxIonCombinations">The maximum result array that can be returned from this call.</param>
        /// <param name="ionsCreated">the number of ions in the distribution created by this call.</param>
        public SimulationResult[] CombineElements(ElementList list, bool descriptionsNeeded, double totalPossible, double largestCombinedProbability, long maxIonCombinations, out long ionsCreated)
        {
            // The saved pattern is capped at LargestSavedPattern entries, which limits the array
            // allocated below.
            if (maxIonCombinations > LargestSavedPattern)
            {
                maxIonCombinations = LargestSavedPattern;
            }
            _ionsOfCompound = 0;
            if (list._tableElementsAllocated != 0)
            {
                var count = PerformPruning(list, totalPossible, maxIonCombinations, largestCombinedProbability, descriptionsNeeded);
                // The array is sized to the pruned count. Recursion stops at this count, so it
                // cannot index past the end.
                _simulatedPattern = new SimulationResult[count];
                CreateDistributionResults(list, descriptionsNeeded, count);
            }
            ionsCreated = _ionsOfCompound;
            return _simulatedPattern;
        }

        /// <summary>
        /// Trims the element isotopes and sets _lowLimit so the expansion stays within
        /// maxIonCombinations. It returns the expected ion count, or -1 when no count can be given
        /// without counting.
        /// </summary>
        private long PerformPruning(ElementList list, double totalPossible, long maxIonCombinations, double largestCombinedProbability, bool descriptionsNeeded, bool countRequired = true)
        {
            // Absolute abundance floor. Example: a largest probability of 0.5 and a range of 1e9
            // give a floor of 5e-10.
            double dynamicRangeLimit = largestCombinedProbability / DynamicRangeLimit;
            long retCount;
            // All combinations fit, so only the dynamic range floor applies and no resolution
            // cutoff is searched for.
            if (totalPossible < maxIonCombinations)
            {
                if (!descriptionsNeeded && MergeIsotopesAtSimilarMass)
                {
                    PatternPoint monoIso = list.MonoisotopicPeak;
                    IsotopeCompactor comp = new IsotopeCompactor(MayUseThreads);
                    // The merge width grows with mass, at 80 per 1e9 of the monoisotopic mass, and
                    // is capped at 0.03. For example, a mass of 1000 gives 8e-5.
                    var useTolerance = Math.Min(monoIso.Mass * (IsotopeMergeTolerance / DynamicRangeLimitDefault), .03);
                    totalPossible = comp.CompactCloseElementMasses(list, maxIonCombinations, useTolerance, monoIso.Mass, 0);
                }
                _lowLimit = dynamicRangeLimit;
                _ionsOfCompound = 0;
                _countingLimit = (int)totalPossible;
                if (countRequired)
                {
                    IsotopeCounter counter = new IsotopeCounter(false);
                    _ionsOfCompound = counter.GetIsotopeCount(list, _lowLimit, _countingLimit);

                    //adjust for just noise
                    if (_ionsOfCompound > _countingLimit)
                    {
                        // The counted ions are clamped to the counting limit, so the result never
                        // exceeds the precomputed upper bound.
                        _ionsOfCompound = _countingLimit;
                    }
                    retCount = _ionsOfCompound;
                }
                else
                {
                    retCount = _countingLimit;
                }
            }
            else
            {
                PatternPoint monoIso = list.MonoisotopicPeak;
                // Initial floor: one part in the allowed combination count.
                _lowLimit = 1d / maxIonCombinations;
                double monoIsoLimit = 0;

                //temporary over count for returns
                if (IncludeMonisotopicPeak)
                {
                    // This can only lower _lowLimit, never below the range floor or under the
                    // monoisotopic abundance, so the monoisotopic peak survives pruning.
                    GetLimitForMonoIsotopic(largestCombinedProbability, monoIso);
                    monoIsoLimit = _lowLimit;
                }

                if (!descriptionsNeeded && MergeIsotopesAtSimilarMass)
                {
                    IsotopeCompactor comp = new IsotopeCompactor(MayUseThreads);
                    var useTolerance = Math.Min(monoIso.Mass * (IsotopeMergeTolerance / DynamicRangeLimitDefault), .03);
                    maxIonCombinations = comp.CompactCloseElementMasses(list, maxIonCombinations, useTolerance, monoIso.Mass, monoIsoLimit);
                }

                if (IncludeMonisotopicPeak)
                {
                    RestrictElementIsotopes(list, monoIsoLimit);

                    // temporarily restrict the number of combinations to improve recursion speed
                    // the algorithm might exceed the maximum criteria
                    if (countRequired)
                    {
                        IsotopeCounter counter = new IsotopeCounter(MayUseThreads);
                        // Counting is allowed 50% headroom above the target, so an overshoot can
                        // be detected without counting everything.
                        long count1Ceil = maxIonCombinations * 3 / 2;
                        _ionsOfCompound = counter.GetIsotopeCount(list, _lowLimit, count1Ceil);

                        //if this results in the maximum resolution observed under all circumstances, stop checking resolution
                        if (_ionsOfCompound <= maxIonCombinations)
                        {
                            return _ionsOfCompound;
                        }
                        //if that isn't true, try again with even smaller numbers
                        if (!MergeIsotopesAtSimilarMass)
                        {
                            var useTolerance = Math.Min(monoIso.Mass * (IsotopeMergeTolerance / DynamicRangeLimitDefault), .03);
                            // Each retry doubles the mass tolerance and halves the merge
                            // tolerance, making up to three attempts before falling back to the
                            // cutoff search.
                            var mergeTolerance = 20.0;
                            IsotopeCompactor comp = new IsotopeCompactor(MayUseThreads);
                            comp.MergeSmallPeaks(list, useTolerance, monoIso.Mass, monoIsoLimit, mergeTolerance);
                            _ionsOfCompound = counter.GetIsotopeCount(list, _lowLimit, count1Ceil);
                            if (_ionsOfCompound <= maxIonCombinations)
                            {
                                return _ionsOfCompound;
                            }
                            for (int i = 0; i < 2; i++)
                            {
                                useTolerance *= 2;
                                mergeTolerance *= 0.5;
                                comp.MergeSmallPeaks(list, useTolerance, monoIso.Mass, monoIsoLimit, mergeTolerance);
                                _ionsOfCompound = counter.GetIsotopeCount(list, _lowLimit, count1Ceil);
                                if (_ionsOfCompound <= maxIonCombinations)
                                {
                                    return _ionsOfCompound;
                                }
                            }
                        }
                    }
                }
                else
                {
                    RestrictElementIsotopes(list, dynamicRangeLimit);
                }

                //otherwise use the long method to set the resolution limit
                CutoffCalculator start = new CutoffCalculator(_lowLimit) { CutoffAggression = CutoffAggression, StrictDynamicRange = StrictDynamicRange, MayUseThreads = MayUseThreads };

                double resultsIn = 0;
                //starting point for the resolution cuttof of the final (for most compounds) result
                double firstResolutionCutoff = 1;

                if (countRequired)
                {
                    var tuple = start.FindCutoff(list, totalPossible, maxIonCombinations, ref  resultsIn, ref firstResolutionCutoff, dynamicRangeLimit);
                    _ionsOfCompound = tuple.Item1;
                    _lowLimit = tuple.Item2;
                    retCount = Math.Min(_ionsOfCompound, maxIonCombinations);
                }
                else
                {
                    if (StrictDynamicRange)
                    {
                        // no results can be computed without counting, which is also computation intensive
                        _lowLimit = dynamicRangeLimit;
                        // _lowLimit is left at the dynamic range floor, and -1 tells the caller
                        // that no count is known.
                        return -1;
                    }
                    if (IncludeMonisotopicPeak)
                    {
                        return -1;
                    }
                    var tuple = start.FindCutoff(list, totalPossible, maxIonCombinations, ref resultsIn, ref firstResolutionCutoff, dynamicRangeLimit);
                    _ionsOfCompound = tuple.Item1;
                    _lowLimit = tuple.Item2;
                    retCount = Math.Min(_ionsOfCompound, maxIonCombinations);
                }

                // Applies the final floor to the element tables, so the expansion skips isotopes
                // that cannot contribute.
                RestrictElementIsotopes(list, _lowLimit);
            }
            return retCount;
        }

        /// <summary>
        /// Lowers _lowLimit to the dynamic range floor and below the monoisotopic abundance. The
        /// 0.999 factor keeps that peak strictly above the limit.
        /// </summary>
        private void GetLimitForMonoIsotopic(double largestCombinedProbability, PatternPoint mono)
        {
            double dynamicRangeLimit = largestCombinedProbability / DynamicRangeLimitDefault;
            if (dynamicRangeLimit < _lowLimit)
            {
                _lowLimit = dynamicRangeLimit;
            }
            if (mono.Abundance < _lowLimit)
            {
                _lowLimit = mono.Abundance * 0.999;
            }
        }

        /// <summary>
        /// Truncates list whenever abundance adjusted by the additional isotopes causes the composition wll fall below
        /// the dynamic range limits
        /// </summary>
        private void RestrictElementIsotopes(ElementList first, double lowLimit)
        {
            // Simulated lists carry per-isotope descriptions indexed in step with the tables, so
            // trimming would break that alignment.
            if (first.Simulated != null)
            {
                return;
            }

            for (ElementList list = first; list != null; list = list.Next)
            {
                var otherLargesttElement = IsotopeCompactor.FindLargestNotIncluding(first, list);
                //The maximum abundance of the list of isotopes, excepting this container of isotopes.
                //any abundance that ends up below this is ignored right away because it could
                //never by itself and contribute to exceed the dynamic range limit
                int position = IsotopeCounter.FirstAfter(list._abundances, list._tableElementsAllocated,
                    lowLimit / otherLargesttElement);

                if (position > 0)
                {
                    //this list of isotopes is below the lower limit, and thus might never contribute
                    TrimIsotopes(list, position);
                }
            }
        }

        /// <summary>
        /// Removes the first index entries from both parallel arrays. The tables appear sorted by
        /// ascending abundance, so the faint ones go. A trim that would leave nothing is skipped,
        /// so a list never becomes empty.
        /// </summary>
        private void TrimIsotopes(ElementList list, int index)
        {

            int newSize = list._tableElementsAllocated - index;
            if (newSize <= 0)
            {
                return;
            }

            double[] newElementAbundances = new double[newSize];
            Array.Copy(list._abundances, index, newElementAbundances, 0, newSize);
            list._abundances = newElementAbundances;

            double[] newElementMasses = new double[newSize];
            Array.Copy(list._masses, index, newElementMasses, 0, newSize);
            list._masses = newElementMasses;

            list._tableElementsAllocated = newSize;
        }

        public const int LargestSavedPattern = 50000000;

        private long _countingLimit;

        private void CreateDistributionResults(ElementList list, bool descriptionsNeeded, long maxIonCombinations)
        {
            _ionsOfCompound = 0;

            if (descriptionsNeeded)
            {
                RecurseAtomDist(list, 1, 0, new List<SimulatedIsotope>(), maxIonCombinations);
            }
            else
            {
                _countingLimit = maxIonCombinations;
                RecurseAtomDistFast(list, 1, 0);
            }
        }

        private void RecurseAtomDist(ElementList current, double probabilitySpace, double massToDate, List<SimulatedIsotope> results, long maxIonCombinations)
        {
            if (_ionsOfCompound < maxIonCombinations)
            {
                double[] abundances = current._abundances;
                double[] masses = current._masses;
                // Dividing the floor by the probability so far means the remaining factor must
                // exceed this value. Scanning from the most abundant downward allows a break at
                // the first miss.
                double limit = _lowLimit / probabilitySpace;

                if (current.Next != null)
                {
                    for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                    {
                        if ((abundances[i]) <= limit)
                        {
                            break;
                        }
                        double newInitialMass = massToDate + masses[i];
                        double newProbability = probabilitySpace * abundances[i];
                        var thisOne = new List<SimulatedIsotope>(current.Simulated[i]);
                        // Each branch gets its own list, with the parent path first, so sibling
                        // branches do not share a mutable list.
                        thisOne.InsertRange(0, results);
                        RecurseAtomDist(current.Next, newProbability, newInitialMass, thisOne, maxIonCombinations);
                    }
                }
                else
                {
                    var simulated = current.Simulated;
                    for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                    {
                        if ((abundances[i]) <= limit)
                        {
                            break;
                        }
                        Debug.Assert(_simulatedPattern != null, "_simulatedPattern != null");
                        _simulatedPattern[_ionsOfCompound].Abundance = probabilitySpace * abundances[i];
                        var internalIsotopes = new List<SimulatedIsotope>(results);
                        internalIsotopes.AddRange(simulated[i]);
                        _simulatedPattern[_ionsOfCompound].InternalIsotopes = internalIsotopes;
                        _simulatedPattern[_ionsOfCompound++].Mass = massToDate + masses[i];
                        // Stops filling at the array capacity. The guard at the top of the method
                        // stops further branches.
                        if (_ionsOfCompound >= maxIonCombinations)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills positions and abundances without descriptions. It returns true once the counting
        /// limit is reached, so every level of the recursion stops at once.
        /// </summary>
        private bool RecurseAtomDistFast(ElementList current, double probabilitySpace, double massToDate)
        {
            double[] abundances = current._abundances;
            double[] masses = current._masses;
            double limit = _lowLimit / probabilitySpace;

            if (current.Next != null)
            {
                for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                {
                    // The short-circuit order matters. A faint isotope breaks without recursing,
                    // and a full array stops the sibling loop.
                    if ((abundances[i]) <= limit || RecurseAtomDistFast(current.Next, probabilitySpace * abundances[i], massToDate + masses[i]))
                    {
                        break;
                    }
                }
            }
            else
            {
                for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
                {
                    var atomAbundance = abundances[i];
                    if ((atomAbundance) <= limit)
                    {
                        break;
                    }
                    _simulatedPattern[_ionsOfCompound].Abundance = probabilitySpace * atomAbundance;
                    _simulatedPattern[_ionsOfCompound++].Mass = massToDate + masses[i];
                    if (_ionsOfCompound >= _countingLimit)
                    {
                        break;
                    }
                }
            }
            return _ionsOfCompound >= _countingLimit;
        }
    }
}
