/*
 * Pairs a chemical proteoform with an optional name and UniProt ID; the proteoform is fixed when
 * the object is built, while the name and ID can still be set later.
 */
using TopDown.Proteomics;

namespace TopDown.IO.TDValidate;

public class TDValidateChemicalProteoformInfo
{
    public TDValidateChemicalProteoformInfo(IChemicalProteoform proteoform)
    {
        Proteoform = proteoform;
    }

    /// <summary>
    /// Chains to the one-argument constructor, so the proteoform is assigned before the name and
    /// ID.
    /// </summary>
    public TDValidateChemicalProteoformInfo(IChemicalProteoform proteoform, string name, string uniProtID)
        : this(proteoform)
    {
        Name = name;
        UniProtID = uniProtID;
    }

    // Chemical proteoform
    public IChemicalProteoform Proteoform { get; }

    // Name
    public string Name { get; set; }

    // UniProt ID
    public string UniProtID { get; set; }
}
