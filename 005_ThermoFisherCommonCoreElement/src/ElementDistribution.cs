/*
 * Expands each node of a linked ElementList into a table of isotope combinations, one probability
 * and one total mass for each way of spreading the node's atoms over its isotopes, and keeps only
 * combinations whose probability exceeds a low limit. CreateElementDistributions walks the list
 * through Next. For each multi-isotope node it sets the low limit from the static cutoff cache or
 * from FindCutoffForElement's search, and takes the array size from a counting pass or from the
 * cache. It then fills the arrays with RecurseIsotopeDistFast or RecurseIsotopeDistWithIsotopes
 * and sorts them. The recursions assign atoms to one isotope per level with binomial steps and
 * hand the last two isotopes to the CalcTwoIsotope methods. They share state through
 * _currentElement, _lowLimit, _largestProbability and the power table, so the count and fill
 * passes must use the same limit and make the same choices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Working state for the node being processed lives in instance fields; only the cutoff cache
    /// is static and shared between instances.
    /// </summary>
    internal class ElementDistribution
    {
        /// <summary>
        /// Starting value of AbsoluteCutoff, which is both the low limit every multi-isotope node
        /// starts from and the floor that FindCutoffForElement's search keeps the limit above.
        /// </summary>
        internal const double DefaultAbsoluteCutoff = 1e-50;
        private const double LimitStepFactor = 5; // Max shift for simulation cutoff is 5 to 1 either side of target element count.

        private const double DefaultPatternLowLimit = 1e-4;
        /// <summary>
        /// Target range for the number of combinations FindCutoffForElement aims for; twice the
        /// upper value is also the count at which every enumeration and count pass stops early.
        /// </summary>
        private const int PeakCountLowerLimit = 6000;
        public const int PeakCountDefaultUpperLimit = 9900;

        /// <summary>
        /// Used only as the initial capacity of CutoffTable; the dictionary grows past it, and
        /// entries are removed only by ClearCutoffCache.
        /// </summary>
        private const int CutoffHistoryLimit = 2000;

        /// <summary>
        /// Keyed by ElementList.Key and shared by all instances, each entry holds the low limit
        /// found for a node and, when the kept table was small enough, its finished sorted arrays.
        /// Every insert uses TryAdd, so the first entry stored for a key stays.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CutoffData> CutoffTable = new ConcurrentDictionary<string, CutoffData>(Environment.ProcessorCount, CutoffHistoryLimit);

        /// <summary>
        /// Largest single combination probability of the current node; reset per node and raised by
        /// every fill method as it stores entries.
        /// </summary>
        private double _largestProbability;
        /// <summary>
        /// Probability a combination must exceed to be kept; set per node from AbsoluteCutoff, the
        /// cache or the search, and read by both the count and the fill passes.
        /// </summary>
        private double _lowLimit;
        /// <summary>
        /// Per-isotope tables with _isotopePowers[offset][k] equal to abundance^k, built only for
        /// nodes with more than two isotopes; entries after the first value under the table limit
        /// stay zero.
        /// </summary>
        private double[][] _isotopePowers;
        private int _powerTableIsotopesLength;
        private readonly int _maxIonsSimulated;
        private readonly int _minIonsSimulated;

        /// <summary>
        /// Node being processed; every private method reads its isotopes and writes its result
        /// arrays and _tableElementsAllocated through this field, so it must point at the right
        /// node before they run.
        /// </summary>
        private ElementList _currentElement;

        /// <summary>
        /// Underflow guard: a starting power under it is split in two before use, and a running
        /// remainder factor under it ends the loop.
        /// </summary>
        private const double VerySmall = 1e-300;

        /// <summary>
        /// Values above 1 select CreateOptimizedPowerTable with a group size of the value capped at
        /// 10; 0 or 1 select CreateSimplePowerTable.
        /// </summary>
        public int PowerSeriesOptimization { get; set; }
        public double AbsoluteCutoff { get; set; }


        /// <summary>
        /// The simulated-count range is fixed here at 6000 to 9900; only AbsoluteCutoff and the
        /// other properties can be changed afterwards.
        /// </summary>
        public ElementDistribution()
        {
            _lowLimit = DefaultPatternLowLimit;
            _minIonsSimulated = PeakCountLowerLimit;
            _maxIonsSimulated = PeakCountDefaultUpperLimit;
            AbsoluteCutoff = DefaultAbsoluteCutoff;
        }

        /// <summary>
        /// Removes every cached limit and array for all instances, so later calls redo the cutoff
        /// search for each key.
        /// </summary>
        public static void ClearCutoffCache()
        {
            CutoffTable.Clear();
        }

        /// <summary>
        /// Fills the result arrays of each node from elementList onward. totalPossible is
        /// multiplied by each node's kept count and largestCombinedProbability by each
        /// multi-isotope node's peak, so both are accumulated into, not assigned. When
        /// descriptionsNeeded is true each combination also gets its isotope make-up in Simulated.
        /// Returns false as soon as a node's proposed count is 0, leaving later nodes untouched;
        /// the power table is still released because break leaves the loop and reaches the delete
        /// after it.
        /// </summary>
        public bool CreateElementDistributions(ElementList elementList, bool descriptionsNeeded, ref double totalPossible, ref double largestCombinedProbability)
        {
            _currentElement = elementList;
            var okToContinue = true;
            do
            {
                // Reset per node so largestCombinedProbability receives this node's own peak and
                // not an earlier node's.
                _largestProbability = 0.0;

                int quantity = _currentElement.Quantity;

                // A single isotope gives exactly one combination and needs neither a limit nor a
                // power table.
                if (_currentElement._numberOfIsotopes == 1)
                {
                    CreateSingleIsotopeResults(quantity, descriptionsNeeded);
                }
                else
                {
                    // Each multi-isotope node starts from AbsoluteCutoff; FindCutoffKeyForElement
                    // may then replace it with a cached limit, so this assignment must come first.
                    _lowLimit = AbsoluteCutoff;

                    // An empty key means caching is off for this node, and nothing is read from or
                    // written to the cache for it.
                    var key = FindCutoffKeyForElement(out var cutoff);
                    var cutoffAlreadyExists = cutoff != null;

                    int proposedElementCount;
                    bool powerTableDone = false;
                    if (cutoffAlreadyExists)
                    {
                        // A cached limit without cached arrays, or a call that needs isotope
                        // lists, which a cache entry never holds, must recount at the cached limit
                        // to size the arrays.
                        if (cutoff.Abundances == null || descriptionsNeeded)
                        {
                            CreatePowerTable(_currentElement, quantity);
                            RecurseIsotopeDistCountOnly(1, 1, 1, quantity, 0);
                            proposedElementCount = _currentElement._tableElementsAllocated;
                        }
                        else
                        {
                            // Cached arrays exist and descriptions are not needed, so their count
                            // is reused; CheckIfAlreadySorted below installs those arrays instead
                            // of recomputing them.
                            proposedElementCount = cutoff.Count;
                        }
                    }
                    else
                    {
                        // No cache entry: the search needs the power table for its repeated count
                        // passes, and the flag stops it being built twice.
                        CreatePowerTable(_currentElement, quantity);
                        powerTableDone = true;
                        cutoff = FindCutoffForElement(quantity);
                        proposedElementCount = cutoff.Count;
                    }
                    // Count passes raise _tableElementsAllocated, while the fill passes use it as
                    // their write index, so it must be back at 0 before filling.
                    _currentElement._tableElementsAllocated = 0;

                    // No combination survives the limit; processing of the list stops and the call
                    // reports failure.
                    if (proposedElementCount == 0)
                    {
                        okToContinue = false;
                        break;
                    }

                    if (descriptionsNeeded)
                    {
                        // Only the limit and count go into the cache on this path, since the
                        // isotope lists built below have no place in a cache entry.
                        if (!cutoffAlreadyExists && !string.IsNullOrEmpty(key))
                        {
                            CutoffTable.TryAdd(key, cutoff);
                        }

                        if (!powerTableDone)
                        {
                            CreatePowerTable(_currentElement, quantity);
                        }

                        // Arrays are sized exactly to the counted total; the fill recursion writes
                        // one slot per counted combination.
                        _currentElement._abundances = new double[proposedElementCount];
                        _currentElement._masses = new double[proposedElementCount];
                        _currentElement.Simulated = new List<SimulatedIsotope>[proposedElementCount];
                        RecurseIsotopeDistWithIsotopes(1, 1, 1, 0, quantity, 0, new List<SimulatedIsotope>());
                        // Sorting also drops entries under the dynamic-range limit and may shrink
                        // _tableElementsAllocated.
                        SortElementAbundances();
                    }
                    else if (!CheckIfAlreadySorted(cutoff))
                    {
                        _currentElement._abundances = new double[proposedElementCount];
                        _currentElement._masses = new double[proposedElementCount];

                        if (!powerTableDone)
                        {
                            CreatePowerTable(_currentElement, quantity);
                        }
                        // Top-level call: probability space 1, remaining abundance 1 and divisor
                        // 1, so the first level's terms are plain binomial probabilities.
                        RecurseIsotopeDistFast(1.0, 1, 1, 0, quantity, 0);
                        SortElementAbundances();

                        // With KeepAbundancesInCutoff at 0 this path caches nothing, not even the
                        // limit.
                        if (UseCutoffTable && (KeepAbundancesInCutoff > 0) && !string.IsNullOrEmpty(key))
                        {
                            AddCutoffData(cutoff, key);
                        }
                    }
                    // Single-isotope nodes leave the product unchanged, since their peak is 1.
                    largestCombinedProbability *= _largestProbability;
                }
                // A single-isotope node contributes a factor of 1, since its count is set to 1.
                totalPossible *= _currentElement._tableElementsAllocated;

                _currentElement = _currentElement.Next;
            } while (_currentElement != null);
            DeletePowerTable();
            return okToContinue;
        }

        /// <summary>
        /// Stores the sorted result under key: clones of the arrays when the kept count is under
        /// KeepAbundancesInCutoff, otherwise only the limit and peak probability. Example: with
        /// KeepAbundancesInCutoff 500, 320 kept combinations store the arrays and 700 store the
        /// limit only. In the limit-only form Count stays 0 and Abundances null, so a later hit
        /// takes the recount branch in CreateElementDistributions instead of reading Count.
        /// </summary>
        private void AddCutoffData(CutoffData cutoff, string key)
        {
            if (_currentElement._tableElementsAllocated < KeepAbundancesInCutoff)
            {
                cutoff = new CutoffData
                {
                    Limit = cutoff.Limit,
                    Largest = _largestProbability,
                    Masses = (double[])_currentElement._masses.Clone(),
                    Abundances = (double[])_currentElement._abundances.Clone(),
                    Count = _currentElement._tableElementsAllocated
                };
            }
            else
            {
                cutoff = new CutoffData
                {
                    Limit = cutoff.Limit,
                    Largest = _largestProbability
                };
            }
            CutoffTable.TryAdd(key, cutoff);
        }

        /// <summary>
        /// One combination with probability 1 and mass equal to quantity times the isotope mass,
        /// e.g. 6 atoms of mass 12 give 72. The arrays are sized to quantity but only slot 0 is
        /// written, and the kept count is set to 1.
        /// </summary>
        private void CreateSingleIsotopeResults(int quantity, bool descriptionsNeeded)
        {
            _currentElement._abundances = new double[quantity];
            _currentElement._masses = new double[quantity];
            _currentElement._abundances[0] = 1.0;
            _currentElement._masses[0] = quantity * _currentElement._isotopeMasses[0];
            if (descriptionsNeeded)
            {
                CreateIsotopeDescriptionRecord(quantity);
            }
            else
            {
                _currentElement.Simulated = null;
            }
            _currentElement._tableElementsAllocated = 1;
        }

        /// <summary>
        /// Installs a cache entry's arrays when it has them: the node then points at the cache's
        /// own arrays rather than copies, SharedData records this, and the count and peak come from
        /// the entry. Returns false when only a limit was cached, so the caller computes the table.
        /// </summary>
        private bool CheckIfAlreadySorted(CutoffData cutoff)
        {
            if (cutoff.Masses != null)
            {
                _largestProbability = cutoff.Largest;
                _currentElement._masses = cutoff.Masses;
                _currentElement._abundances = cutoff.Abundances;
                _currentElement._tableElementsAllocated = cutoff.Count;
                _currentElement.SharedData = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The description for a single-isotope node is one combination made of all quantity atoms
        /// of isotope 0.
        /// </summary>
        private void CreateIsotopeDescriptionRecord(int quantity)
        {
            _currentElement.Simulated = new List<SimulatedIsotope>[1];
            _currentElement.Simulated[0] = new List<SimulatedIsotope>
            {
                new SimulatedIsotope(_currentElement.RealIsotope(0), _currentElement._index, quantity)
            };
        }

        /// <summary>
        /// Kept counts below this value have their sorted arrays cached by AddCutoffData; larger
        /// tables cache only their limit.
        /// </summary>
        public int KeepAbundancesInCutoff { get; set; }

        /// <summary>
        /// Builds the abundance-power tables the recursions read as their all-on-one-isotope
        /// starting probability, indexed by the remaining atom count. Each table stops after the
        /// first power under abundance * a0^quantity / MaxIsotopeDynamicRange / 1.4^quantity, where
        /// a0 is isotope 0's abundance. Example: a0 0.9 and quantity 10 give 0.3487 / 1e10 / 28.93,
        /// about 1.2e-12, times the isotope's own abundance.
        /// </summary>
        private void CreatePowerTable(ElementList element, int quantity)
        {
            // Clears the previous node's table first, so a one- or two-isotope node never reads a
            // stale table.
            DeletePowerTable();
            // Power table is not needed for 1-isotope element (handled separately) or 2-isotope 
            // element (handles own power table locally)
            if (element._numberOfIsotopes > 2)
            {
                _powerTableIsotopesLength = element._numberOfIsotopes;
                _isotopePowers = new double[_powerTableIsotopesLength][];
                var maxIonSizePlus = System.Math.Pow(element._isotopeAbundances[0], quantity) / MaxIsotopeDynamicRange / System.Math.Pow(1.4, quantity);

                var hi = element._isotopeAbundances;
                if (PowerSeriesOptimization > 1)
                {
                    for (var offset = 0; offset < _powerTableIsotopesLength; offset++)
                    {
                        var powers = new double[quantity + 1];
                        _isotopePowers[offset] = powers;
                        double abundance = hi[offset];
                        CreateOptimizedPowerTable(quantity, powers, abundance, maxIonSizePlus * abundance);
                    }
                }
                else
                {
                    for (var offset = 0; offset < _powerTableIsotopesLength; offset++)
                    {
                        var powers = new double[quantity + 1];
                        _isotopePowers[offset] = powers;
                        double abundance = hi[offset];
                        CreateSimplePowerTable(quantity, powers, abundance, maxIonSizePlus * abundance);
                    }
                }
            }
        }

        /// <summary>
        /// Calls Math.Pow for every entry and stops after storing the first value under limit,
        /// leaving later entries zero.
        /// </summary>
        private static void CreateSimplePowerTable(int quantity, double[] powers, double abundance, double limit)
        {
            for (var i = 0; i <= quantity; i++)
            {
                var power = System.Math.Pow(abundance, i);
                powers[i] = power;
                if (power < limit)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the same table, but Math.Pow runs only at the start of each group of groupSize
        /// entries and the rest come from repeated multiplication, which bounds how far rounding
        /// can drift. With PowerSeriesOptimization 4, Pow runs at 0, 4 and 8 and products fill 1 to
        /// 3 and 5 to 7. An inner break ends only its group; for an abundance under 1 the next
        /// group's Pow value is smaller still and ends the outer loop.
        /// </summary>
        private void CreateOptimizedPowerTable(int quantity, double[] powers, double abundance, double limit)
        {
            var groupSize = System.Math.Min(PowerSeriesOptimization, 10);
            var i = 0;
            while (i <= quantity)
            {
                if ((powers[i] = System.Math.Pow(abundance, i)) < limit)
                {
                    break;
                }
                var last = i + groupSize - 1;
                if (last > quantity)
                {
                    last = quantity;
                }
                for (var j = i + 1; j <= last; j++)
                {
                    if ((powers[j] = powers[j - 1] * abundance) < limit)
                    {
                        break;
                    }
                }

                i += groupSize;
            }
        }

        /// <summary>
        /// Caching applies only when UseCutoffTable is on and the node is large: more than 19
        /// atoms, or more than 5 with at least three isotopes. For example, 12 atoms of a
        /// two-isotope element get no key, while 12 atoms of a three-isotope element do. On a hit
        /// the cached limit replaces _lowLimit. An empty return means no caching for this node.
        /// </summary>
        private string FindCutoffKeyForElement(out CutoffData cutoffData)
        {
            if (UseCutoffTable)
            {
                var basiccount = _currentElement.Quantity;
                if (basiccount > 19 || (basiccount > 5 && _currentElement._numberOfIsotopes > 2))
                {
                    var key = _currentElement.Key;
                    if (CutoffTable.TryGetValue(key, out cutoffData))
                    {
                        _lowLimit = cutoffData.Limit;
                    }
                    return key;
                }
            }
            cutoffData = null;
            return string.Empty;
        }

        /// <summary>
        /// Searches for a low limit that leaves between _minIonsSimulated and _maxIonsSimulated
        /// combinations, recounting with RecurseIsotopeDistCountOnly each round, and returns that
        /// limit with its count. _lowLimit is left at the final value for the fill pass, and
        /// _tableElementsAllocated at the last count for the caller to reset. lower and upper
        /// bracket the answer: a limit that gave too many combinations becomes the new lower bound
        /// and one that gave too few the new upper bound.
        /// </summary>
        private CutoffData FindCutoffForElement(int quantity)
        {
            int elementCount = 0;
            var upper = 1.0;
            var lower = AbsoluteCutoff;

            int loops = 0;
            while (elementCount < _minIonsSimulated || elementCount > _maxIonsSimulated)
            {
                _currentElement._tableElementsAllocated = 0;
                // With the default range this is (9900 + 6000) / 2 = 7950, the count each step
                // aims at.
                int midpoint = (_maxIonsSimulated + _minIonsSimulated) / 2;
                // The first round only counts at the starting limit, AbsoluteCutoff.
                if (loops != 0)
                {
                    if (elementCount < _minIonsSimulated)
                    {
                        if (_lowLimit < upper)
                        {
                            upper = _lowLimit;
                        }
                        // Too few: divide the limit by midpoint / count, at most 5-fold; e.g. a
                        // limit of 1e-6 with 3000 combinations gives 2.65 and about 3.8e-7. A
                        // count of 0 gives an infinite ratio, which the cap turns into 5. A step
                        // that would pass lower goes halfway to lower instead.
                        var adjust = midpoint / (double)elementCount;
                        adjust = System.Math.Min(adjust, LimitStepFactor);

                        if (_lowLimit / adjust < lower)
                        {
                            _lowLimit = (_lowLimit + lower) / 2;
                        }
                        else
                        {
                            _lowLimit /= adjust;
                        }
                    }
                    else
                    {
                        if (_lowLimit > lower)
                        {
                            lower = _lowLimit;
                        }
                        // Too many: multiply the limit by count / midpoint, or go halfway to upper
                        // when the product would pass upper or the limit is still at
                        // AbsoluteCutoff. Trace: a first count at 1e-50 that hits the 19800 early
                        // stop leaves the limit equal to AbsoluteCutoff, so it jumps to (1e-50 +
                        // 1) / 2, about 0.5, and later rounds narrow from there.
                        var adjust = elementCount / (double)midpoint;
                        if (_lowLimit > AbsoluteCutoff && _lowLimit * adjust <= upper)
                        {
                            _lowLimit *= adjust;
                        }
                        else
                        {
                            _lowLimit = (_lowLimit + upper) / 2;
                        }
                    }
                }
                ++loops;
                RecurseIsotopeDistCountOnly(1, 1, 1, quantity, 0);
                elementCount = _currentElement._tableElementsAllocated;
                // break out if it was in range but too low from the first go, in case
                if (loops == 1 && elementCount <= _maxIonsSimulated)
                {
                    break;
                }
            }

            return new CutoffData
            {
                Count = elementCount,
                Limit = _lowLimit
            };
        }


        /// <summary>
        /// When false, no key is made, so the cache is neither read nor written for any node.
        /// </summary>
        internal bool UseCutoffTable { get; set; }

        private void DeletePowerTable()
        {
            _isotopePowers = null;
            _powerTableIsotopesLength = 0;
        }

        /// <summary>
        /// Stores every combination of the current node that passes _lowLimit, with its
        /// probability, mass and isotope make-up. Each level assigns a number of atoms to isotope
        /// offset and passes the rest to the later isotopes; the last two go to CalcTwoIsotopeDist.
        /// The caller multiplies probabilitySpace by remainderIncluded, a power of the later
        /// isotopes' summed abundance r, to rank candidates. The first line divides it back out.
        /// </summary>
        private void RecurseIsotopeDistWithIsotopes(double probabilitySpace, double probabilityRemaining, double remainderIncluded, double massToDate, int quantity, int offset, List<SimulatedIsotope> simulatedIsotopes)
        {
            // Example: a parent term C(q,h) a^h r^(q-h) arrives with remainderIncluded r^(q-h),
            // leaving C(q,h) a^h, which this level multiplies by its own split of the q-h atoms so
            // the product is the multinomial probability.
            probabilitySpace /= remainderIncluded;

            var element = _currentElement;

            double abundance = element._isotopeAbundances[offset];
            double isoMass = element._isotopeMasses[offset];

            // Probability remaining of the isotopes EAST of the current one used for all multiplies and divides
            // represents the number of possible outcomes in current position times the outcome of those
            probabilityRemaining -= abundance;
            // 2 isotopes needs recursion but handles own power table
            if (element._numberOfIsotopes - offset > 2)
            {
                // The count pass uses the same trigger, so the early stop leaves the filled
                // entries equal to the counted ones.
                int limitTrigger = 2 * _maxIonsSimulated;

                var lastProbability = -1d;
                // firstMult is rest / current. Above 1 the later isotopes outweigh this one, so
                // the loop starts with no atoms here (r^q) and adds them one at a time; otherwise
                // it starts with every atom here (a^q from the power table) and moves them on.
                // Either way the terms have a single peak.
                double firstMult = probabilityRemaining / abundance;

                if (firstMult > 1)
                {
                    var remainderFactor = System.Math.Pow(probabilityRemaining, quantity);
                    double probability = remainderFactor * probabilitySpace;

                    for (var heavy = 0; heavy <= quantity; heavy++)
                    {
                        double mass = massToDate + heavy * isoMass;
                        var newSimulatedIsotopes = new List<SimulatedIsotope>(simulatedIsotopes);
                        if (heavy != 0)
                        {
                            // By adding and keeping a copy of the Isotope we allow a clean break without need for a backtrack at recursion return.
                            newSimulatedIsotopes.Add(new SimulatedIsotope(element.RealIsotope(offset), element._index, heavy));
                        }
                        // Terms under the limit are skipped while still rising and end the loop
                        // once falling, since every later term is smaller.
                        if (probability > _lowLimit)
                        {
                            // Every remaining atom is on this isotope, so the combination is
                            // finished and stored without another recursion level.
                            if (heavy == quantity)
                            {
                                AddResultWithIsotopes(newSimulatedIsotopes, probability, mass);
                            }
                            else
                            {
                                RecurseIsotopeDistWithIsotopes(probability, probabilityRemaining, remainderFactor, mass, quantity - heavy, offset + 1, newSimulatedIsotopes);
                            }

                            if (element._tableElementsAllocated > limitTrigger)
                            {
                                break;
                            }
                        }
                        else if (probability < lastProbability)
                        {
                            break;
                        }
                        lastProbability = probability;

                        // Binomial step term(h+1) = term(h) * (q-h) / ((h+1) * r/a); e.g. q 3, a
                        // 0.1, r 0.9: 0.729 becomes 0.729 * 3 / 9 = 0.243.
                        probability *= (quantity - heavy) / ((heavy + 1) * firstMult);
                        // Keeps remainderFactor equal to r^(q-h-1), the factor the next child
                        // divides out.
                        remainderFactor /= probabilityRemaining;
                    }
                }
                else
                {
                    double probabilityRemainderFactor = 1;
                    // a^q read from the power table at the remaining atom count.
                    double mostAbundant = _isotopePowers[offset][quantity] * probabilitySpace;

                    for (var heavy = 0; heavy < quantity + 1; heavy++)
                    {
                        if (mostAbundant > _lowLimit)
                        {
                            // quantity - heavy atoms stay on this isotope; heavy atoms go down the
                            // recursion to the later isotopes.
                            double mass = massToDate + (quantity - heavy) * isoMass;
                            var newSimulatedIsotopes = new List<SimulatedIsotope>(simulatedIsotopes);
                            if (quantity != heavy)
                            {
                                // So we avoid tidy up and copy the list to pass on
                                newSimulatedIsotopes.Add(new SimulatedIsotope(element.RealIsotope(offset), element._index, quantity - heavy));
                            }
                            // No atoms left for later isotopes: a finished combination.
                            if (heavy == 0)
                            {
                                AddResultWithIsotopes(newSimulatedIsotopes, mostAbundant, mass);
                            }
                            else
                            {
                                RecurseIsotopeDistWithIsotopes(mostAbundant, probabilityRemaining, probabilityRemainderFactor, mass, heavy, offset + 1, newSimulatedIsotopes);
                            }

                            if (element._tableElementsAllocated > limitTrigger)
                            {
                                break;
                            }
                        }
                        else if (mostAbundant < lastProbability)
                        {
                            break;
                        }
                        lastProbability = mostAbundant;

                        // Binomial step in this direction: term(h+1) = term(h) * (r/a) * (q-h) /
                        // (h+1).
                        mostAbundant *= firstMult * ((quantity - heavy) / (double)(heavy + 1));
                        // probabilityRemainderFactor becomes r^(h+1) for the next child; once
                        // under 1e-300 the loop ends rather than pass a divisor that small.
                        if ((probabilityRemainderFactor *= probabilityRemaining) < VerySmall)
                        {
                            break;
                        }
                    }
                }
            }
            else if (element._numberOfIsotopes - offset == 2)
                CalcTwoIsotopeDist(probabilitySpace, massToDate, quantity, offset, simulatedIsotopes);
        }

        /// <summary>
        /// Writes at index _tableElementsAllocated, so that field must be 0 before the fill and the
        /// arrays as long as the count pass reported. It stores its own copy of the list.
        /// </summary>
        private void AddResultWithIsotopes(List<SimulatedIsotope> simulatedIsotopes, double probability, double mass)
        {
            int index = _currentElement._tableElementsAllocated;
            if (probability > _largestProbability)
            {
                _largestProbability = probability;
            }
            _currentElement._abundances[index] = probability;
            _currentElement._masses[index] = mass;
            _currentElement.Simulated[index] = new List<SimulatedIsotope>(simulatedIsotopes);
            ++_currentElement._tableElementsAllocated;
        }

        /// <summary>
        /// Same traversal, limit tests and early stops as RecurseIsotopeDistWithIsotopes, storing
        /// only probability and mass and writing finished combinations inline instead of through
        /// AddResultWithIsotopes.
        /// </summary>
        private void RecurseIsotopeDistFast(double probabilitySpace, double probabilityRemaining, double remainderIncluded, double massToDate, int quantity, int offset)
        {
            probabilitySpace /= remainderIncluded;

            var element = _currentElement;

            double abundance = element._isotopeAbundances[offset];
            double isotopeMass = element._isotopeMasses[offset];
            probabilityRemaining -= abundance;
            if (element._numberOfIsotopes - offset > 2)
            {
                int limitTrigger = 2 * _maxIonsSimulated;

                var lastProbability = -1.0;
                double firstMult = probabilityRemaining / abundance;
                double theLowLimit = _lowLimit;

                if (firstMult > 1)
                {
                    var remainderFactor = System.Math.Pow(probabilityRemaining, quantity);
                    var probability = remainderFactor * probabilitySpace;
                    for (var heavy = 0; heavy <= quantity; heavy++)
                    {
                        if (probability > theLowLimit)
                        {
                            double mass = massToDate + heavy * isotopeMass;

                            if (heavy == quantity)
                            {
                                // last iteration, save recursion layer
                                int index = element._tableElementsAllocated;
                                if (probability > _largestProbability)
                                {
                                    _largestProbability = probability;
                                }
                                element._abundances[index] = probability;
                                element._masses[index] = mass;
                                ++element._tableElementsAllocated;
                            }
                            else
                            {
                                // Passing remainderFactor lets the child divide r^(q-h) back out
                                // of probability.
                                RecurseIsotopeDistFast(probability, probabilityRemaining, remainderFactor, mass, quantity - heavy, offset + 1);
                            }

                            if (element._tableElementsAllocated > limitTrigger)
                            {
                                break;
                            }
                        }
                        else if (probability < lastProbability)
                        {
                            break;
                        }
                        lastProbability = probability;

                        probability *= (quantity - heavy) / ((heavy + 1) * firstMult);
                        remainderFactor /= probabilityRemaining;
                    }
                }
                else
                {
                    double probabilityRemainderFactor = 1;
                    double mostAbundant = _isotopePowers[offset][quantity] * probabilitySpace;

                    for (var heavy = 0; heavy <= quantity; heavy++)
                    {
                        if (mostAbundant > theLowLimit)
                        {
                            double mass = massToDate + (quantity - heavy) * isotopeMass;
                            if (heavy == 0)
                            {
                                int index = element._tableElementsAllocated;
                                if (mostAbundant > _largestProbability)
                                {
                                    _largestProbability = mostAbundant;
                                }
                                element._abundances[index] = mostAbundant;
                                element._masses[index] = mass;
                                ++element._tableElementsAllocated;
                            }
                            else
                            {
                                RecurseIsotopeDistFast(mostAbundant, probabilityRemaining, probabilityRemainderFactor, mass, heavy, offset + 1);
                            }

                            if (element._tableElementsAllocated > limitTrigger)
                            {
                                break;
                            }
                        }
                        else if (mostAbundant < lastProbability)
                        {
                            break;
                        }
                        lastProbability = mostAbundant;

                        mostAbundant *= firstMult * ((quantity - heavy) / (double)(heavy + 1));
                        if ((probabilityRemainderFactor *= probabilityRemaining) < VerySmall)
                        {
                            break;
                        }
                    }
                }
            }
            else if (element._numberOfIsotopes - offset == 2)
            {
                // The last two isotopes are finished by the binomial pass, without another
                // recursion level.
                CalcTwoIsotopeDistFast(probabilitySpace, massToDate, quantity, offset);
            }
        }

        /// <summary>
        /// Drops combinations under highest / MaxIsotopeDynamicRange and orders the rest; with the
        /// default 1e10 and a top probability of 0.3, anything under 3e-11 is dropped. Tables under
        /// 50 entries, or under 200 when NumberOfIsotopes is at most 3, use the linked-list
        /// insertion sort, and larger ones use the array sort.
        /// </summary>
        private void SortElementAbundances()
        {
            var sort = _currentElement._tableElementsAllocated;
            if (sort != 0)
            {
                double highestValue = 0;
                // Find the highest probability
                {
                    // The peak is searched over the whole array, which is sized to the counted
                    // total.
                    var ablist = _currentElement._abundances;
                    var iter = ablist.Length;
                    for (var i = 0; i < iter; i++)
                    {
                        if (ablist[i] > highestValue)
                        {
                            highestValue = ablist[i];
                        }
                    }
                }
                var lowLimitOfAbundance = highestValue / MaxIsotopeDynamicRange;

                if (sort < 50 || (sort < 200 && _currentElement.NumberOfIsotopes <= 3))
                {
                    SortSmallGroup(sort, lowLimitOfAbundance);
                }
                else
                {
                    SortLargeGroup(sort, lowLimitOfAbundance);
                }
            }
        }

        /// <summary>
        /// Insertion sort into a linked list kept in falling abundance order. lastSeen marks the
        /// last insertion point, and each new item is placed by searching from there: forward if it
        /// is not larger, backward if it is. Example: 0.2, 0.5, 0.1 give the list 0.5, 0.2, 0.1.
        /// The list is written back from the last slot down, giving arrays 0.1, 0.2, 0.5 with the
        /// largest at index count - 1.
        /// </summary>
        private void SortSmallGroup(int sort, double lowLimitOfAbundance)
        {
            var sorted = new LinkedList<SortPair>();
            LinkedListNode<SortPair> lastSeen = null;

            var ablist = _currentElement._abundances;
            var masslist = _currentElement._masses;

            bool showSimulated = _currentElement.Simulated != null;
            for (var i = 0; i < sort; i++)
            {
                var abundance = ablist[i];
                if (abundance < lowLimitOfAbundance)
                    continue;

                var sortPair = new SortPair
                {
                    Abundance = abundance,
                    Mass = masslist[i],
                };
                if (showSimulated)
                {
                    sortPair.InternalIsotopes = _currentElement.Simulated[i];
                }

                if (sorted.Count == 0)
                {
                    sorted.AddFirst(sortPair);
                    lastSeen = sorted.First;
                    continue;
                }

                if (sortPair.Abundance <= lastSeen.Value.Abundance)
                {
                    if (lastSeen.Next == null)
                    {
                        sorted.AddLast(sortPair);
                        lastSeen = sorted.Last;
                        continue;
                    }

                    // Walk forward past entries larger than the new one and insert after the last
                    // of them.
                    var swapPos = lastSeen;
                    for (var scan = swapPos.Next; scan != null; scan = scan.Next)
                    {
                        if (scan.Value.Abundance <= sortPair.Abundance)
                        {
                            break;
                        }
                        swapPos = scan;
                    }
                    sorted.AddAfter(swapPos, sortPair);
                    lastSeen = swapPos.Next;
                }
                else
                {
                    if (lastSeen.Previous == null)
                    {
                        sorted.AddFirst(sortPair);
                        lastSeen = sorted.First;
                        continue;
                    }

                    // Walk backward past entries not larger than the new one; running off the
                    // front means the new item is the largest so far.
                    var swapPos = lastSeen.Previous;
                    var placementNode = swapPos;
                    while (swapPos != null && swapPos.Value.Abundance <= sortPair.Abundance)
                    {
                        swapPos = swapPos.Previous;
                        placementNode = swapPos;
                    }
                    if (placementNode == null)
                    {
                        sorted.AddFirst(sortPair);
                        lastSeen = sorted.First;
                    }
                    else
                    {
                        sorted.AddAfter(placementNode, sortPair);
                        lastSeen = placementNode.Next;
                    }
                }
            }

            // Slots from the kept count onward keep old values but fall outside the table once
            // _tableElementsAllocated is reduced.
            var newCount = sorted.Count;
            var count = newCount - 1;
            for (var current = sorted.First; current != null; current = current.Next)
            {
                var item = current.Value;

                _currentElement._abundances[count] = item.Abundance;
                _currentElement._masses[count] = item.Mass;
                if (_currentElement.Simulated != null)
                {
                    _currentElement.Simulated[count] = item.InternalIsotopes;
                }
                --count;
            }
            _currentElement._tableElementsAllocated = newCount;
        }

        /// <summary>
        /// Copies entries not under the drop limit into sortArray and notes whether they arrived in
        /// non-increasing order. If they did, a reversed copy stores them in rising order, matching
        /// SortSmallGroup. Otherwise SimulationResult.SortInAbundanceOrder sorts the kept range and
        /// the result is copied back in that order.
        /// </summary>
        private void SortLargeGroup(int sort, double lowLimitOfAbundance)
        {
            var sortArray = new SimulationResult[sort];

            var cursor = 0;
            var previousAb = 0d;
            // Stays true only while each kept abundance is no larger than the one before; zero or
            // one kept entries count as reversed.
            var reversed = true;

            var ablist = _currentElement._abundances;
            var masslist = _currentElement._masses;

            for (var i = 0; i < sort; i++)
            {
                var abundance = ablist[i];
                if (abundance < lowLimitOfAbundance)
                {
                    continue;
                }

                if (cursor == 0)
                {
                    previousAb = abundance;
                }
                else
                {
                    if (reversed && abundance > previousAb)
                    {
                        reversed = false;
                    }
                    previousAb = abundance;
                }
                sortArray[cursor] = new SimulationResult
                {
                    Abundance = abundance,
                    Mass = masslist[i],
                };
                if (_currentElement.Simulated != null)
                {
                    sortArray[cursor].InternalIsotopes = _currentElement.Simulated[i];
                }
                ++cursor;
            }

            // When nothing was dropped, cursor equals sort and the count is already right.
            if (cursor < sort)
            {
                _currentElement._tableElementsAllocated = cursor;
            }

            if (reversed)
            {
                var from = 0;
                var to = cursor - 1;
                while (from < cursor)
                {
                    ablist[to] = sortArray[from].Abundance;
                    masslist[to] = sortArray[from].Mass;
                    if (_currentElement.Simulated != null)
                    {
                        _currentElement.Simulated[to] = sortArray[from].InternalIsotopes;
                    }
                    ++from;
                    --to;
                }
            }
            else
            {
                SimulationResult.SortInAbundanceOrder(sortArray, 0, cursor);
                bool showSimulated = _currentElement.Simulated != null;
                for (var i = 0; i < cursor; i++)
                {
                    ablist[i] = sortArray[i].Abundance;
                    masslist[i] = sortArray[i].Mass;
                    if (showSimulated)
                    {
                        _currentElement.Simulated[i] = sortArray[i].InternalIsotopes;
                    }
                }
            }
        }

        /// <summary>
        /// Ratio allowed between the largest kept probability and the smallest:
        /// SortElementAbundances drops entries under largest / this value, and CreatePowerTable
        /// divides its table limit by it.
        /// </summary>
        public double MaxIsotopeDynamicRange { get; set; } = 1e10;

        /// <summary>
        /// Counts in _tableElementsAllocated the combinations the fill methods would store at the
        /// current _lowLimit, storing nothing. It must make the same keep, skip and stop choices as
        /// RecurseIsotopeDistFast and RecurseIsotopeDistWithIsotopes, because its count sizes their
        /// arrays and they write at a running index; any difference would make a fill run past the
        /// end or leave unused slots.
        /// </summary>
        private void RecurseIsotopeDistCountOnly(double probabilitySpace, double probabilityRemaining, double remainderIncluded, int quantity, int offset)
        {
            probabilitySpace /= remainderIncluded;

            int limitTrigger = 2 * _maxIonsSimulated;

            double lowLimit = _lowLimit;
            double abundance = _currentElement._isotopeAbundances[offset];

            probabilityRemaining -= abundance;
            if (_currentElement._numberOfIsotopes - offset > 2)
            {
                // Same rest / current ratio as firstMult in the fill methods; it picks which end
                // the loop starts from.
                double probabilityRatio = probabilityRemaining / abundance;
                var lastProbability = -1.0;
                // If the next possible outcome is not higher than this
                // outcome it can never be higher so we can stop
                if (probabilityRatio > 1)
                {
                    double remainderFactor = System.Math.Pow(probabilityRemaining, quantity);
                    var probability = remainderFactor * probabilitySpace;

                    for (var noOfIsotopes = 0; noOfIsotopes <= quantity; noOfIsotopes++)
                    {
                        if (probability > lowLimit)
                        {
                            if (noOfIsotopes == quantity)
                            {
                                ++_currentElement._tableElementsAllocated;
                            }
                            else
                            {
                                RecurseIsotopeDistCountOnly(probability, probabilityRemaining, remainderFactor, quantity - noOfIsotopes, offset + 1);
                            }

                            if (_currentElement._tableElementsAllocated > limitTrigger)
                            {
                                break; // Over limit
                            }
                        }
                        else if (probability < lastProbability) break;

                        lastProbability = probability;
                        probability *= (quantity - noOfIsotopes) / ((noOfIsotopes + 1) * probabilityRatio);

                        remainderFactor /= probabilityRemaining;
                    }
                }
                else
                {
                    double remainderWays = 1;

                    // a^q from the power table; with probabilitySpace this is the
                    // all-on-this-isotope term.
                    double mostAbundant = _isotopePowers[offset][quantity] * probabilitySpace;

                    for (var heavyIsotopes = 0; heavyIsotopes < quantity + 1; heavyIsotopes++)
                    {
                        if (mostAbundant > lowLimit)
                        {
                            if (heavyIsotopes == 0)
                            {
                                if (mostAbundant > _lowLimit)
                                {
                                    ++_currentElement._tableElementsAllocated;
                                }
                            }
                            else
                            {
                                RecurseIsotopeDistCountOnly(mostAbundant, probabilityRemaining, remainderWays, heavyIsotopes, offset + 1);
                            }

                            if (_currentElement._tableElementsAllocated > limitTrigger)
                            {
                                break; // Over limit
                            }
                        }
                        else if (mostAbundant < lastProbability) break;
                        lastProbability = mostAbundant;

                        mostAbundant *= probabilityRatio * ((quantity - heavyIsotopes) / (double)(heavyIsotopes + 1));
                        // Stops at the same point the fill methods do, keeping the count equal to
                        // their output.
                        if ((remainderWays *= probabilityRemaining) < VerySmall)
                        {
                            break; // Too small to matter
                        }
                    }
                }
            }
            else if (_currentElement._numberOfIsotopes - offset == 2)
            {
                CalcTwoIsotopeDistCountOnly(probabilitySpace, quantity, offset);
            }
        }

        /// <summary>
        /// Finishes the recursion for the last two isotopes with a binomial over numberOfAtoms: h
        /// atoms on isotope offset+1 and the rest on isotope offset, term(h) = C(n,h) a^(n-h) b^h *
        /// probabilitySpace. Example with n 2, a 0.99, b 0.01: 0.9801, 0.0198, 0.0001. Kept terms
        /// are written from the current _tableElementsAllocated with masses and isotope lists. For
        /// a two-isotope node this is the whole enumeration.
        /// </summary>
        private void CalcTwoIsotopeDist(double probabilitySpace, double massToDate, int numberOfAtoms, int offset, List<SimulatedIsotope> si)
        {
            // This is the last isotope of the element dealt with in recursion
            var element = _currentElement;
            var isotopeAbundances = element._isotopeAbundances;
            var isotopeMasses = element._isotopeMasses;

            var elementAbundances = element._abundances;
            var elementMasses = element._masses;

            double a = isotopeAbundances[offset];
            double b = isotopeAbundances[offset + 1];

            double solidMass = isotopeMasses[offset];
            double lighterMass = isotopeMasses[offset + 1];
            int highCount = element._tableElementsAllocated;
            var cursor = highCount;

            var lowerProbability = -1.0;
            double limit = _lowLimit;

            double topProbFirstIso = System.Math.Pow(a, numberOfAtoms);

            double shiftProb = b / a;
            // For large n a^n can underflow, and a running product started there loses precision,
            // so the power is split: the running term starts at a^(n/2) and each term is
            // multiplied by the other half. For n 7, halfWay is 3, topProb a^4 and the start a^3,
            // giving a^7.
            if (topProbFirstIso < VerySmall)
            {
                // Need a starting point to avoid iterative loss of precision
                var halfWay = numberOfAtoms / 2;
                var topProbHalf = System.Math.Pow(a, halfWay);
                var topProb = (halfWay + halfWay == numberOfAtoms) ? topProbHalf : topProbHalf * a;
                var remainderProb = probabilitySpace * topProbHalf;

                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {

                    var probability = remainderProb * topProb;
                    if (probability > limit)
                    {
                        if (probability > _largestProbability)
                        {
                            _largestProbability = probability;
                        }
                        elementAbundances[cursor] = probability;
                        elementMasses[cursor] = massToDate + solidMass * (numberOfAtoms - heavyIsotopes) + lighterMass * heavyIsotopes;

                        var localSi = new List<SimulatedIsotope>(si);
                        if (numberOfAtoms - heavyIsotopes != 0)
                            localSi.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset), _currentElement._index, numberOfAtoms - heavyIsotopes));
                        if (heavyIsotopes != 0)
                            localSi.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset + 1), _currentElement._index, heavyIsotopes));
                        _currentElement.Simulated[cursor++] = localSi;
                    }
                    else if (probability < lowerProbability)
                    {
                        break;
                    }
                    lowerProbability = probability;

                    // term(h+1) = term(h) * (b/a) * (n-h) / (h+1).
                    remainderProb *= (shiftProb * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }
            else
            {
                double remainderProb = probabilitySpace * topProbFirstIso;
                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {
                    if (remainderProb > limit)
                    {
                        if (remainderProb > _largestProbability)
                        {
                            _largestProbability = remainderProb;
                        }
                        elementAbundances[cursor] = remainderProb;
                        elementMasses[cursor] = massToDate + solidMass * (numberOfAtoms - heavyIsotopes) + lighterMass * heavyIsotopes;

                        var localSi = new List<SimulatedIsotope>(si);
                        if (numberOfAtoms - heavyIsotopes != 0)
                            localSi.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset), _currentElement._index, numberOfAtoms - heavyIsotopes));
                        if (heavyIsotopes != 0)
                            localSi.Add(new SimulatedIsotope(_currentElement.RealIsotope(offset + 1), _currentElement._index, heavyIsotopes));

                        _currentElement.Simulated[cursor++] = localSi;
                    }
                    else if (remainderProb < lowerProbability)
                    {
                        break;
                    }
                    lowerProbability = remainderProb;

                    remainderProb *= (shiftProb * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }
            // cursor - highCount is the number written here, added to the entries earlier levels
            // already stored.
            _currentElement._tableElementsAllocated += (cursor - highCount);
        }

        /// <summary>
        /// Same binomial pass and underflow split as CalcTwoIsotopeDist, storing only probability
        /// and mass.
        /// </summary>
        private void CalcTwoIsotopeDistFast(double probabilitySpace, double massToDate, int numberOfAtoms, int offset)
        {
            // This is the last isotope of the element dealt with in recursion
            var element = _currentElement;
            var isotopeAbundances = element._isotopeAbundances;
            var isotopeMasses = element._isotopeMasses;

            double a = isotopeAbundances[offset];
            double b = isotopeAbundances[offset + 1];

            double solidMass = isotopeMasses[offset];
            double lighterMass = isotopeMasses[offset + 1];

            int highCount = element._tableElementsAllocated;
            double shiftProb = b / a;

            var elementAbundances = element._abundances;
            var elementMasses = element._masses;

            var cursor = highCount;
            var lowerProbability = -1.0;

            double topProbFirstIso = System.Math.Pow(a, numberOfAtoms);

            if (topProbFirstIso < VerySmall)
            {
                // Need a starting point to avoid iterative loss of precision
                var halfWay = numberOfAtoms / 2;
                var topProbHalf = System.Math.Pow(a, halfWay);
                var topProb = (halfWay + halfWay == numberOfAtoms) ? topProbHalf : topProbHalf * a;
                var remainderProb = probabilitySpace * topProbHalf;

                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {
                    var probability = remainderProb * topProb;
                    if (probability > _lowLimit)
                    {
                        if (probability > _largestProbability)
                        {
                            _largestProbability = probability;
                        }
                        elementAbundances[cursor] = probability;
                        elementMasses[cursor++] = massToDate + solidMass * (numberOfAtoms - heavyIsotopes) + lighterMass * heavyIsotopes;
                    }
                    else if (probability < lowerProbability)
                        break;
                    lowerProbability = probability;
                    remainderProb *= (shiftProb * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }
            else
            {
                var remainderProb = probabilitySpace * topProbFirstIso;
                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {
                    if (remainderProb > _lowLimit)
                    {
                        if (remainderProb > _largestProbability)
                        {
                            _largestProbability = remainderProb;
                        }
                        elementAbundances[cursor] = remainderProb;
                        elementMasses[cursor++] = massToDate + solidMass * (numberOfAtoms - heavyIsotopes) + lighterMass * heavyIsotopes;
                    }
                    else if (remainderProb < lowerProbability)
                    {
                        break;
                    }
                    lowerProbability = remainderProb;

                    remainderProb *= (shiftProb * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }
            _currentElement._tableElementsAllocated += (cursor - highCount);
        }

        /// <summary>
        /// Counts the terms CalcTwoIsotopeDistFast would keep, with the same split start for
        /// underflowing powers; b here is already the ratio of the second abundance to the first.
        /// </summary>
        private void CalcTwoIsotopeDistCountOnly(double probabilitySpace, int numberOfAtoms, int offset)
        {
            double[] isotopeAbundances = _currentElement._isotopeAbundances;
            double a = isotopeAbundances[offset];
            double b = (isotopeAbundances[offset + 1]) / a;
            var lowLimit = _lowLimit;

            var lowerProbability = -1.0;
            int quantityTallied = 0;
            double topProbFirstIso = System.Math.Pow(a, numberOfAtoms);

            if (topProbFirstIso < VerySmall)
            {
                var halfWay = numberOfAtoms / 2;
                double topProbHalf = System.Math.Pow(a, halfWay);
                var topProb = (halfWay + halfWay == numberOfAtoms) ? topProbHalf : topProbHalf * a;
                var remainderProb = probabilitySpace * topProbHalf;

                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {
                    var probability = remainderProb * topProb;
                    if (probability > lowLimit)
                    {
                        ++quantityTallied;
                    }
                    else if (probability < lowerProbability)
                    {
                        break;
                    }
                    lowerProbability = probability;
                    remainderProb *= (b * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }
            else
            {
                double maxRemainderProb = probabilitySpace * topProbFirstIso;
                for (var heavyIsotopes = 0; heavyIsotopes <= numberOfAtoms; heavyIsotopes++)
                {
                    if (maxRemainderProb > lowLimit)
                    {
                        ++quantityTallied;
                    }
                    else if (maxRemainderProb < lowerProbability)
                    {
                        break;
                    }
                    lowerProbability = maxRemainderProb;

                    maxRemainderProb *= (b * (numberOfAtoms - heavyIsotopes) / (heavyIsotopes + 1));
                }
            }

            _currentElement._tableElementsAllocated += quantityTallied;
        }

        /// <summary>
        /// Cache entry: Limit is the low limit chosen for the key, Count the combinations counted
        /// or kept at it, Largest the peak probability, and Masses and Abundances, when present,
        /// the finished sorted arrays that CheckIfAlreadySorted hands out shared.
        /// </summary>
        private class CutoffData
        {
            public double Limit { get; set; }
            public int Count { get; set; }

            public double[] Masses { get; set; }
            public double[] Abundances { get; set; }
            public double Largest { get; set; }
        }

        /// <summary>
        /// Linked-list payload for SortSmallGroup; InternalIsotopes is set only when the node
        /// carries isotope lists.
        /// </summary>
        private class SortPair
        {
            public double Mass { get; set; }
            public double Abundance { get; set; }
            public List<SimulatedIsotope> InternalIsotopes { get; set; }
        }
    }
}
