// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Linq;
using System.Text;

namespace TopDownProteomics.Chemistry
{
    /// <summary>Helpers on chemical formulas.</summary>
    public static class ChemistryUtility
    {
        /// <summary>
        /// Writes the formula in Hill order (C, then H, then the other symbols alphabetically), a
        /// count after every symbol that is not 1 ("C2H3NO", "H-1"). ChemicalFormula.ParseString reads it back.
        /// </summary>
        public static string GetChemicalFormulaString(this IChemicalFormula formula)
        {
            var elements = formula.GetElements().Where(x => x.Count != 0).ToList();
            bool hasCarbon = elements.Any(x => x.Entity.Symbol == "C");
            var ordered = elements
                .OrderBy(x => hasCarbon ? (x.Entity.Symbol == "C" ? 0 : x.Entity.Symbol == "H" ? 1 : 2) : 0)
                .ThenBy(x => x.Entity.Symbol, System.StringComparer.Ordinal)
                .ThenBy(x => x.Entity.GetMass(MassType.Monoisotopic));

            var sb = new StringBuilder();
            foreach (var e in ordered)
            {
                string count = e.Count == 1 ? "" : e.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
                sb.Append(e.Entity.Symbol).Append(count);
            }
            return sb.ToString();
        }

    }
}
