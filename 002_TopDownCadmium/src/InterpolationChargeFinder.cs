/*
 * Maps a single slope to one charge by reading a piecewise-linear curve through known slope and
 * charge pairs and rounding the result.
 */
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;

namespace TopDown.Cadmium
{
    public class InterpolationChargeFinder : IChargeFinder
    {
        private IInterpolation _interpolation;

        public InterpolationChargeFinder(IInterpolation interpolation)
        {
            _interpolation = interpolation;
        }

        public static InterpolationChargeFinder CreateDefault()
        {
            // The default curve passes through six fixed slope and charge pairs, listed in
            // matching order with the slopes ascending.
            IList<double> slopes = new double[]
            {
                360197.9489,
                409442.2851,
                931777.0805,
                1585685.721,
                1599962.748,
                1678906.724
            };
            IList<double> charges = new double[]
            {
                8,
                9,
                20,
                37,
                38,
                39
            };

            return CreateLinear(slopes, charges);
        }

        public static InterpolationChargeFinder CreateLinear(IEnumerable<double> slopes, IEnumerable<double> charges)
        {
            return new InterpolationChargeFinder(Interpolate.Linear(slopes, charges));
        }

        public IChargeFinderResultSet FindCharge(double slope)
        {
            // The interpolated charge is rounded with Math.Round, which rounds halves to even: a
            // slope midway between the first two default points gives 8.5 and becomes 8. The score
            // is always 0, and exactly one result is returned.
            IChargeFinderResult result = new ChargeFinderResult((int) Math.Round(_interpolation.Interpolate(slope)), 0);
            return new ChargeFinderResultSet(new IChargeFinderResult[] {result});
        }

        public IChargeFinderResultSet FindCharge(ICollection<double> slopes)
        {
            throw new System.NotImplementedException();
        }
    }
}
