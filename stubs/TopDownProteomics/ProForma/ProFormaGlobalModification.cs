// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>A modification on every listed residue ("<[Carbamidomethyl]@C>"); no targets for an isotope label ("<13C>").</summary>
    public class ProFormaGlobalModification
    {
        public ProFormaGlobalModification(IList<ProFormaDescriptor> descriptors, ICollection<char>? targetAminoAcids)
        {
            Descriptors = descriptors ?? new List<ProFormaDescriptor>();
            TargetAminoAcids = targetAminoAcids;
        }

        public IList<ProFormaDescriptor> Descriptors { get; }
        public ICollection<char>? TargetAminoAcids { get; }
    }
}
