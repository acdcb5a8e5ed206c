// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): a mass in daltons, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public struct MassValue
    {
        public static readonly MassValue Empty = new MassValue(0.0);

        public MassValue(double mass) : this()
        {
            Mass = mass;
        }

        public double Mass { get; set; }

        public bool IsEmpty { get { return Mass == 0.0; } }

        /// <summary>The mass in unified atomic mass units (the same number as daltons).</summary>
        public double MassInU { get { return Mass; } }

        /// <summary>Reads "1234.5" or "1234.5 Da".</summary>
        public static MassValue Parse(string text)
        {
            var number = text.Trim();
            if (number.EndsWith("Da", StringComparison.OrdinalIgnoreCase))
                number = number.Substring(0, number.Length - 2).Trim();
            return new MassValue(double.Parse(number, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return Mass.ToString(System.Globalization.CultureInfo.InvariantCulture) + " Da";
        }
    }
}
