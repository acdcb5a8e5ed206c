// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma
{
    /// <summary>The controlled vocabulary a descriptor comes from.</summary>
    public enum ProFormaEvidenceType
    {
        None,
        Observed,
        Unimod,
        PsiMod,
        Resid,
        XlMod,
        Gno
    }
}
