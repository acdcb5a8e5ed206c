/*
 * Scores possible cleavage sites in a protein sequence with a logistic-regression model.
 * NeuroPredMethod holds a fitted coefficient vector and covariance matrix. PredictSites pads the
 * sequence with 'x', slides a window of LeftWindow + RightWindow characters over it, and for each
 * K or R site that passes GetRules builds a 0/1 vector of motif matches. PredictProbabilities
 * turns that vector into a probability with confidence bounds, returned as NeuroPredCutSite
 * records. NeuroPred only holds a set of settings with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Collections;
using TopDown.Interfaces;

namespace TopDown.Digestion.Neuro
{
    /// <summary>
    /// One scored site: Index is its position in the unpadded sequence, the probabilities come from
    /// the logistic function, and Error is the prediction variance times the probability.
    /// </summary>
    public class NeuroPredCutSite : INeuroPredCutSite
    {
        public int Index { get; set; }
        public double Probability { get; set; }
        public double LowerProbability { get; set; }
        public double UpperProbability { get; set; }
        public double Error { get; set; }

        public NeuroPredCutSite(int index, double probability, double lowerProbability, double upperProbability, double error)
        {
            Index = index;
            Probability = probability;
            LowerProbability = lowerProbability;
            UpperProbability = upperProbability;
            Error = error;
        }
    }




    /// <summary>
    /// Settings with defaults 0.05, 0.2, 2, 2, true and false; nothing in this class reads them.
    /// </summary>
    public class NeuroPred
    {
        public double Alpha { get; set; } = 0.05;
        public double CutProb { get; set; } = 0.2;
        public int BeforeAa { get; set; } = 2;
        public int AfterAa { get; set; } = 2;
        public bool BasicOnly { get; set; } = true;
        public bool IgnoreRules { get; set; } = false;
        public NeuroPred()
        {
        }


    }


    public class NeuroPredMethod : INeuroPredMethod
    {
        /// <summary>
        /// Fitted coefficients; element 0 multiplies the constant 1 set in every feature vector,
        /// and each later element pairs with one FittedAminoAcid motif in order.
        /// </summary>
        private Vector<double> _fittedSol;
        /// <summary>
        /// Covariance of the coefficients, used for the variance of each linear prediction.
        /// </summary>
        private Matrix<double> _fittedCovb;

        public NeuroPredMethod(int id, string name, int leftWindow, int rightWindow,
            string[][] fittedAminoAcid, double[] fittedSol, double[,] fittedCovb)
        {
            Id = id;
            Name = name;
            LeftWindow = leftWindow;
            RightWindow = rightWindow;
            FittedAminoAcid = fittedAminoAcid;
            _fittedSol = new DenseVector(fittedSol);
            _fittedCovb = DenseMatrix.OfArray(fittedCovb);
        }

        public int Id { get; }
        public string Name { get; }

        public int LeftWindow { get; }

        public int RightWindow { get; }

        public string[][] FittedAminoAcid { get; }

        /// <summary>
        /// ToArray copies, so changing the returned array does not change the model.
        /// </summary>
        public double[] FittedSol
        {
            get
            {
                return _fittedSol.ToArray();
            }
        }


        public double[,] FittedCovb
        {
            get
            {
                return _fittedCovb.ToArray();
            }
        }

        /// <summary>
        /// Length of every feature vector; it must be at least FittedAminoAcid.Length + 1, or motif
        /// indexing runs past the vector.
        /// </summary>
        public int FittedSize
        {
            get
            {
                return _fittedSol.Count;
            }
        }

        public IEnumerable<INeuroPredCutSite> PredictSites(string fullSequence, int beforeAA, int afterAA, bool onlyBasic, bool ignoreRules, double zValue, double cutProb)
        {
            var predicted = new List<NeuroPredCutSite>();

            // The site sits at window index LeftWindow - 1, so LeftWindow - 1 pad characters on
            // the left let the first real residue reach that slot.
            int missedCleavage = LeftWindow - 1;

            string seq = string.Empty;
            seq = new string(Enumerable.Repeat('x', missedCleavage).ToArray()) + fullSequence + new string(Enumerable.Repeat('x', RightWindow).ToArray());


            int p1 = seq.Length - afterAA;
            int start = beforeAA;
            int end = start + LeftWindow + RightWindow;
            Vector<double> xMatrix;
            int matrixIndex = 0;

            // Bumped before use, so the first scored site gets index beforeAA, the same residue
            // the first window centres on.
            var offsetSite = beforeAA - 1;
            // The window starting at seq index start has its site at fullSequence index start.
            // With this end bound the scored residues run from beforeAA to n - 1 - afterAA; for n
            // = 10, beforeAA = 2 and afterAA = 2 that is indices 2 to 7.
            while (end <= p1)
            {
                string sequenceNearSite = seq.Substring(start, end - start);
                int siteResidueIndex = start + LeftWindow;

                // When siteResidueIndex is at least 4 the fragment puts the site at index 3 with
                // up to three residues either side, the layout GetRules reads; near the ends it is
                // shorter.
                int fragmentBegin = Math.Max(0, siteResidueIndex - 4);
                int fragmentEnd = Math.Min(7, seq.Length - fragmentBegin);
                string sequenceFragmentAroundSite = seq.Substring(fragmentBegin, fragmentEnd);

                // Advanced only after the window and fragment are cut, so the next pass looks one
                // residue further right.
                start = start + 1;
                end = end + 1;

                // 'x' here means padding, which is never scored.
                char siteResidue = sequenceNearSite[missedCleavage];


                // A fresh vector for each site; slot 0 is the intercept and motif slots start at
                // 0.
                xMatrix = new DenseVector(this.FittedSize);
                xMatrix[0] = 1;
                matrixIndex = 0;

                if (siteResidue != 'x')
                {
                    offsetSite++;
                    // generate vector of binaery for site
                    int rules = 0;
                    // GetRules reads fragment[3], so shorter fragments leave rules at 0 and the
                    // site is skipped.
                    if (sequenceFragmentAroundSite.Length > 3)
                    {
                        rules = GetRules(sequenceFragmentAroundSite, ignoreRules);
                    }

                    NeuroPredCutSite neuroPredCutSite = null;
                    if (rules > 0)
                    {
                        // Each motif owns the next slot and scores 1 only when every listed
                        // position matches; the first mismatch writes 0 and stops checking that
                        // motif.
                        foreach (string[] aaInFittedMotif in FittedAminoAcid)
                        {
                            matrixIndex = matrixIndex + 1;

                            foreach (string aaPosition in aaInFittedMotif)
                            {
                                int position;
                                // Each entry is a prefix character, one digit and a residue. With
                                // prefix 'P' and digit d the window index is LeftWindow - d, so P1
                                // is the site and P2 the residue before it; any other prefix gives
                                // LeftWindow - 1 + d, so digit 1 is the residue after the site.
                                if (aaPosition[0] == 'P')
                                {
                                    position = LeftWindow - int.Parse(aaPosition[1].ToString());
                                }
                                else
                                {
                                    position = LeftWindow - 1 + int.Parse(aaPosition[1].ToString());
                                }
                                if (aaPosition[2] == sequenceNearSite[position])
                                {
                                    xMatrix[matrixIndex] = 1;
                                }
                                else
                                {
                                    xMatrix[matrixIndex] = 0;
                                    break;
                                }
                            }
                        }

                        neuroPredCutSite = PredictProbabilities(xMatrix, zValue, offsetSite);

                        // Models named "Known Motif" zero a site's probability and bounds when its
                        // probability is under a fixed 0.20.
                        if (Name == "Known Motif" && neuroPredCutSite.Probability < 0.20)
                        {
                            neuroPredCutSite.Probability = 0;
                            neuroPredCutSite.LowerProbability = 0;
                            neuroPredCutSite.UpperProbability = 0;
                        }
                    }

                    // Sites with rules of 0 or -1 leave this null, so the result has no entry for
                    // them.
                    if (neuroPredCutSite != null)
                    {
                        predicted.Add(neuroPredCutSite);
                    }
                }
            }

            return predicted;
        }

        /// <summary>
        /// Returns 0 when fragment[3] is not K or R. It returns -1 when rules are enforced and a K
        /// or R sits one or three residues after the site with none one or three before; otherwise
        /// it returns 1. Example: "AAGKRLA" has R right after K and only G and A before, giving -1.
        /// </summary>
        private int GetRules(string fragment, bool ignoreRules)
        {
            int flankLengthSize = fragment.Length;
            char site = fragment[3];
            if (site == 'K' || site == 'R')
            {
                // n1 is the residue just before the site and n2 the one three before; p1 and p2
                // mirror them after. Missing positions read as 'x', which never counts as K or R.
                char n1 = flankLengthSize > 2 ? fragment[2] : 'x';
                char n2 = flankLengthSize > 1 ? fragment[0] : 'x';
                char p1 = flankLengthSize > 4 ? fragment[4] : 'x';
                char p2 = flankLengthSize > 6 ? fragment[6] : 'x';

                if (ignoreRules == false)
                {
                    if ((p1 == 'K' || p1 == 'R' || p2 == 'K' || p2 == 'R') && !(n1 == 'K' || n1 == 'R' || n2 == 'K' || n2 == 'R'))
                    {
                        return -1;
                    }
                    return 1;
                }
                return 1;
            }

            return 0; // invalid site!
        }

        /// <summary>
        /// Computes the linear predictor x·β and its variance xᵀΣx. The bounds are the predictor
        /// plus or minus zValue times the square root of that variance.
        /// </summary>
        private NeuroPredCutSite PredictProbabilities(Vector<double> xMatrix, double zValue, int siteIndex)
        {
            var linearPrediction = xMatrix.DotProduct(_fittedSol);
            var varianceOfPrediction = _fittedCovb.LeftMultiply(xMatrix).DotProduct(xMatrix);
            double low = linearPrediction - zValue * Math.Sqrt(varianceOfPrediction);
            double up = linearPrediction + zValue * Math.Sqrt(varianceOfPrediction);

            // Predictors below -50 are raised to -50, so no probability drops under 1/(1+e^50).
            if (linearPrediction < -50)
            {
                linearPrediction = -50;
            }
            if (low < -50)
            {
                low = -50;
            }
            if (up < -50)
            {
                up = -50;
            }

            // Example: x·β = 1.0, variance 0.25 and zValue 1.96 give bounds 0.02 and 1.98,
            // probability about 0.731, probability bounds about 0.505 and 0.879, and error 0.25 ×
            // 0.731 ≈ 0.183.
            double probability = 1 / (1 + Math.Exp(-1 * linearPrediction));
            double error = varianceOfPrediction * probability;
            double lowerProb = 1 / (1 + Math.Exp(-1 * low));
            double upperProb = 1 / (1 + Math.Exp(-1 * up));


            return new NeuroPredCutSite(siteIndex, probability, lowerProb, upperProb, error); ;


        }
    }
}
