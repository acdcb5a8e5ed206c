// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>The method text file: each instrument's part opens with a line "Instrument: name".</summary>
    internal static class InstrumentMethodText
    {
        private const string Opening = "Instrument: ";

        public static string Join(IEnumerable<MethodEntry> methods)
        {
            var sb = new StringBuilder();
            foreach (var m in methods)
            {
                sb.Append(Opening).Append(m.Name).Append('\n');
                sb.Append(m.Text);
                if (!m.Text.EndsWith("\n")) sb.Append('\n');
            }
            return sb.ToString();
        }

        public static List<KeyValuePair<string, string>> Split(string text)
        {
            var result = new List<KeyValuePair<string, string>>();
            var lines = text.Replace("\r\n", "\n").Split('\n');
            if (!lines.Any(l => l.StartsWith(Opening)))
            {
                result.Add(new KeyValuePair<string, string>(null, text));
                return result;
            }
            string name = null;
            var body = new StringBuilder();
            foreach (var line in lines)
            {
                if (line.StartsWith(Opening))
                {
                    if (name != null) result.Add(new KeyValuePair<string, string>(name, body.ToString()));
                    name = line.Substring(Opening.Length);
                    body.Clear();
                }
                else if (name != null)
                {
                    body.Append(line).Append('\n');
                }
            }
            if (name != null) result.Add(new KeyValuePair<string, string>(name, body.ToString().TrimEnd('\n') + "\n"));
            return result;
        }
    }
}
