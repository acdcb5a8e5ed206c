/*
 * Derives a range of charge states from a central charge and a width, and reports its size, a
 * starting electron count and a step direction. Positive ranges are clamped to start at +1 and
 * count down from the top charge; negative ranges are clamped to end at -1 and count up from the
 * lowest; zero gives one state. Example: charge 2 with width 2 gives 4 states starting at 4,
 * direction -1.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
    internal class ChargeData
    {
        private readonly int _electrons;

        public int InitialElectrons { get { return _electrons; } }

        public int ElectronDirection { get; private set;}

        public int ChargeDistribution { get; private set; }

        public ChargeData(int charge, int chargeWidth)
        {
            var bChargePositive = charge > 0;

            var bChargeNegative = charge < 0;

            var chargeStart = charge - chargeWidth;
                var chargeEnd = charge + chargeWidth;

                if (bChargePositive)
                {
                    chargeStart = Math.Max(chargeStart, 1);
                    _electrons = chargeEnd;
                    ElectronDirection = -1;
                }
                else if (bChargeNegative)
                {
                    chargeEnd = Math.Min(chargeEnd, -1);
                    _electrons = chargeStart;
                    ElectronDirection = 1;
                }
                else
                {
                    _electrons = 0;
                    ElectronDirection = 0;
                    chargeEnd = 0;
                    chargeStart = 0;
                }

                ChargeDistribution = chargeEnd - chargeStart + 1;
        }
    }
}
