/*
 * Parsing runs in two passes. Accumulate uses the recursive ParseGroup to turn text into per-key
 * counts, where a key is a symbol or an isotope-prefixed symbol such as "[13]C". It merges them,
 * scaled by a multiplier, into one ordered count list shared by the formula and the adduct.
 * CreateLink then looks each key up in the table and chains the links into an ElementList numbered
 * in chain order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ThermoFisher.CommonCore.Element;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Reads a chemical formula into an element list. A formula is a run of element symbols
    /// (looked up in the table, the longest match first) each followed by an optional count;
    /// "[13]C" names a single isotope, brackets "( )" group with a count after them, blanks and
    /// '.' are ignored: "C6H12O6", "CH3(CH2)4CH3", "[13]C2 C4H12O6". Repeated elements are added
    /// up and kept in order of first appearance. An unknown symbol or a bad character gives null.
    /// </summary>
    public class FormulaParser
    {
        private readonly IElementTable _table;

        public FormulaParser(IElementTable table)
        {
            _table = table;
        }

        public ElementList DevelopElementStructuresFromString(string formula)
        {
            return DevelopElementStructuresFromString(formula, string.Empty, 0, 0, false);
        }

        /// <summary>
        /// Reads formula and adds adductLimit copies of the adduct formula. electrons is the
        /// electron count of the ion; the electrons' mass is applied by the caller, so it does not
        /// change the element list. With quantitiesOnly the list carries counts only and no
        /// isotopes (the formula is still checked against the table).
        /// </summary>
        public ElementList DevelopElementStructuresFromString(string formula, string adduct, int electrons, int adductLimit, bool quantitiesOnly)
        {
            // counts holds keys in order of first appearance across formula and adduct. order maps
            // each key to its slot in counts, so later additions merge instead of duplicating.
            var counts = new List<KeyValuePair<string, int>>();
            var order = new Dictionary<string, int>();
            if (!Accumulate(formula ?? string.Empty, 1, counts, order))
            {
                return null;
            }
            // Adduct counts are scaled by adductLimit: adduct "Na" with adductLimit 2 adds Na2.
            // When the limit is 0 or less the adduct is neither added nor checked.
            if (!string.IsNullOrWhiteSpace(adduct) && adductLimit > 0)
            {
                if (!Accumulate(adduct, adductLimit, counts, order))
                {
                    return null;
                }
            }

            ElementList first = null;
            ElementList last = null;
            int index = 0;
            foreach (var pair in counts)
            {
                // Counts can be zero or negative because ReadCount accepts a minus sign.
                // "C6H12O6H-12" leaves H at 0, and H is dropped from the list.
                if (pair.Value <= 0)
                {
                    continue;
                }
                ElementList link = CreateLink(pair.Key, pair.Value, index, quantitiesOnly);
                if (link == null)
                {
                    // Any key that fails, such as an isotope the table lacks, makes the whole
                    // result null.
                    return null;
                }
                index++;
                if (first == null)
                {
                    first = link;
                }
                else
                {
                    last.Next = link;
                }
                last = link;
            }
            return first;
        }

        private ElementList CreateLink(string key, int quantity, int index, bool quantitiesOnly)
        {
            int nominal = 0;
            string symbol = key;
            // For "[13]C" close is 3, so nominal is 13 and symbol is "C". A plain key has no ']'
            // and keeps nominal 0.
            int close = key.IndexOf(']');
            if (close > 0)
            {
                nominal = int.Parse(key.Substring(1, close - 1), CultureInfo.InvariantCulture);
                symbol = key.Substring(close + 1);
            }
            ElementIsotopes isotopes = _table.FindIsotopes(symbol);
            if (isotopes == null)
            {
                return null;
            }
            double[] weights = isotopes.Weights;
            double[] abundances = isotopes.Abundances;
            // The first isotope's mass rounded to the nearest integer, e.g. 12.0 gives 12. It
            // serves as the nominal mass of the unlabelled element.
            int reference = (int)(weights[0] + 0.5);
            if (quantitiesOnly)
            {
                return new ElementList(symbol, nominal == 0 ? reference : nominal, quantity, new double[0], new double[0], index);
            }
            if (nominal == 0)
            {
                return new ElementList(symbol, reference, quantity, weights, abundances, index);
            }
            // The requested isotope is the one whose rounded mass equals the bracketed number: for
            // [13]C, 13.0033548378 rounds to 13 and matches.
            for (int i = 0; i < weights.Length; i++)
            {
                if ((int)(weights[i] + 0.5) == nominal)
                {
                    // The single isotope gets abundance 1, and _realIsotopes[0] keeps its position
                    // in the table's isotope arrays.
                    var link = new ElementList(symbol, nominal, quantity, new[] { weights[i] }, new[] { 1.0 }, index);
                    link._realIsotopes[0] = i;
                    // Naming the reference isotope itself, as in "[12]C", does not mark the
                    // element as labelled.
                    link.Labelled = nominal != reference;
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// The whole text must be used up. At top level ParseGroup stops at an unmatched ')', so
        /// "C)" leaves position short of the end and fails.
        /// </summary>
        private bool Accumulate(string text, int multiplier, List<KeyValuePair<string, int>> counts, Dictionary<string, int> order)
        {
            int position = 0;
            var group = new Dictionary<string, int>();
            var groupOrder = new List<string>();
            if (!ParseGroup(text, ref position, group, groupOrder) || position != text.Length)
            {
                return false;
            }
            foreach (string key in groupOrder)
            {
                int add = group[key] * multiplier;
                if (order.TryGetValue(key, out int slot))
                {
                    counts[slot] = new KeyValuePair<string, int>(key, counts[slot].Value + add);
                }
                else
                {
                    order[key] = counts.Count;
                    counts.Add(new KeyValuePair<string, int>(key, add));
                }
            }
            return true;
        }

        /// <summary>
        /// Returns at a ')' without consuming it, leaving the caller to check for it. At the end of
        /// text it also returns true, which the caller treats as a missing ')' when one was
        /// expected.
        /// </summary>
        private bool ParseGroup(string text, ref int position, Dictionary<string, int> group, List<string> groupOrder)
        {
            while (position < text.Length)
            {
                char c = text[position];
                if (c == ' ' || c == '.' || c == '\t')
                {
                    position++;
                    continue;
                }
                if (c == ')')
                {
                    return true;
                }
                if (c == '(')
                {
                    position++;
                    var inner = new Dictionary<string, int>();
                    var innerOrder = new List<string>();
                    // An unclosed '(' reaches the end of text inside the recursive call, so
                    // position >= text.Length and the parse fails.
                    if (!ParseGroup(text, ref position, inner, innerOrder) || position >= text.Length || text[position] != ')')
                    {
                        return false;
                    }
                    position++;
                    // The inner counts are multiplied by the number after ')': "(CH2)4" gives C4
                    // H8, and no number means 1.
                    int groupCount = ReadCount(text, ref position);
                    foreach (string key in innerOrder)
                    {
                        Add(group, groupOrder, key, inner[key] * groupCount);
                    }
                    continue;
                }
                string prefix = string.Empty;
                if (c == '[')
                {
                    int close = text.IndexOf(']', position);
                    if (close < 0 || !int.TryParse(text.Substring(position + 1, close - position - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int nominal))
                    {
                        return false;
                    }
                    // The prefix is rebuilt from the parsed number, so "[013]C" and "[13]C" share
                    // one key and add up.
                    prefix = "[" + nominal.ToString(CultureInfo.InvariantCulture) + "]";
                    position = close + 1;
                }
                string symbol = ReadSymbol(text, ref position);
                if (symbol == null)
                {
                    return false;
                }
                // A count may follow an isotope symbol too: "[13]C2" gives key "[13]C" with count
                // 2.
                int count = ReadCount(text, ref position);
                Add(group, groupOrder, prefix + symbol, count);
            }
            return true;
        }

        private string ReadSymbol(string text, ref int position)
        {
            // A symbol must start with an upper-case letter; a digit, '-' or lower-case letter
            // here gives null.
            if (position >= text.Length || !char.IsUpper(text[position]))
            {
                return null;
            }
            int end = position + 1;
            while (end < text.Length && char.IsLower(text[end]))
            {
                end++;
            }
            // The longest symbol the table knows wins: "Co" is cobalt when the table has it,
            // otherwise C followed by something else fails at the lower-case letter.
            for (int length = end - position; length >= 1; length--)
            {
                string candidate = text.Substring(position, length);
                if (_table.FindIsotopes(candidate) != null)
                {
                    position += length;
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads an optional '-' then digits, and no digits gives 1. A lone '-' is put back and
        /// also gives 1, so the next pass sees '-' and ReadSymbol fails. Digits beyond the int
        /// range make int.Parse throw OverflowException.
        /// </summary>
        private static int ReadCount(string text, ref int position)
        {
            int start = position;
            if (position < text.Length && text[position] == '-')
            {
                position++;
            }
            while (position < text.Length && char.IsDigit(text[position]))
            {
                position++;
            }
            string digits = text.Substring(start, position - start);
            if (digits.Length == 0)
            {
                return 1;
            }
            if (digits == "-")
            {
                position = start;
                return 1;
            }
            return int.Parse(digits, CultureInfo.InvariantCulture);
        }

        private static void Add(Dictionary<string, int> group, List<string> groupOrder, string key, int count)
        {
            if (group.ContainsKey(key))
            {
                group[key] += count;
            }
            else
            {
                group[key] = count;
                groupOrder.Add(key);
            }
        }
    }
}
