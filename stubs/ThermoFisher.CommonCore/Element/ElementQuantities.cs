// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// An element with its occurrence limits, read from lines such as "C 0 100" or "[13]C 0 2".
    /// </summary>
    public class ElementQuantities : IElementQuantities
    {
        public string Mnemonic { get; set; }

        public int NominalMass { get; set; }

        public double MinOccurrence { get; set; }

        public double MaxOccurrence { get; set; }

        public bool IsRelative { get; set; }

        /// <summary>
        /// Reads one element per line: symbol (optionally led by "[nominal mass]"), lowest and
        /// highest count. relative marks the limits as mass percentages; defaultNominalMass is
        /// given to lines without a nominal mass (0: the element's most abundant isotope).
        /// Throws FormatException for a line that does not read.
        /// </summary>
        public static List<IElementQuantities> ParseElementQuantities(string[] lines, bool relative, double defaultNominalMass)
        {
            var result = new List<IElementQuantities>();
            foreach (string raw in lines)
            {
                if (string.IsNullOrWhiteSpace(raw))
                {
                    continue;
                }
                string[] parts = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                {
                    throw new FormatException("Expected 'element low high': " + raw);
                }
                string symbol = parts[0];
                int nominal = (int)defaultNominalMass;
                if (symbol.StartsWith("["))
                {
                    int close = symbol.IndexOf(']');
                    if (close < 0)
                    {
                        throw new FormatException("Missing ']' in " + raw);
                    }
                    nominal = int.Parse(symbol.Substring(1, close - 1), CultureInfo.InvariantCulture);
                    symbol = symbol.Substring(close + 1);
                }
                result.Add(new ElementQuantities
                {
                    Mnemonic = symbol,
                    NominalMass = nominal,
                    MinOccurrence = double.Parse(parts[1], CultureInfo.InvariantCulture),
                    MaxOccurrence = double.Parse(parts[2], CultureInfo.InvariantCulture),
                    IsRelative = relative
                });
            }
            return result;
        }
    }
}
