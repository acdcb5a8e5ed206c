// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma.Validation
{
    /// <summary>A resolved modification taken from a controlled vocabulary, with its accession (e.g. "UNIMOD:35").</summary>
    public interface IProteoformOntologyDelta : IProteoformMassDelta
    {
        ProFormaEvidenceType EvidenceType { get; }
        string Id { get; }
        string Name { get; }
    }
}
