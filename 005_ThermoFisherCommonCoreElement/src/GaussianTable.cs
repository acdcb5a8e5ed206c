using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Weights of the charge states of a charge distribution.
    /// </summary>
    internal static class GaussianTable
    {
        /// <summary>
        /// Share of charge state electrons in a Gaussian distribution centred on charge whose
        /// standard deviation is half the width: 1 at the centre, 0.6065 one half-width away. A
        /// width of 0 gives 1.
        /// </summary>
        public static double GetChargeDistScale(int electrons, int charge, int chargeWidth)
        {
            if (chargeWidth <= 0)
            {
                return 1.0;
            }
            double sigma = chargeWidth / 2.0;
            double z = (electrons - charge) / sigma;
            return Math.Exp(-0.5 * z * z);
        }
    }
}
