/*
 * Charge-carrying ion choices, each shown to users with its mass in the display name.
 */
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    public enum  ChargeCarrier
    {
        [DisplayName("H+ (1.00727663)")]
        HPlus = 0,

        [DisplayName("2H+ (2.013553)")]
        TwoHPlus = 1,

        [DisplayName("Na+ (22.9892213)")]
        NaPlus = 2
    }
}
