// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma
{
    /// <summary>What a descriptor's value is: a name, an accession, a mass, a formula, a glycan or free text.</summary>
    public enum ProFormaKey
    {
        None,
        Name,
        Identifier,
        Mass,
        Formula,
        Glycan,
        Info
    }
}
