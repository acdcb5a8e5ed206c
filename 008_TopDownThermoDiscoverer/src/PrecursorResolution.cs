/*
 * Two precursor resolution choices, each with a display name.
 */
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    public enum PrecursorResolution
    {
        [DisplayName("High")]
        High = 0,

        [DisplayName("Low")]
        Low = 1,
    }
}
