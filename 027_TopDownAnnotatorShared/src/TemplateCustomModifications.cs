using TopDown.Biochemistry;
using TopDownProteomics.Biochemistry;
using System.Collections.Generic;
using TopDown.Proteomics;
using TopDownProteomics.Basic;
using TopDownProteomics.Chemistry;
using TopDownProteomics.IO.Uniprot;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Proteomics.Digestion;
using TopDownProteomics.Proforma;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Template class to create custom modifications (mods that are otherwise not found in Unimod, PSI-MOD, or XLMOD)
    /// </summary>
    public class TemplateCustomModifications
    {
        /// <summary>
        /// Each entry describes one modification; the collection may be null when nothing has been
        /// set.
        /// </summary>
        public ICollection<TemplateCustomModification> templateCustomModifications { get; set; }

    }



    /// <summary>
    /// Template class to describe a custom modification (modification that are otherwise not found in Unimod, PSI-MOD, or XLMOD)
    /// </summary>
    public class TemplateCustomModification
    {
        public string ModificationSet { get; set; }

        public string Name { get; set; }

        public string Formula { get; set; }

        /// <summary>
        /// Nullable so a formula-only modification can leave the mass unset rather than report
        /// zero.
        /// </summary>
        public double? Mass { get; set; }

        /// <summary>
        /// Residue symbols are single characters, so only one-letter residue codes can be listed
        /// here.
        /// </summary>
        public ICollection<char> AllowedResidueSymbols { get; set; }
    }
}
