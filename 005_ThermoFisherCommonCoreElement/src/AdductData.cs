using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// How many adduct groups an ion of this many charges (electrons) may carry: AdductLimit to
    /// MaxAdductLimit. At concentration One (a trace) no adduct is added; at Hundred every charge
    /// carries one adduct; Low and High allow 0 to one per charge, weighted by the caller.
    /// </summary>
    internal class AdductData
    {
        public AdductData(bool concentrationOne, bool concentrationHundred, int electrons)
        {
            int charges = Math.Abs(electrons);
            if (concentrationOne)
            {
                AdductLimit = 0;
                MaxAdductLimit = 0;
            }
            else if (concentrationHundred)
            {
                AdductLimit = charges;
                MaxAdductLimit = charges;
            }
            else
            {
                AdductLimit = 0;
                MaxAdductLimit = charges;
            }
        }

        public int AdductLimit { get; }

        public int MaxAdductLimit { get; }
    }
}
