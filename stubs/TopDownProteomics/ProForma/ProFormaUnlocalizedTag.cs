// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>A modification present Count times at unknown places ("[Phospho]^2?").</summary>
    public class ProFormaUnlocalizedTag
    {
        public ProFormaUnlocalizedTag(int count, IList<ProFormaDescriptor> descriptors)
        {
            Count = count;
            Descriptors = descriptors ?? new List<ProFormaDescriptor>();
        }

        public int Count { get; }
        public IList<ProFormaDescriptor> Descriptors { get; }
    }
}
