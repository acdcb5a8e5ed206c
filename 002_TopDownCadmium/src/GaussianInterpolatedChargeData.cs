/*
 * Completes a set of per-charge Gaussian slope models so that every charge from 1 to a given
 * maximum has an entry. Calibrated charges are kept as they are, and the gaps are filled by linear
 * interpolation of mean and standard deviation across charge.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using TopDown.Tools;

namespace TopDown.Cadmium
{
    public class GaussianInterpolatedChargeData : IChargeData
    {
        public IList<ISingleChargeData> SingleChargeDatas { get; private set; }

        private IChargeData _original;

        public static GaussianInterpolatedChargeData InterpolateMissingCharges(IChargeData original, int maxCharge)
        {
            // The result holds exactly maxCharge entries in charge order, so charge i sits at
            // index i - 1; calibrated charges above maxCharge are dropped.
            IList<ISingleChargeData> newSingleChargeDatas = new List<ISingleChargeData>(maxCharge);
            
            // A point at charge 0 with zero mean and zero spread anchors the low end, so charges
            // below the first calibrated one scale down toward it: if charge 8 is the first with
            // mean 360000, charge 4 gets mean 180000 and half of charge 8's standard deviation.
            var xs = Enumerable.Concat(new[] {0.0},
                    original.SingleChargeDatas.Select(s => (double) s.Charge))
                .ToList();
            var meanYs = Enumerable.Concat(new[] {0.0},
                    original.SingleChargeDatas.Select(s => s.Mean))
                .ToList();
            var standardDeviationYs = Enumerable.Concat(new[] {0.0},
                    original.SingleChargeDatas.Select(s => s.StandardDeviation))
                .ToList();
            var meanInterpolation = Interpolate.Linear(xs, meanYs);
            // The spread curve also gets a zero point at maxCharge + 1, so standard deviations for
            // uncalibrated charges above the last calibrated one shrink toward zero there.
            var stdInterpolation = Interpolate.Linear(
                xs.Concat(new[] {(double) (maxCharge + 1)}),
                standardDeviationYs.Concat(new[] {0.0}));
            for (int i = 1; i <= maxCharge; i++)
            {
                // SingleOrDefault throws if two calibrated entries share a charge.
                var singleChargeData = original.SingleChargeDatas.SingleOrDefault(s => s.Charge == i);
                if (singleChargeData != null)
                {
                    newSingleChargeDatas.Add(singleChargeData);
                }
                else
                {
                    var meanI = meanInterpolation.Interpolate(i);
                    var stdI = stdInterpolation.Interpolate(i);
                    newSingleChargeDatas.Add(new GaussianSingleChargeEmpiricalData(i, meanI, stdI));
                }
            }
            
            return new GaussianInterpolatedChargeData()
            {
                SingleChargeDatas = newSingleChargeDatas
            };
        }
    }
}
