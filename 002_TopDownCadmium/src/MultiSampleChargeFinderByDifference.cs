/*
 * Ranks charges by how close the average of the slope samples lies to each charge's mean slope,
 * without using the spread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;

namespace TopDown.Cadmium
{
    public class MultiSampleChargeFinderByDifference
    {
        private IChargeData _chargeData;

        public MultiSampleChargeFinderByDifference(IChargeData chargeData)
        {
            _chargeData = chargeData;
        }

        public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
        {
            var average = slopeSamples.Average();
            IDictionary<int, double> tests = new Dictionary<int, double>();
            foreach (var singleChargeData in _chargeData.SingleChargeDatas)
            {
                // The score is the negated absolute distance, so the nearest mean scores highest
                // and an exact match scores 0: an average of 400000 against means 360000 and
                // 409442 gives -40000 and -9442. Average throws on empty input, and Add throws on
                // a repeated charge.
                double result = -Math.Abs(singleChargeData.Mean - average);
                tests.Add(singleChargeData.Charge, result);
            }

            IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
            foreach (var test in tests)
            {
                results.Add(new ChargeFinderResult(test.Key, test.Value));
            }

            return new ChargeFinderResultSet(results);
        }
    }
}
