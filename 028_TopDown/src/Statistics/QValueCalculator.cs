using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Statistics
{
    /// <summary>
    /// Turns a hit score (higher is better, e.g. -log10 of a P-score) into the probability that a
    /// hit at least that good is correct, from the scores of the forward and the decoy hits of a
    /// run: one minus the share of decoys among the hits at or above the score.
    /// </summary>
    public class QValueCalculator
    {
        private readonly double[] _forwardScores;
        private readonly double[] _decoyScores;

        public QValueCalculator(IEnumerable<double> forwardScores, IEnumerable<double> decoyScores)
        {
            _forwardScores = forwardScores.OrderBy(s => s).ToArray();
            _decoyScores = decoyScores.OrderBy(s => s).ToArray();
        }

        public double PostProb(double score)
        {
            int forward = CountAtLeast(_forwardScores, score);
            int decoy = CountAtLeast(_decoyScores, score);
            // With no forward hit at or above the score every hit there is taken as false.
            if (forward == 0)
                return 0;
            return 1 - Math.Min(1.0, (double)decoy / forward);
        }

        private static int CountAtLeast(double[] sortedScores, double score)
        {
            int index = Array.BinarySearch(sortedScores, score);
            if (index < 0)
                index = ~index;
            else
                while (index > 0 && sortedScores[index - 1] == score) index--;
            return sortedScores.Length - index;
        }
    }
}
