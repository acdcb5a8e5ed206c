/*
 * Tests the average of several slope samples against each charge's normal slope model and scores
 * every charge with a two-sided tail probability of that average. One overload takes raw samples
 * and returns unnormalized scores; the other takes a precomputed average and count and normalizes
 * the scores by their total. FindRequiredNumberSamples estimates how many samples are needed from
 * each charge's spread relative to the distance to its neighbouring means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;

namespace TopDown.Cadmium
{
    public class MultiSampleChargeFinder
    {
        private IChargeData _chargeData;

        public MultiSampleChargeFinder(IChargeData chargeData)
        {
            _chargeData = chargeData;
        }

        public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
        {
            // Average throws on an empty collection.
            var average = slopeSamples.Average();
            var samplesSqrt = Math.Sqrt(slopeSamples.Count);
            var sum = 0.0;
            IDictionary<int, double> tests = new Dictionary<int, double>();
            foreach (var singleChargeData in _chargeData.SingleChargeDatas)
            {
                double mean = singleChargeData.Mean;
                var sigHatN = singleChargeData.StandardDeviation / samplesSqrt;
                // The negated distance over the charge's standard deviation feeds a two-sided
                // p-value in (0, 1], equal to 1 when the average hits the mean; a distance of two
                // deviations gives about 0.046.
                double normalizedZ = -Math.Abs(average - mean) / (singleChargeData.StandardDeviation);
                double results = 2 * Normal.CDF(0, 1, normalizedZ);
                // Dictionary.Add throws if two entries share a charge.
                tests.Add(singleChargeData.Charge, results);
                sum += results;
            }

            IList<IChargeFinderResult> results2 = new List<IChargeFinderResult>();
            foreach (var test in tests)
            {
                results2.Add(new ChargeFinderResult(test.Key, test.Value));
            }

            return new ChargeFinderResultSet(results2);
        }

        public IChargeFinderResultSet FindCharge(double average, int count)
        {
            var samplesSqrt = Math.Sqrt(count);
            var sum = 0.0;
            IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
            foreach (var singleChargeData in _chargeData.SingleChargeDatas)
            {
                double mean = singleChargeData.Mean;
                var sigHatN = singleChargeData.StandardDeviation / samplesSqrt;
                double normalizedZ = -Math.Abs(average - mean) / (singleChargeData.StandardDeviation);
                double result = 2 * Normal.CDF(0, 1, normalizedZ);
                results.Add(new ChargeFinderResult(singleChargeData.Charge, result));
                // The running total is passed to NormalizeScoreToSum on every result below. The
                // cast there holds because every result in the list was created here as a
                // ChargeFinderResult.
                sum += result;
            }

            // normalize
            foreach (var result in results)
            {
                ((result as ChargeFinderResult)).NormalizeScoreToSum(sum);
            }

            return new ChargeFinderResultSet(results);
        }

        public int FindRequiredNumberSamples()
        {
            int min1 = 0;
            // Neighbours are taken by list position, so the list is expected in charge order. The
            // first and last entries have only one neighbour, and a single entry has none, which
            // leaves the gap infinite and the result 0.
            for (int i = 0; i < _chargeData.SingleChargeDatas.Count; i++)
            {
                double mean = _chargeData.SingleChargeDatas[i].Mean;
                double mid = _chargeData.SingleChargeDatas[i].StandardDeviation;

                double m1 = double.PositiveInfinity;
                if (i > 0)
                {
                    m1 = mean - _chargeData.SingleChargeDatas[i - 1].Mean;
                }

                double m2 = double.PositiveInfinity;
                if (i < _chargeData.SingleChargeDatas.Count - 1)
                {
                    m2 = _chargeData.SingleChargeDatas[i + 1].Mean - mean;
                }

                double gap = Math.Min(m1, m2);
                // The squared ratio of spread to nearest gap is rounded up, and the largest over
                // all charges is kept: deviation 30000 with a gap of 10000 needs 9 samples, while
                // deviation 50000 with a gap of 100000 needs 1.
                double min = Math.Pow(mid / gap, 2);
                if (min > min1)
                {
                    min1 = (int) Math.Ceiling(min);
                }
            }

            return min1;
        }
    }
}
