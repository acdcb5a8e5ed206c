/*
 * Builds a formula string from the residue sums and hands it, with the adduct, to a FormulaParser
 * over the given element table, so the list carries that table's isotopes. The sequence is added
 * up column by column into C, H, N, O and S totals. Water is added for the free termini when
 * asked. The totals are then written as text such as "C5H10N2O3" and parsed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Turns a peptide sequence in one-letter code into the element list of its formula: the sum
    /// of the residues, plus H2O for the termini when addWater is set. Blanks are ignored; an
    /// unknown letter gives null.
    /// </summary>
    public class AminoAcidParser : IPeptideParser
    {
        /// <summary>
        /// Column i of each row pairs with Symbols[i] and totals[i]. Lookups use the upper-cased
        /// letter, so lower-case input matches too.
        /// </summary>
        private static readonly Dictionary<char, int[]> Residues = new Dictionary<char, int[]>
        {
            // C, H, N, O, S of each residue (amino acid less water)
            { 'G', new[] { 2, 3, 1, 1, 0 } },
            { 'A', new[] { 3, 5, 1, 1, 0 } },
            { 'S', new[] { 3, 5, 1, 2, 0 } },
            { 'P', new[] { 5, 7, 1, 1, 0 } },
            { 'V', new[] { 5, 9, 1, 1, 0 } },
            { 'T', new[] { 4, 7, 1, 2, 0 } },
            { 'C', new[] { 3, 5, 1, 1, 1 } },
            { 'L', new[] { 6, 11, 1, 1, 0 } },
            { 'I', new[] { 6, 11, 1, 1, 0 } },
            { 'N', new[] { 4, 6, 2, 2, 0 } },
            { 'D', new[] { 4, 5, 1, 3, 0 } },
            { 'Q', new[] { 5, 8, 2, 2, 0 } },
            { 'K', new[] { 6, 12, 2, 1, 0 } },
            { 'E', new[] { 5, 7, 1, 3, 0 } },
            { 'M', new[] { 5, 9, 1, 1, 1 } },
            { 'H', new[] { 6, 7, 3, 1, 0 } },
            { 'F', new[] { 9, 9, 1, 1, 0 } },
            { 'R', new[] { 6, 12, 4, 1, 0 } },
            { 'Y', new[] { 9, 9, 1, 2, 0 } },
            { 'W', new[] { 11, 10, 2, 1, 0 } }
        };

        private static readonly string[] Symbols = { "C", "H", "N", "O", "S" };

        private readonly FormulaParser _formulaParser;

        public AminoAcidParser(IElementTable elements)
        {
            _formulaParser = new FormulaParser(elements);
        }

        public ElementList ParsePeptide(string sequence, string adduct, int electrons, int adductLimit, bool addWater)
        {
            var totals = new int[5];
            // A null sequence counts as empty. An empty sequence with addWater gives "H2O";
            // without it the text is empty, so the list holds only the adduct, or is null when
            // there is none.
            foreach (char c in sequence ?? string.Empty)
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (!Residues.TryGetValue(char.ToUpperInvariant(c), out int[] residue))
                {
                    // One unknown letter rejects the whole sequence, even after valid residues.
                    return null;
                }
                for (int i = 0; i < 5; i++)
                {
                    totals[i] += residue[i];
                }
            }
            // Worked example: "GA" sums to C5 H8 N2 O2, and the water makes it C5H10N2O3.
            if (addWater)
            {
                totals[1] += 2;
                totals[3] += 1;
            }
            var formula = new StringBuilder();
            for (int i = 0; i < 5; i++)
            {
                // Zero totals are left out, so a peptide with no C or M gets no S in its formula.
                if (totals[i] > 0)
                {
                    formula.Append(Symbols[i]).Append(totals[i]);
                }
            }
            // quantitiesOnly is false, so the list carries isotopes; electrons and adductLimit
            // pass through unchanged.
            return _formulaParser.DevelopElementStructuresFromString(formula.ToString(), adduct, electrons, adductLimit, false);
        }
    }
}
