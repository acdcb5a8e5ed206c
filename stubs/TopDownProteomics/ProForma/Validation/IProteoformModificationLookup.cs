// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma.Validation
{
    /// <summary>Resolves ProForma descriptors to modifications for the descriptors it claims.</summary>
    public interface IProteoformModificationLookup
    {
        bool CanHandleDescriptor(IProFormaDescriptor descriptor);
        IProteoformMassDelta GetModification(IProFormaDescriptor descriptor);
    }
}
