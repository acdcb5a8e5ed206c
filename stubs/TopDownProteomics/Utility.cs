// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;

namespace TopDownProteomics
{
    /// <summary>
    /// Mass and m/z conversions. The charge carrier is the mass each unit of charge adds
    /// (a proton, 1.007276466 Da, by default). A negative charge removes carriers:
    /// mass = mz * |z| - z * carrier and mz = (mass + z * carrier) / |z|.
    /// </summary>
    public static class Utility
    {
        /// <summary>Mass of a proton in Da.</summary>
        public const double Proton = 1.007276466;

        public static double ConvertMzToMass(double mz, int charge, double chargeCarrier = Proton)
        {
            if (charge == 0)
                throw new ArgumentException("Charge cannot be zero.", nameof(charge));
            return mz * Math.Abs(charge) - charge * chargeCarrier;
        }

        /// <summary>positiveCharge false treats the charge as negative (protons removed).</summary>
        public static double ConvertMzToMass(double mz, int charge, bool positiveCharge)
        {
            int z = positiveCharge ? Math.Abs(charge) : -Math.Abs(charge);
            return ConvertMzToMass(mz, z, Proton);
        }

        public static double ConvertMassToMz(double mass, int charge, double chargeCarrier = Proton)
        {
            if (charge == 0)
                throw new ArgumentException("Charge cannot be zero.", nameof(charge));
            return (mass + charge * chargeCarrier) / Math.Abs(charge);
        }

        public static double ConvertMassToMz(double mass, int charge, bool positiveCharge)
        {
            int z = positiveCharge ? Math.Abs(charge) : -Math.Abs(charge);
            return ConvertMassToMz(mass, z, Proton);
        }
    }
}
