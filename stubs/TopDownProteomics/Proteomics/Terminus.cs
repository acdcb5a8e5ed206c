// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Proteomics
{
    /// <summary>The amino (N) or carboxyl (C) end of a chain.</summary>
    public enum Terminus
    {
        N,
        C
    }
}
