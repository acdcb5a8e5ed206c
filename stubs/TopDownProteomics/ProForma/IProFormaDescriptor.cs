// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma
{
    /// <summary>One piece of information about a modification.</summary>
    public interface IProFormaDescriptor
    {
        ProFormaKey Key { get; }
        ProFormaEvidenceType EvidenceType { get; }
        string Value { get; }
    }
}
