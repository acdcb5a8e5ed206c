#region

using System;
using System.Globalization;

#endregion

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// One entry of the UniProt controlled vocabulary of post-translational modifications
    /// (ptmlist): its identifier (the name used in feature descriptions) and its RESID and
    /// PSI-MOD cross-references.
    /// </summary>
    public class UniprotPostTranslationalModification
    {
        #region properties

        /// <summary>
        /// The ID line, e.g. "N-acetylalanine".
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The RESID cross-reference, e.g. "AA0041".
        /// </summary>
        public string Resid { get; set; }

        /// <summary>
        /// The PSI-MOD cross-reference, e.g. "MOD:00050".
        /// </summary>
        public string PsiMod { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// The number of the PSI-MOD cross-reference: "MOD:00050" gives 50.
        /// </summary>
        public int GetPsiModInt()
        {
            string number = PsiMod.StartsWith("MOD:", StringComparison.OrdinalIgnoreCase) ? PsiMod.Substring(4) : PsiMod;

            return int.Parse(number, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
