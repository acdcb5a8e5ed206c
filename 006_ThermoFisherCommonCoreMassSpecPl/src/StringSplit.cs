using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Breaks text into lines for headings.
    /// </summary>
    internal static class StringSplit
    {
        /// <summary>
        /// Splits text into lines of at most maxChars characters, breaking at spaces where it can
        /// (a word longer than a line is cut). Null or empty text gives an empty list.
        /// </summary>
        public static List<string> SplitString(string text, int maxChars)
        {
            List<string> lines = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return lines;
            }

            maxChars = Math.Max(1, maxChars);
            string rest = text.Trim();
            while (rest.Length > maxChars)
            {
                int cut = rest.LastIndexOf(' ', maxChars);
                if (cut <= 0)
                {
                    cut = maxChars;
                }

                lines.Add(rest.Substring(0, cut).TrimEnd());
                rest = rest.Substring(cut).TrimStart();
            }

            if (rest.Length > 0)
            {
                lines.Add(rest);
            }

            return lines;
        }
    }
}
