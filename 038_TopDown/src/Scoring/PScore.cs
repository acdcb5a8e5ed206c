/*
 * Gives the chance of at least k fragment matches arising at random, as the upper tail of a
 * Poisson distribution with mean lambda. It turns that chance into an E-value by multiplying by
 * the number of candidates searched. Lambda is either passed in directly or derived from ion
 * count, fragment tolerance and fragment count. The candidate total is either fixed at
 * construction or accumulated through IncrementTotalCandidates, which must finish before
 * CalculateEValue reads it. Delta-M searches double lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quadruple;
using TopDown.MassSpectrometry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Scoring
    {
    public class PScore
        {
        /// <summary>
        /// Extra factor that CalculateEValue applies when the biomarker flag is set.
        /// </summary>
        private const double _biomarkerCorrection = 1000;
        private readonly double _lambda;
        private readonly bool _precalculatedTotalCandidates;
        private readonly int _totalFragments;
        /// <summary>
        /// Not readonly: IncrementTotalCandidates changes it when the constructor was given no
        /// positive total.
        /// </summary>
        private int _totalCandidates;
        private readonly bool _deltaM;

        public PScore(int totalFragments, double maxFragmentTolerance, int ionCount, int totalCandidates = 0)
            {
            _totalFragments = totalFragments;
            // Worked example: 2 ion types, tolerance 0.1 and 100 fragments give 2 * 2 * 0.1 /
            // 111.1 * 100, about 0.36.
            _lambda = ionCount * 2 * maxFragmentTolerance / 111.1 * totalFragments;
            _totalCandidates = totalCandidates;
            // A positive total freezes the count, while 0 lets it be accumulated.
            _precalculatedTotalCandidates = totalCandidates > 0;
            }

        /// <summary>
        /// As above; deltaM marks a delta-M search, whose rate Calculate(int) doubles.
        /// </summary>
        public PScore(int totalFragments, double maxFragmentTolerance, int ionCount, bool deltaM, int totalCandidates)
            : this(totalFragments, maxFragmentTolerance, ionCount, totalCandidates)
            {
            _deltaM = deltaM;
            }

        /// <summary>
        /// Takes lambda as given; PScoreInternals uses this constructor after deriving lambda per
        /// candidate. _deltaM stays false here, so Calculate(int) does not double lambda.
        /// </summary>
        public PScore(double lambda, int totalFragments, int totalCandidates)
            {
            _lambda = lambda;
            _totalFragments = totalFragments;
            _totalCandidates = totalCandidates;
            _precalculatedTotalCandidates = totalCandidates > 0;
            }

        public string Name => "p_score";

        public double Lambda => _lambda;

        public bool PrecalculatedTotalCandidates => _precalculatedTotalCandidates;

        public double BiomarkerCorrection => _biomarkerCorrection;

        public int TotalCandidates => _totalCandidates;

        private static List<Range> GetMatchRanges(ICollection<double> fragments, IEnumerable<IIonType> ionTypes,
            Terminus terminus, MassType fragmentMassType, Tolerance fragmentTolerance)
            {
            IList<Range> noiseRanges = fragments.Select(f => fragmentTolerance.MassRangeFromObservedMass(f)).ToList();

            noiseRanges = Range.Merge(noiseRanges).ToList();

            var matchRanges = new List<Range>();

            foreach (IIonType ionType in ionTypes.Where(i => i.Terminus == terminus))
                {
                double dm = ionType.GetMass(fragmentMassType);

                foreach (Range noiseRange in noiseRanges)
                    {
                    var matchRange = new Range(noiseRange.Min - dm, noiseRange.Max - dm);
                    matchRanges.Add(matchRange);
                    }
                }

            return matchRanges;
            }

        public void IncrementTotalCandidates(int num)
            {
            // Interlocked.Add keeps concurrent increments from being lost.
            if (!_precalculatedTotalCandidates)
                Interlocked.Add(ref _totalCandidates, num);
            }

        public void IncrementTotalCandidates()
            {
            IncrementTotalCandidates(1);
            }

        /// <summary>
        /// For the search this P-score was made for (delta M or not).
        /// </summary>
        public double Calculate(int numMatchingFragments)
            {
            return Calculate(numMatchingFragments, _deltaM);
            }

        public double Calculate(int numMatchingFragments, bool isDeltaM)
            {
            // Doubling lambda raises the expected number of random matches, and with it the
            // p-score.
            if (isDeltaM)
                return CalculateAux(numMatchingFragments, _lambda * 2);
            return CalculateAux(numMatchingFragments, _lambda);
            }

        public Quad CalculatePScoreAsQuad(int numMatchingFragments, bool isDeltaM)
            {
            if (isDeltaM)
                return CalculatePScoreAsQuadAux(numMatchingFragments, _lambda * 2);
            return CalculatePScoreAsQuadAux(numMatchingFragments, _lambda);
            }

        private double CalculateAux(int numMatchingFragments, double lambda)
            {
            // Seeing at least zero matches is certain, so the probability is 1.
            if (numMatchingFragments == 0)
                {
                return 1;
                }

            // Computes e^-lambda times the sum of lambda^i / i! for i from k to k + 99. The first
            // loop builds lambda^(k-1) / (k-1)!, and the second extends it one term at a time.
            // With lambda 0.36 and k 1, the terms 0.36, 0.0648, and so on sum to about 0.433.
            // Multiplied by 0.698, that gives about 0.302, which equals 1 - e^-0.36.
            double first = Math.Exp(-lambda);
            var bigterms = new double[100];
            double next = 1;
            double sum;
            double product;
            for (int i = 1; i < numMatchingFragments; i++)
                {
                next *= (lambda / i);
                }

            for (int i = numMatchingFragments;
                i < 100 + numMatchingFragments;
                i++)
                {
                next *= (lambda / i);
                bigterms[i - numMatchingFragments] = next;
                }

            sum = 0;

            // Adds from the last term down, so the later terms, which shrink once i exceeds
            // lambda, are summed before the large leading ones.
            for (int i = 99; i >= 0; i--)
                {
                sum = sum + bigterms[i];
                }

            product = sum * first;

            if (product < 0)
                {
                return 0;
                }
            return product;


            }

        /// <summary>
        /// Same truncated Poisson tail as CalculateAux, with the terms, sum and product held as
        /// Quad instead of double.
        /// </summary>
        private Quad CalculatePScoreAsQuadAux(int numMatchingFragments, double lambda)
            {
            if (numMatchingFragments == 0)
                {
                return 1;
                }

            Quad first = Math.Exp(-lambda);
            var bigterms = new Quad[100];
            Quad next = 1;
            Quad sum;
            Quad product;
            for (int i = 1; i < numMatchingFragments; i++)
                {
                next *= (lambda / i);
                }

            for (int i = numMatchingFragments; i < 100 + numMatchingFragments; i++)
                {
                next *= (lambda / i);
                bigterms[i - numMatchingFragments] = next;
                }

            sum = 0;

            for (int i = 99; i >= 0; i--)
                {
                sum = sum + bigterms[i];
                }

            product = sum * first;

            if (product < 0)
                {
                return 0;
                }
            return product;
            }

        /// <summary>
        ///     EValue given a pScore.
        /// </summary>
        public double CalculateEValue(double pScore, bool biomarker)
            {
            // Worked example: a p-score of 1e-5 with 2000 candidates gives 0.02, or 20 with the
            // biomarker flag. With no candidates counted, the result is 0.
            pScore *= _totalCandidates;

            if (biomarker)
                {
                pScore *= _biomarkerCorrection;
                }

            return pScore;
            }

        /// <summary>
        /// One-shot helper: the ion count is PTMs + 2, and the candidate total of 1 marks the count
        /// as fixed.
        /// </summary>
        public static double Calculate(int totalFragments, int numMatchingFragments, double fragmentTolerance,
            int PTMs, bool deltaM = false)
            {
            var calculator = new PScore(totalFragments, fragmentTolerance, PTMs + 2, 1);
            return calculator.Calculate(numMatchingFragments, deltaM);
            }
        }
    }
