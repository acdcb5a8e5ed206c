/*
 * Collects value/probability pairs into bins of equal width in log10 of the value, merging pairs
 * that land in the same bin. Enumeration yields one pair per occupied bin.
 */
namespace TopDown.Scoring.Lambda
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Quadruple;
    using Tools;

    public class LogSpaceBinner : IEnumerable<ValueProbabilityPair>
    {
        private double _logBinSize;
        private IDictionary<int, ValueProbabilityPair> _binnedValues;

        public double LogBinSize => _logBinSize;

        public LogSpaceBinner(double logBinSize)
        {
            _binnedValues = new Dictionary<int, ValueProbabilityPair>();
            _logBinSize = logBinSize;
        }

        public void Add(Quad value, Quad probability)
        {
            // With a bin size of 0.01, the value 2 has log10 ≈ 0.301 and falls into key 30, as
            // does 2.01.
            int key = (int)Math.Floor(MathUtility.Log(value, 10) / _logBinSize);
            if (_binnedValues.ContainsKey(key))
            {
                ValueProbabilityPair pair = _binnedValues[key];

                Quad totalProbability = pair.Probability + probability;
                // A merged bin sums the probabilities and keeps the probability-weighted mean
                // value; (2.0, 0.1) and (2.01, 0.3) become (2.0075, 0.4).
                Quad averageValue = (pair.Value * pair.Probability + value * probability) / totalProbability;

                _binnedValues[key] = new ValueProbabilityPair(averageValue, totalProbability);
            }
            else
            {
                _binnedValues.Add(key, new ValueProbabilityPair(value, probability));
            }
        }

        public IEnumerator<ValueProbabilityPair> GetEnumerator()
        {
            return _binnedValues.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _binnedValues.Values.GetEnumerator();
        }
    }
}
