// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// One formula of a mixture and its share. A mixture is written as formulas joined by '+',
    /// each optionally led by its multiplier and a '*' or blank: "C6H12O6 + 0.5*C6H13O6".
    /// </summary>
    [Serializable]
    public class MixtureComponent
    {
        public string Formula { get; set; }

        public double Multiplier { get; set; } = 1.0;

        public static MixtureComponent[] GetMixtureComponents(string mixture)
        {
            var components = new List<MixtureComponent>();
            foreach (string raw in mixture.Split('+'))
            {
                string part = raw.Trim();
                if (part.Length == 0)
                {
                    continue;
                }
                double multiplier = 1.0;
                int split = part.IndexOfAny(new[] { '*', ' ' });
                if (split > 0 && double.TryParse(part.Substring(0, split), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    multiplier = value;
                    part = part.Substring(split + 1).Trim();
                }
                components.Add(new MixtureComponent { Formula = part, Multiplier = multiplier });
            }
            return components.ToArray();
        }
    }
}
