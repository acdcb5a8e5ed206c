/*
 * Summarizes the observed fragment masses once, as count, sum and sum of squares, so each
 * candidate's expected number of random matches can be computed without revisiting the list.
 * Calculate derives that lambda from the candidate's mass and residue count, then scores the match
 * count with a new PScore.
 */
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Scoring
{
    public class PScoreInternals
    {
        private int _fragmentCount;
        private double _fragmentMassSum;
        private double _fragmentMassSquaredSum;
        private ITolerance _fragmentTolerance;
        private double _fragmentToleranceValue;
        private int _totalCandidates;
        private bool _precalculatedTotalCandidates;
        public PScoreInternals(IEnumerable<double> fragments, ITolerance fragmentTolerance, int totalCandidates = 0)
        {
            _fragmentTolerance = fragmentTolerance;
            _totalCandidates = totalCandidates;
            //do the math for fragments and fragment tolerance once to simplify calculations later.
            _fragmentCount = 0;
            _fragmentMassSum = 0;
            _fragmentMassSquaredSum = 0;
            foreach (double fragmentMass in fragments)
            {
                _fragmentCount++;
                _fragmentMassSum += fragmentMass;
                _fragmentMassSquaredSum += fragmentMass * fragmentMass;
            }

            // Units other than Da are scaled by 1e-6, so a value of 10 becomes 1e-5.
            _fragmentToleranceValue = (fragmentTolerance.Unit == MassUnit.Da) ? (fragmentTolerance.Value) : (fragmentTolerance.Value * 1e-6);

            _precalculatedTotalCandidates = totalCandidates > 0;
        }

        public string Name => "p_score";

        public int TotalCandidates => _totalCandidates;

        public void IncrementTotalCandidates(int num)
        {

            if (!_precalculatedTotalCandidates)
                Interlocked.Add(ref _totalCandidates, num);
        }

        public double Calculate(int numMatchingFragments, bool isDeltaM, double candidateMass, int candidateLength)
        {
            // candidateLength must be positive, because this average residue mass is a divisor in
            // both lambda formulas.
            double avgCandidateResidueMass = candidateMass / candidateLength;

            double lambda;
            if (_fragmentTolerance.Unit == MassUnit.Da)
            {
                // Worked example: tolerance 0.02 Da, 10 fragments summing to 50000, candidate
                // length 100 and mass 11000 give an average residue mass of 110. Then lambda =
                // 0.04 * (1000 - 454.5 + 10) / 110, about 0.202.
                lambda = 2 * _fragmentToleranceValue * ((_fragmentCount * candidateLength) - (_fragmentMassSum / avgCandidateResidueMass) + _fragmentCount) / avgCandidateResidueMass;
            }
            else
            {
                lambda = 2 * _fragmentToleranceValue * (((candidateLength + 1) * _fragmentMassSum) - (_fragmentMassSquaredSum / avgCandidateResidueMass)) / avgCandidateResidueMass;
            }

            // The current candidate total is passed in, and PScore treats a positive total as
            // fixed.
            PScore pScore = new PScore(lambda, _fragmentCount, _totalCandidates);
            return pScore.Calculate(numMatchingFragments, isDeltaM);
        }
    }
}
