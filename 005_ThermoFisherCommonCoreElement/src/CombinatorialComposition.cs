/*
 * Searches for element count combinations whose total mass falls inside a tolerance window and
 * whose ring-double-bond value falls inside RDB limits, optionally filtered by an even/odd
 * electron rule. The constructor fixes the limits, and Analyze then walks the isotopes in sorted
 * order, storing each count at the isotope's position in the output-order list. Without the CHN
 * algorithm, Recurse enumerates every isotope and tests each full combination at the deepest
 * level. With it, RecurseChn fixes the outer isotopes and hands the rest to ChnRunner objects,
 * which enumerate the remaining isotopes and solve the carbon and hydrogen counts from the
 * leftover mass and RDB. In parallel mode, runners are grouped into batches that each collect
 * their own results, and these are merged into the main result list afterwards.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Holds the search limits and shared working state for one search; Analyze should be called
    /// after construction.
    /// </summary>
    internal class CombinatorialComposition
    {
        /// <summary>
        /// Recursion order: depth d always handles element d of this list.
        /// </summary>
        private readonly List<Isotope> _sortedIsotopeArray;
        private readonly double _lowMassLimit;
        private readonly double _highMassLimit;
        private readonly bool _useChnAlgorithm;
        private readonly int _maxDepth;
        private readonly int _lowLimitOfC;
        private readonly int _highLimitOfC;
        private readonly int _highLimitOfH;
        private readonly double _massH;
        private readonly double _massH2;
        private readonly double _massCh2;
        private readonly int _lowLimitOfH;
        private readonly bool _applyEvenOddElectronRule;
        private readonly bool _evenElectronSpeciesOnly;
        /// <summary>
        /// Main result list; in parallel mode it only receives the merged batch results.
        /// </summary>
        private readonly CompositionResults _compositionResults;
        private readonly double _lowRdbLimit;
        private readonly double _highRdbLimit;
        /// <summary>
        /// Matched masses are divided by this before they are stored (or multiplied by its inverse
        /// in ChnRunner).
        /// </summary>
        private readonly double _chargeDivisor;
        private readonly List<Isotope> _outputOrderIsotopeArray;
        /// <summary>
        /// Working count buffer indexed by output-order position; recursion overwrites entries in
        /// place as it goes deeper.
        /// </summary>
        private readonly int[] _countOfIsotopes;
        /// <summary>
        /// True for an even charge, e.g. 2 gives 0 remainder; 1 and -1 leave a non-zero remainder
        /// and give false.
        /// </summary>
        private readonly bool _chargeEven;
        /// <summary>
        /// Output positions of C and H, set only when the CHN algorithm is used; -1 if not found.
        /// </summary>
        private readonly int _indexForC;
        private readonly int _indexForH;
        private List<ChnRunnerBatch> _chnRunners;
        private ChnRunnerBatch _chnRunnerBatch;
        /// <summary>
        /// Maps sorted position to output position, with -1 for isotopes absent from the output
        /// list, so such counts are not recorded.
        /// </summary>
        private int[] _indexMapForSorted;

        public bool UseParallelCode { get; set; }
        public CompositionParallelSettings ParallelSettings {get; set; }
        /// <summary>
        /// Number of sorted isotopes beyond the split depth that each runner enumerates itself; in
        /// serial mode the initial 20 usually sends the whole search to a single runner at depth 0.
        /// </summary>
        private int _paralellIsotopes = 20;
        /// <summary>
        /// Number of runners per batch before a new batch is started.
        /// </summary>
        private int _chnRunnerBatchLimit = 10;

        internal CombinatorialComposition(double targetMass, int bestFits, RDBLimit rdbLimit, List<Isotope> sortedIsotopeArray, double targetMassCharge1, MassTolerance massTolerance, bool useChnAlgorithm, Isotope isotopeC, Isotope isotopeH, bool applyEvenOddElectronRule, bool evenElectronSpeciesOnly, double chargeDivisor, double charge, List<Isotope> outputOrderIsotopeArray)
        {
            _sortedIsotopeArray = sortedIsotopeArray;
            _useChnAlgorithm = useChnAlgorithm;
            _applyEvenOddElectronRule = applyEvenOddElectronRule;
            _evenElectronSpeciesOnly = evenElectronSpeciesOnly;
            _chargeDivisor = chargeDivisor;
            _outputOrderIsotopeArray = outputOrderIsotopeArray;
            _maxDepth = _sortedIsotopeArray.Count;
            // The mass window and RDB limits are computed from the charge-1 mass, so every sum
            // tested later is on that scale.
            massTolerance.GetMassLimits(targetMassCharge1, out _lowMassLimit, out _highMassLimit);
            _lowRdbLimit = rdbLimit.GetRDBLimitLow(targetMassCharge1);
            _highRdbLimit = rdbLimit.GetRDBLimitHigh(targetMassCharge1);
            _chargeEven = charge%2.0 == 0.0;

            _compositionResults = new CompositionResults(bestFits, targetMass);
            _countOfIsotopes = new int[outputOrderIsotopeArray.Count];
            // Runs before the C and H limits are read below, so an isotope in this list has had
            // its limits set for this target mass when they are read.
            foreach (Isotope improvedElement in outputOrderIsotopeArray)
                improvedElement.InitializeIsotopeLimits(targetMassCharge1);

            UseParallelCode = true;
            ParallelSettings = new CompositionParallelSettings();
            // Hydrogen mass, H2 and CH2 masses are precomputed for the simultaneous C/H solution
            // in ApplyNewChnAlgorithm.
            if (useChnAlgorithm)
            {
                _massH2 = isotopeH.Mass*2.0;
                _massH = isotopeH.Mass;
                _massCh2 = (isotopeC.Mass + _massH2);
                _indexForC = FindIsotope(isotopeC);
                _indexForH = FindIsotope(isotopeH);
            }

            if (isotopeC != null)
            {
                _lowLimitOfC = isotopeC.IsotopeLowLimit;
                _highLimitOfC = isotopeC.IsotopeHighLimit;
            }
            if (isotopeH != null)
            {
                _lowLimitOfH = isotopeH.IsotopeLowLimit;
                _highLimitOfH = isotopeH.IsotopeHighLimit;
            }
        }

        internal LinkedList<CompositionResult> Analyze(double mass, double ringDoubleBond)
        {
            // Rebuilt on each call, because all recursive methods index _countOfIsotopes through
            // it.
            _indexMapForSorted = new int[_sortedIsotopeArray.Count];
            for (int i = 0; i < _sortedIsotopeArray.Count; i++)
            {
                _indexMapForSorted[i] = FindIsotope(_sortedIsotopeArray[i]);
            }

            if (_useChnAlgorithm)
            {
                if (UseParallelCode)
                {
                    // Example: IsotopesPerJob 5 gives 2, so with 6 sorted isotopes RecurseChn
                    // fixes depths 0 to 2 and each runner enumerates depths 3 to 5 and then solves
                    // C and H.
                    _paralellIsotopes = Math.Max(0, ParallelSettings.IsotopesPerJob - 3);
                    _chnRunnerBatchLimit = ParallelSettings.JobsPerTask;
                    _chnRunners = new List<ChnRunnerBatch>();
                    _chnRunnerBatch = new ChnRunnerBatch(_compositionResults, _chnRunnerBatchLimit);
                    // Fills _chnRunners with full batches, leaving the last, possibly partial,
                    // batch in _chnRunnerBatch.
                    RecurseChn(0, mass, ringDoubleBond);

                    // Without this, runners in the final unfilled batch would never execute; an
                    // empty batch simply does nothing.
                    _chnRunners.Add(_chnRunnerBatch);
                    var paratask = new ParallelSmallTasks();
                    paratask.RunInParallel(_chnRunners.ToArray());

                    // Now transfer the results from the task lists up to the main one
                    foreach (var runnerBatch in _chnRunners)
                    {
                        // Each batch collected into its own CompositionResults, so the per-batch
                        // results are combined into the main list here.
                        _compositionResults.Add(runnerBatch.Results);
                    }
                }
                else
                {
                    RecurseChn(0, mass, ringDoubleBond);
                }
            }
            else
            {
                Recurse(0, mass, ringDoubleBond);
            }

            return _compositionResults.GetResults(_outputOrderIsotopeArray, UseParallelCode);
        }
        
        // Find the output index for an input isotope since the output array can be different from the input array
        private int FindIsotope(Isotope item)
        {
            for (int i = 0; i < _outputOrderIsotopeArray.Count;i++)
            {
                if (_outputOrderIsotopeArray[i] == item)
                    return i;
            }
            // Callers store -1 when the isotope is absent, and AnalyzeWithChn then skips recording
            // its count.
            return -1;
        }

        private void RecurseChn(int depth, double mass, double rdb)
        {
            int newDepth = depth + 1;
            // Split point: depths below _maxDepth - _paralellIsotopes - 1 are enumerated here, and
            // the remaining depths, starting at this depth, go to a runner.
            if (newDepth < _maxDepth - _paralellIsotopes)
            {
                Isotope isotope = _sortedIsotopeArray[depth];
                int lowLimit = isotope.IsotopeLowLimit;
                int highLimit = isotope.IsotopeHighLimit;
                double isotopeMass = isotope.Mass;
                double dbe = isotope.DoubleBondEquiv;
                int indexForSorted = _indexMapForSorted[depth];
                double highMassLimit = _highMassLimit;
                
                // Sums start at the low limit and grow by one isotope per step, so no
                // multiplication happens inside the loop.
                double sumMass = mass + isotopeMass*lowLimit;
                double sumRdb = rdb + dbe*lowLimit;

                for (int count = lowLimit; count <= highLimit; count++)
                {
                    // For a positive mass the sum only rises with count, so once it passes the
                    // upper limit no larger count can fit.
                    if (sumMass > highMassLimit)
                        return;

                    _countOfIsotopes[indexForSorted] = count;

                    RecurseChn(newDepth, sumMass, sumRdb);

                    sumMass = sumMass + isotopeMass;

                    sumRdb = sumRdb + dbe;
                }
            }
            else
            {
                if (UseParallelCode)
                {
                    // Each queued runner gets its own copy of the counts, because the recursion
                    // keeps overwriting the shared buffer and runners may run at the same time.
                    _chnRunnerBatch.Add(new ChnRunner(this, depth, mass, rdb, _countOfIsotopes.Clone() as int[]));

                    // The job lists reaches a specified size and then they are all launched in parallel
                    if (_chnRunnerBatch.Count >= _chnRunnerBatchLimit)
                    {
                        _chnRunners.Add(_chnRunnerBatch);
                        _chnRunnerBatch = new ChnRunnerBatch(_compositionResults, _chnRunnerBatchLimit);
                    }
                }
                else
                {
                    // Serial mode runs immediately on the shared buffer and writes straight into
                    // the main results, which is fine because nothing else uses them meanwhile.
                    new ChnRunner(this, depth, mass, rdb,_countOfIsotopes){Results = _compositionResults}.Execute();
                }
                
            }
            return;
        }

        private void Recurse(int depth, double mass, double rdb)
        {
            int newDepth = depth + 1;
            Isotope isotope = _sortedIsotopeArray[depth];
            int lowLimit = isotope.IsotopeLowLimit;
            int highLimit = isotope.IsotopeHighLimit;
            double isotopeMass = isotope.Mass;
            double dbe = isotope.DoubleBondEquiv;
            int indexForSorted = _indexMapForSorted[depth];
            double highMassLimit = _highMassLimit;
            int count = lowLimit;
            int highCount = highLimit;
            double sum = mass;
            // Only the deepest isotope can jump straight to a useful count; at shallower depths,
            // deeper isotopes can still add mass, so counting starts at the low limit.
            if (newDepth == _maxDepth)
            {
                //  We start with the smallest "count" value
                //  which would result in an acceptable mass
                //  instead
                count = (int)((_lowMassLimit - sum) / isotopeMass);
                // A negative value means the mass is already above the low limit, so counting
                // starts at zero, or at the isotope's low limit when that is higher.
                if (count < 0)
                    count = 0;
                if (count < lowLimit)
                    count = lowLimit;
            }
            // Example: low limit 100.0, sum 60.0, mass 15.99 gives count (int)2.50 = 2; sum 91.98
            // fails the window test, and the next step, 107.97, is checked next. Truncation never
            // skips a count that could fit.
            sum += count * isotopeMass;
            double sumRdb = rdb + count * dbe;
            for (int countOfIsotope = count; countOfIsotope <= highCount; countOfIsotope++)
            {

                // Returning here ends the loop for this branch; the caller then advances its own
                // count.
                if (sum > highMassLimit)
                    return;

                _countOfIsotopes[indexForSorted] = countOfIsotope;

                // Only a full combination, with every depth assigned, is tested against the
                // limits.
                if (newDepth < _maxDepth)
                {
                    Recurse(newDepth, sum, sumRdb);
                }
                else
                {
                    TestForMatchInLimits(sum, sumRdb);
                }
                sum = sum + isotopeMass;
                sumRdb = sumRdb + dbe;
            }
            return;
        }

        private bool IsEvenElectron(double testRdb)
        {
            // whole number = (int) ((int) (rdb*2)/2) == rdb, (( (int) (rdb*2) % 2) == 0)
            // half number = rdb - ((int) ((int) (rdb*2)/2) != rdb, !((( (int) (rdb*2) % 2) == 0)
            // can't use the Math.Abs because of double to int casting issues and rounding
            var isEvenElectronSpecies = (int)(testRdb * 2) % 2 == 0;
            // RDB 3.0 gives (int)6 % 2 == 0, a whole number; RDB 3.5 gives 7, a half value. The
            // result is true when that parity agrees with charge parity, so for an odd charge a
            // half-integer RDB counts as even electron.
            return _chargeEven == isEvenElectronSpecies;
        }

        private void TestForMatchInLimits(double testMass, double testRdb)
        {
            // Both windows are inclusive; the mass check is still needed because the deepest loop
            // can start below the low limit.
            if (testMass <= _highMassLimit && testMass >= _lowMassLimit)
            {
                // test for rdb
                if (testRdb >= _lowRdbLimit && testRdb <= _highRdbLimit)
                {
                    // test for even or odd electron species
                    bool isEvenElectronSpecies = IsEvenElectron(testRdb);

                    // With the rule off every species passes; otherwise the species must match the
                    // requested even-only setting.
                    if (!_applyEvenOddElectronRule || _evenElectronSpeciesOnly == isEvenElectronSpecies)
                        _compositionResults.SetNextResult((testMass / _chargeDivisor), testRdb, _countOfIsotopes);
                }
            }
        }

        // A batch of runners executed together as one parallel job
        private class ChnRunnerBatch : IExecute
        {
            private readonly CompositionResults _results;
            private readonly List<ChnRunner> _chnRunners = new List<ChnRunner>();

            public ChnRunnerBatch(CompositionResults compositionResults, int batchSize)
            {
                // A private result list per batch keeps runners in different batches from writing
                // to the same list; the third argument is the smaller of batch size and list
                // limit.
                _results = new CompositionResults(compositionResults.MaxListSize, compositionResults.TargetMass,
                    Math.Min(batchSize, compositionResults.MaxListSize));
            }

            public int Count { get { return _chnRunners.Count; } }

            ///<summary>
            /// This is where the results are accumulated for this batch
            /// </summary>
            public CompositionResults Results { get { return _results; } }

            public void Add(ChnRunner chnRunner)
            {
                // The runner writes to this batch's list, so its Results must be set before
                // Execute.
                chnRunner.Results = _results;
                _chnRunners.Add(chnRunner);
            }

            ///<summary>
            /// Work items are calculations, and they don't return a value
            /// </summary>
            public void Execute()
            {
                // Runners in one batch run one after another and share the batch's result list and
                // nothing else.
                foreach (var chnRunner in _chnRunners)
                {
                    chnRunner.Execute();
                }
            }
        }

        #region Chn runner
        //  This is the ChnRunner doing the actual chemical formula generation after the recursion has set
        //  things up for us
        private class ChnRunner
        {
            /// <summary>
            /// Either a private clone (parallel) or the caller's shared buffer (serial); the runner
            /// overwrites entries for its own depths and for C and H.
            /// </summary>
            private readonly int[] _countOfIsotopes;
            private readonly CombinatorialComposition _caller;
            private readonly int _depth;
            private readonly double _mass;
            private readonly double _rdb;
            private readonly double _runnerLowMassLimit;
            private readonly double _runnerHighMassLimit;
            private readonly double _runnerMassH2;
            private readonly double _runnerLowRdbLimit;
            private readonly double _runnerHighRdbLimit;
            private readonly double _runnerMassCh2;
            private readonly int _runnerHighLimitOfC;
            private readonly int _runnerLowLimitOfC;
            private readonly int _runnerLowLimitOfH;
            private readonly int _runnerHighLimitOfH;
            private readonly int _runnerIndexForC;
            private readonly int _runnerIndexForH;
            private readonly bool _runnerApplyEvenOddElectronRule;
            private readonly double _runnerChargeMultiplier;
            private readonly bool _runnerEvenElectronSpeciesOnly;
            private CompositionResults _compositionResults;

            ///<summary>
            /// This is where the results are accumulated for this chemical formula generation
            /// </summary>
            public CompositionResults Results { get { return _compositionResults; } set { _compositionResults = value; } }

            public ChnRunner(CombinatorialComposition caller, int depth, double mass, double rdb, int[] countOfIsotopes)
            {
                _countOfIsotopes = countOfIsotopes;
                _caller = caller;
                _depth = depth;
                _mass = mass;
                _rdb = rdb;
                // Limits are copied into the runner, though the caller's sorted list, index map
                // and depth count are still read through _caller.
                _runnerLowMassLimit = caller._lowMassLimit;
                _runnerHighMassLimit = caller._highMassLimit;
                _runnerMassH2 = caller._massH2;
                _runnerLowRdbLimit = caller._lowRdbLimit;
                _runnerHighRdbLimit = caller._highRdbLimit;
                _runnerMassCh2 = caller._massCh2;
                _runnerHighLimitOfC = caller._highLimitOfC;
                _runnerLowLimitOfC = caller._lowLimitOfC;
                _runnerLowLimitOfH = Math.Max(0, caller._lowLimitOfH); // protect against a negative lowLimit
                _runnerHighLimitOfH = caller._highLimitOfH;
                _runnerIndexForC = caller._indexForC;
                _runnerIndexForH = caller._indexForH;
                _runnerApplyEvenOddElectronRule = caller._applyEvenOddElectronRule;
                // Multiplying by the inverse gives the same stored mass as TestForMatchInLimits'
                // division.
                _runnerChargeMultiplier = 1.0 / caller._chargeDivisor;
                _runnerEvenElectronSpeciesOnly = _caller._evenElectronSpeciesOnly;
            }

            ///<summary>
            /// Work items are calculations, and they don't return a value
            /// </summary>
            public void Execute()
            {
                AnalyzeWithChn(_caller, _depth, _mass, _rdb);
            }

            // We need to solve a simultaneous pair of equations here 
            // in order to constrain C and H counts
            // We also need to account for degeneracy here
            // Since the mass defect of C and H2 are nearly the same
            // 12.0000-(2x1.00782503)= -0.015650085
            private void AnalyzeWithChn(CombinatorialComposition combinatorial, int depth, double mass, double rdb)
            {
                // Continues the sorted-isotope enumeration from the depth where RecurseChn
                // stopped; when every sorted isotope has a count, C and H are solved instead of
                // enumerated.
                int newDepth = depth + 1;
                Isotope isotope = combinatorial._sortedIsotopeArray[depth];
                int lowLimit = isotope.IsotopeLowLimit;
                int highLimit = isotope.IsotopeHighLimit;
                double isotopeMass = isotope.Mass;
                double dbe = isotope.DoubleBondEquiv;
                int indexForSorted = combinatorial._indexMapForSorted[depth];
                double highMassLimit = _runnerHighMassLimit;
                double sumMass = mass + lowLimit * isotopeMass;
                double sumRdb = rdb + lowLimit * dbe;
                // Intermediate depths recurse exactly like RecurseChn, including the early return
                // once mass exceeds the upper limit.
                if (newDepth < combinatorial._maxDepth)
                {
                    for (int count = lowLimit; count <= highLimit; count++)
                    {
                        if (sumMass > highMassLimit)
                            return;

                        _countOfIsotopes[indexForSorted] = count;

                        AnalyzeWithChn(combinatorial, newDepth, sumMass, sumRdb);

                        sumMass = sumMass + isotopeMass;

                        sumRdb = sumRdb + dbe;
                    }
                }
                    // Unrolled begin the final line, highly optimized for C and H
                else // newDepth == _maxDepth
                {
                    // Backs off one isotope so that the increment inside the loop condition yields
                    // lowLimit × mass on the first pass.
                    sumMass = sumMass - isotopeMass;
                    // Two loops avoid a per-count check: an isotope absent from the output list is
                    // still counted toward mass and RDB but not stored.
                    if (indexForSorted >= 0)
                    {
                        for (int count = lowLimit; count <= highLimit; count++)
                        {
                            if ((sumMass = sumMass + isotopeMass) > highMassLimit)
                                return;
                            _countOfIsotopes[indexForSorted] = count;
                            ApplyNewChnAlgorithm(sumMass, sumRdb);
                            sumRdb = sumRdb + dbe;
                        }
                    }
                    else
                    {
                        for (int count = lowLimit; count <= highLimit; count++)
                        {
                            if ((sumMass = sumMass + isotopeMass) > highMassLimit)
                                return;
                            ApplyNewChnAlgorithm(sumMass, sumRdb);
                            sumRdb = sumRdb + dbe;
                        }
                    }
                }
            }

            private void ApplyNewChnAlgorithm(double mass, double rdb)
            {
                double chargeMultiplier = _runnerChargeMultiplier;

                // Remaining mass window and RDB window that C and H together must fill, after the
                // mass and RDB already accumulated.
                double minimumMassDiff = _runnerLowMassLimit - mass;
                double massDiff = _runnerHighMassLimit - mass;

                double massH = _caller._massH;
                double massH2 = _runnerMassH2;
                double massCh2 = _runnerMassCh2;

                double minimumRdb = _runnerLowRdbLimit - rdb;
                double maximumRdb = _runnerHighRdbLimit - rdb;

                // With C contributing 12c mass and c - h/2 RDB, setting h = 2(c - r) gives c = (M
                // + r·2mH)/(12 + 2mH). Example, nothing else counted: window 99.9 to 100.1, RDB 0
                // to 6 gives 99.9/14.0157 = 7.13 and (100.1 + 12.09)/14.0157 = 8.005.
                double tempMinCount = (minimumMassDiff + minimumRdb * massH2) / massCh2;
                double tempMaxCount = (massDiff + maximumRdb * massH2) / massCh2;
                
                // Reduces max count of C if all the mass is taken up by C
                tempMaxCount = Math.Min(massDiff / 12.0, tempMaxCount);
                // Ceiling and floor keep only whole carbon counts inside the bounds; the example
                // gives 8 to 8.
                int minimumCount = (int)Math.Ceiling(tempMinCount);
                int maximumCount = (int)Math.Floor(tempMaxCount);


                // The solved range is then clamped to the carbon limits.
                int largestCountOfC = Math.Max(minimumCount, _runnerLowLimitOfC);
                maximumCount = Math.Min(maximumCount, _runnerHighLimitOfC);
                double massHInverse = 1.0 / massH;
                for (int countOfC = largestCountOfC; countOfC <= maximumCount; countOfC++)
                {
                    double massToSubtractC = countOfC * 12.0;
                    // Hydrogen range for this carbon count from the mass window; in the example 8
                    // carbons leave 3.9 to 4.1, giving ceil 3.87 = 4 and (int)4.07 = 4.
                    int lowH = (int)Math.Ceiling((minimumMassDiff - massToSubtractC) * massHInverse);
                    int highH = (int)((massDiff - massToSubtractC) * massHInverse);
                    if (_runnerLowLimitOfH > lowH)
                        lowH = _runnerLowLimitOfH;

                    if (_runnerHighLimitOfH < highH)
                        highH = _runnerHighLimitOfH;

                    for (int countOfH = lowH; countOfH <= highH; countOfH++)
                    {
                        // C8H4 gives 8 - 2 = 6, inside 0 to 6, and mass 96 + 4.03 = 100.03, inside
                        // the window, so it is reported.
                        double testRdb = countOfC - 0.5 * countOfH;
                        if (testRdb < minimumRdb)
                            continue;
                        if (testRdb > maximumRdb)
                            continue;

                        // Hydrogen bounds came from rounded divisions, so the exact mass is
                        // checked again on both sides.
                        double testMass = massToSubtractC + countOfH * massH;
                        if (testMass < minimumMassDiff)
                            continue;

                        // double check and make certain that we are in range
                        if (testMass > massDiff)
                            continue;
                        double newRdb = rdb + testRdb;
                        // Applied to the total RDB, including the other isotopes, not just the C/H
                        // part.
                        if (_runnerApplyEvenOddElectronRule && _runnerEvenElectronSpeciesOnly != _caller.IsEvenElectron(newRdb))
                            continue;
                        
                        // C and H counts are written into the buffer just before it is passed to
                        // SetNextResult.
                        _countOfIsotopes[_runnerIndexForC] = countOfC;
                        _countOfIsotopes[_runnerIndexForH] = countOfH;
                        _compositionResults.SetNextResult((testMass + mass) * chargeMultiplier, newRdb, _countOfIsotopes);
                    }
                }
            }
        }

        #endregion
    }
}
