// Stand-in for the instrument vendor's data SDK (Basics): charge-carrier adduct masses, written from its callers.
namespace ThermoFisher.CommonCore.Basics
{
    public static class Formula
    {
        /// <summary>Charge carriers.</summary>
        public enum AdductElement
        {
            H,
            Na,
            K,
            NH4
        }

        /// <summary>
        /// Mass of the singly charged carrier ion (the atom less one electron): H+ 1.007276, Na+ 22.989221,
        /// K+ 38.963158, NH4+ 18.033823.
        /// </summary>
        public static double AdductMass(AdductElement element)
        {
            switch (element)
            {
                case AdductElement.Na:
                    return 22.98976928 - ElectronMass;
                case AdductElement.K:
                    return 38.96370649 - ElectronMass;
                case AdductElement.NH4:
                    return 14.0030740048 + 4 * 1.00782503207 - ElectronMass;
                default:
                    return 1.00782503207 - ElectronMass;
            }
        }

        public const double ElectronMass = 0.00054857990946;
    }
}
