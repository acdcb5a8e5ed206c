/*
 * Computes empirical p-scores for each target from the matched fragment counts of its decoy hits,
 * and repeats the wrapped search until that estimate is tight enough. Each pass runs the wrapped
 * algorithm only on targets still open. The wrapper contexts persist across passes and record
 * every decoy hit's matched fragment count, so the sample grows with each pass. After a pass, the
 * resampler turns a target's counts into a mean and a confidence interval. A target whose relative
 * error is within the limit gets its scores written and leaves the loop. Targets still open at the
 * pass limit are scored from their last estimate or from a fallback.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using Quadruple;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Collections;
using TopDown.MassSpectrometry;
using TopDown.Scoring;
using TopDown.Tools;

namespace TopDown.Search
{
    public class EmpiricalSearchAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        /// <summary>
        /// Supplies the mean and confidence interval that GetCurrentError turns into a relative
        /// error.
        /// </summary>
        private readonly IStatisticalResampler _resampler;
        private int _maxRuns;
        /// <summary>
        /// A target is finished once its relative error is at or below this value. With the default
        /// 0.10, both ends of the interval must lie within 10% of the mean.
        /// </summary>
        private double _maxError;

        public static string EmpiricalPScoreKey = "EmpiricalPScore";
        public static string EmpiricalPScoreErrorKey = "EmpiricalPScoreError";
        public static string EmpiricalPScoreLowKey = "EmpiricalPScoreLow";
        public static string EmpiricalPScoreHighKey = "EmpiricalPScoreHigh";
        public static Quad UnknownEmpiricalPScore = Quad.MaxValue;

        /// <summary>
        /// This is a public delegate field rather than an event. It is raised at the start of every
        /// pass with the number of targets still being refined.
        /// </summary>
        public EventHandler<SearchLoopStartedEventArgs> SearchLoopStarted;

        public EmpiricalSearchAlgorithm(ISearchAlgorithm childAlgorithm, IStatisticalResampler resampler, int maxRuns = 20, double maxError = 0.10) : base(childAlgorithm)
        {
            _resampler = resampler;
            _maxRuns = maxRuns;
            _maxError = maxError;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            TargetSearchContext[] targetSearchContextArray = targetSearchContexts.Select(t => new TargetSearchContext(t)).ToArray();
            // Passed as the runForward argument, so the wrapped algorithm gets true on the first
            // pass and false on every later pass.
            var runFirst = true;
            var totalLoops = 0;
            var remainingTargets = targetSearchContextArray.ToList();

            while (remainingTargets.Count > 0 && totalLoops < _maxRuns)
            {
                SearchLoopStarted?.Invoke(this, new SearchLoopStartedEventArgs(remainingTargets.Count));

                // Only the still-open wrappers are passed, so finished targets receive no further
                // hits and keep the scores already written.
                WrappedAlgorithm.Run(remainingTargets.ToArray(), runFirst, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);

                var remainingTemp = new List<TargetSearchContext>();
                for (var i = 0; i < remainingTargets.Count; i++)
                {
                    // GetCurrentError also stores the models built from this pass's estimate,
                    // which CalculateEmpiricalPScore then uses.
                    if (remainingTargets[i].GetCurrentError(_resampler) <= _maxError)
                    {
                        remainingTargets[i].CalculateEmpiricalPScore();
                    }
                    else
                    {
                        remainingTemp.Add(remainingTargets[i]);
                    }
                }

                if (runFirst)
                {
                    runFirst = false;
                }

                remainingTargets = remainingTemp;
                totalLoops++;
            }

            // Targets that reach the pass limit are still scored. They use the last models
            // GetCurrentError managed to build, or the fallback if it never built any.
            foreach (var t in remainingTargets)
            {
                t.CalculateEmpiricalPScore();
            }
        }

        public class SearchLoopStartedEventArgs : EventArgs
        {
            public SearchLoopStartedEventArgs(int targetContextsRemaining)
            {
                TargetContextsRemaining = targetContextsRemaining;
            }

            public int TargetContextsRemaining { get; }
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;

            public TargetSearchContext(ITargetSearchContextNew original)
            {
                _original = original;
                DecoyNumMatchingFragments = new List<double>();
            }

            public IEnumerable<IHit> Hits => _original.Hits;
            public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;
            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;
            public ITarget Target => _original.Target;

            /// <summary>
            /// Holds one entry per decoy hit currently kept, across all decoy trials and all
            /// passes. This list is the sample the resampler works on.
            /// </summary>
            public IList<double> DecoyNumMatchingFragments { get; }

            public double CurrentLambdaError { get; private set; }

            /// <summary>
            /// These three models stay null until GetCurrentError succeeds once. Because failed
            /// calls leave them untouched, an earlier estimate survives a later failure.
            /// </summary>
            public PScore CurrentPScoreModel { get; private set; }
            public PScore CurrentPScoreLow { get; private set; }
            public PScore CurrentPScoreHigh { get; private set; }

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                if (isDecoy)
                {
                    // Only decoys are sampled; target hits go straight to the original context.
                    DecoyNumMatchingFragments.Add(hit.MatchedTheoreticalFragmentsCount);
                }

                _original.AddHit(hit, isDecoy, decoyTrial);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                if (isDecoy)
                {
                    // Removes the first entry equal to this count. Entries are plain numbers, so
                    // which equal entry goes makes no difference to the sample.
                    DecoyNumMatchingFragments.Remove(hit.MatchedTheoreticalFragmentsCount);
                }

                return _original.RemoveHit(hit, isDecoy, decoyTrial);
            }

            /// <summary>
            /// Estimates lambda as the resampler's mean and returns the larger relative distance
            /// from the mean to either end of the confidence interval. For example, mean 4 with
            /// interval [3, 5.5] gives errorLow 0.25 and errorHigh 0.375, so it returns 0.375. With
            /// the default limit of 0.10, that target stays open for another pass.
            /// </summary>
            public double GetCurrentError(IStatisticalResampler statisticalResampler)
            {
                var result = statisticalResampler.Run(DecoyNumMatchingFragments);

                if (result != null)
                {
                    var lambdaModel = result.Mean;

                    if (lambdaModel > 0)
                    {
                        var errorLow = 1 - result.ConfidenceInterval.Min / lambdaModel;

                        var errorHigh = result.ConfidenceInterval.Max / lambdaModel - 1;

                        CurrentLambdaError = Math.Max(errorLow, errorHigh);
                        // Three models are built from the same fragment count, using the mean and
                        // the interval bounds as their first argument. This lets each hit get a
                        // central score plus low and high scores.
                        CurrentPScoreModel = new PScore(lambdaModel, TargetMatchInfo.Fragments.Count, -1);
                        CurrentPScoreLow = new PScore(result.ConfidenceInterval.Min, TargetMatchInfo.Fragments.Count, -1);
                        CurrentPScoreHigh = new PScore(result.ConfidenceInterval.Max, TargetMatchInfo.Fragments.Count, -1);

                        return CurrentLambdaError;
                    }
                }

                // Reached when the resampler returns null or the mean is 0 or less. Returning
                // double.MaxValue can never pass the error limit, and the stored models are left
                // as they were.
                return double.MaxValue;
            }

            public void CalculateEmpiricalPScore()
            {
                // Fallback for a target that never got a usable estimate. For example, 9 decoy
                // counts give a first argument of 1/(9+1) = 0.1. The low and high models use the
                // bounds 0 and double.MaxValue, and the error is reported as positive infinity.
                if (CurrentPScoreModel == null || CurrentPScoreLow == null || CurrentPScoreHigh == null)
                {
                    var pScore = (double)1 / (DecoyNumMatchingFragments.Count + 1);
                    CurrentPScoreModel = new PScore(pScore, TargetMatchInfo.Fragments.Count, -1);
                    CurrentPScoreLow = new PScore(0, TargetMatchInfo.Fragments.Count, -1);
                    CurrentPScoreHigh = new PScore(double.MaxValue, TargetMatchInfo.Fragments.Count, -1);
                    CurrentLambdaError = double.PositiveInfinity;
                }

                // Scores are written to both target and decoy hits. Each hit is evaluated with its
                // own matched fragment count and IsDeltaM flag.
                foreach (var hit in Hits.Concat(DecoyHits.SelectMany(x => x)))
                {
                    hit.Scores[EmpiricalPScoreKey] = (Quad)CurrentPScoreModel.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);
                    hit.Scores[EmpiricalPScoreErrorKey] = (Quad)CurrentLambdaError;
                    hit.Scores[EmpiricalPScoreLowKey] = (Quad)CurrentPScoreLow.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);
                    hit.Scores[EmpiricalPScoreHighKey] = (Quad)CurrentPScoreHigh.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);
                }
            }

            public void SetUnknownEmpiricalPScore()
            {
                foreach (var hit in Hits.Concat(DecoyHits.SelectMany(x => x)))
                {
                    hit.Scores[EmpiricalPScoreKey] = UnknownEmpiricalPScore;
                }
            }
        }

        /// <summary>
        /// Percentile bootstrap: the estimator is applied to many same-size resamples drawn with
        /// replacement. The interval is then cut from the sorted estimates.
        /// </summary>
        public class StatisticalBootstrapper : IStatisticalResampler
        {
            private int _numResamples;
            private double _confidence;
            private Func<IEnumerable<double>, double> _estimatorFunc;
            private int _requiredSamples;

            public StatisticalBootstrapper(int numResamples, double confidence, Func<IEnumerable<double>, double> estimatorFunc, int requiredSamples = 10)
            {
                _numResamples = numResamples;
                _confidence = confidence;
                _estimatorFunc = estimatorFunc;
                _requiredSamples = requiredSamples;
            }

            public ResamplerResult Run(IList<double> data)
            {
                double alpha = 1 - _confidence;
                int requiredSamples = _requiredSamples;

                // A non-empty list shorter than the required count returns null, which
                // GetCurrentError treats as not yet estimable. An empty list is not rejected here
                // and goes on to resampling.
                if (data.Count > 0)
                {
                    if (data.Count < requiredSamples)
                    {
                        return null;
                    }
                }

                var results = new List<double>(_numResamples);
                for (var i = 0; i < _numResamples; i++)
                {
                    results.Add(_estimatorFunc(Resample(data)));
                }

                // Sorting is needed so that the index-based bounds below pick percentiles of the
                // estimates.
                results.Sort();

                var mean = results.Average();
                var stdDev = MathNet.Numerics.Statistics.Statistics.StandardDeviation(results);
                // The same number of estimates is trimmed from each end of the sorted list. For
                // example, confidence 0.5 with 100 resamples gives alpha/2·100 = 25, so minIndex
                // is 25 and maxIndex is 74, which keeps the middle half.
                var minIndex = (int)Math.Ceiling(alpha / 2 * results.Count);
                var maxIndex = results.Count - 1 - minIndex;
                var confidenceinterval = new Range(results[minIndex], results[maxIndex]);

                return new ResamplerResult(mean, stdDev, _confidence, confidenceinterval, 1, data, results);
            }

            /// <summary>
            /// This is a lazy iterator, so the random indexes from
            /// RandomUtility.GetRandomInt(data.Count) are drawn as the estimator enumerates it.
            /// Each enumeration produces a fresh resample of data.Count values.
            /// </summary>
            private IEnumerable<double> Resample(IList<double> data)
            {
                for (var i = 0; i < data.Count; i++)
                {
                    yield return data[RandomUtility.GetRandomInt(data.Count)];
                }
            }
        }

        private class StatisticalJacknife : IStatisticalResampler
        {
            private double _confidence;
            private Func<IEnumerable<double>, double> _estimatorFunction;
            private Func<double, double> _removedValueEstimatorFunction;

            public StatisticalJacknife(double confidence, Func<IEnumerable<double>, double> estimatorFunction, Func<double, double> removedValueEstimatorFunction)
            {
                _confidence = confidence;
                _estimatorFunction = estimatorFunction;
                _removedValueEstimatorFunction = removedValueEstimatorFunction;
            }

            public ResamplerResult Run(IList<double> data)
            {
                var totalEstimate = _estimatorFunction(data) * data.Count;
                var sampleSizeMinusOne = data.Count - 1;
                var results = new double[data.Count];

                for (var i = 0; i < data.Count; i++)
                {
                    // remove one point from the overall set, calculate the function for the remaining values
                    results[i] = totalEstimate - sampleSizeMinusOne * _removedValueEstimatorFunction(data[i]);
                }

                var mean = results.Average();
                var standardDeviation = results.StandardDeviation();
                var zscore = -Normal.InvCDF(0, 1, (1 - _confidence) / 2);
                var error = zscore * standardDeviation / Math.Sqrt(data.Count);
                var range = new Range(mean - error, mean + error);

                return new ResamplerResult(mean, standardDeviation, _confidence, range, 1, data, results);
            }
        }

        private class MeanJacknife : IStatisticalResampler
        {
            private double _confidence;

            public MeanJacknife(double confidence)
            {
                _confidence = confidence;
            }

            public ResamplerResult Run(IList<double> data)
            {
                var mean = data.Average();
                var standardDeviation = data.StandardDeviation();
                var zscore = Normal.InvCDF(0, 1, (1 - _confidence) / 2);
                var error = Math.Abs(zscore * standardDeviation / Math.Sqrt(data.Count));
                var range = new Range(mean - error, mean + error);

                return new ResamplerResult(mean, standardDeviation, _confidence, range, 1, data, data);
            }
        }

        public interface IStatisticalResampler
        {
            ResamplerResult Run(IList<double> data);
        }

        /// <summary>
        /// Immutable result that GetCurrentError reads for Mean and the ConfidenceInterval bounds.
        /// The distributions are stored as the references passed in.
        /// </summary>
        public class ResamplerResult
        {
            public ResamplerResult(double mean, double standardDeviation, double confidence, Range confidenceInterval, double pValue, IEnumerable<double> originalDistribution, IEnumerable<double> resampledDistribution)
            {
                Mean = mean;
                StandardDeviation = standardDeviation;
                Confidence = confidence;
                ConfidenceInterval = confidenceInterval;
                PValue = pValue;
                OriginalDistribution = originalDistribution;
                ResampledDistribution = resampledDistribution;
            }

            public double Mean { get; private set; }
            public double StandardDeviation { get; private set; }
            public double Confidence { get; private set; }
            public Range ConfidenceInterval { get; private set; }
            public double PValue { get; private set; }
            public IEnumerable<double> OriginalDistribution { get; private set; }
            public IEnumerable<double> ResampledDistribution { get; private set; }
        }
    }
}
