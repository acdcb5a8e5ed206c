/*
 * Scores candidate charges by evaluating the normal density of every charge's slope model, then
 * scales the totals so the best charge scores 100. Charges scoring above 1 on that scale become
 * results. FindCharge over samples sums densities across all samples first. GenerateCCips instead
 * scores each ion on its own and turns every surviving charge into a charge-assigned ion carrying
 * a computed mass. Both index scores by Charge - 1, so the charge data must hold distinct charges
 * 1 to Count, as GaussianInterpolatedChargeData produces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using TopDown.Cadmium.ChargeAssignment;

namespace TopDown.Cadmium
{
    public class KDEBasedChargeFinder : IChargeFinder
    {
        private IChargeData _chargeData;

        public KDEBasedChargeFinder(IChargeData chargeData)
        {
            _chargeData = chargeData;
        }

        public IChargeFinderResultSet FindCharge(ICollection<double> slopeSamples)
        {
            double[] chargeProbs = new double[_chargeData.SingleChargeDatas.Count];
            foreach (var slope in slopeSamples)
            {
                Parallel.ForEach(_chargeData.SingleChargeDatas, singleChargeData =>
                {
                    double mean = singleChargeData.Mean;
                    double standardDeviation = singleChargeData.StandardDeviation;
                    Normal n = new Normal(mean, standardDeviation);
                    // Each charge's density is added into its own slot, so contributions from all
                    // samples accumulate per charge.
                    chargeProbs[singleChargeData.Charge - 1] += n.Density(slope);
                });
            }

            var maxProb = chargeProbs.Max();
            // Scores become percentages of the best charge. If every density is zero, this divides
            // by zero and every score is NaN, so no charge passes the test below and the fallback
            // result is returned.
            chargeProbs = chargeProbs.Select(x => x / maxProb * 100).ToArray();

            IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
            // The loop covers indices 1 to Length - 2, so only charges 2 to Count - 1 can be
            // reported.
            for (int i = 1; i < chargeProbs.Length - 1; i++)
            {
                if (chargeProbs[i] > 1)
                {
                    results.Add(new ChargeFinderResult(i + 1, chargeProbs[i]));
                }
            }

            if (results.Count != 0)
            {
                return new ChargeFinderResultSet(results);
            }

            // Charge 0 with score 1 stands for no charge found.
            results.Add(new ChargeFinderResult(0, 1));
            return new ChargeFinderResultSet(results);
        }

        public IChargeFinderResultSet FindCharge(double slope)
        {
            throw new System.NotImplementedException();
        }

        public IChargeAssignedIon[] GenerateCCips(IList<ISingleIon> singleIons)
        {
            ConcurrentBag<IChargeAssignedIon> CCips = new ConcurrentBag<IChargeAssignedIon>();

            Parallel.ForEach(singleIons, singleion =>
            {
                double[] chargeProbs = new double[_chargeData.SingleChargeDatas.Count];
                Parallel.ForEach(_chargeData.SingleChargeDatas, singleChargeData =>
                {
                    double mean = singleChargeData.Mean;
                    double standardDeviation = singleChargeData.StandardDeviation;
                    Normal n = new Normal(mean, standardDeviation);
                    chargeProbs[singleChargeData.Charge - 1] += n.Density(singleion.Slope);
                });

                var maxProb = chargeProbs.Max();
                chargeProbs = chargeProbs.Select(x => x / maxProb * 100).ToArray();

                IList<IChargeFinderResult> results = new List<IChargeFinderResult>();
                for (int i = 1; i < chargeProbs.Length - 1; i++)
                {
                    if (chargeProbs[i] > 1)
                    {
                        // The third value is the neutral mass from m/z and charge, subtracting
                        // 1.00728 per charge: m/z 1000.5 at charge 10 gives 9994.9272.
                        results.Add(new ChargeFinderResult(i + 1, chargeProbs[i],
                            singleion.Mz * (i + 1) - (1.00728 * (i + 1))));
                    }
                }

                // An ion yields one charge-assigned ion per passing charge, or none; there is no
                // fallback here, and the bag returns them in no fixed order.
                foreach (var result in results)
                {
                    CCips.Add(new WrappingChargeAssignedIon(singleion, result.Charge, result.Score, 0));
                }
            });

            return CCips.ToArray();
        }
    }
}
