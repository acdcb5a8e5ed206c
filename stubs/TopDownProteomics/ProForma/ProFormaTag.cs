// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>Descriptors placed on one residue (start == end) or on a range of residues (zero-based, inclusive).</summary>
    public class ProFormaTag
    {
        public ProFormaTag(int index, IList<ProFormaDescriptor> descriptors)
            : this(index, index, descriptors)
        {
        }

        public ProFormaTag(int zeroBasedStartIndex, int zeroBasedEndIndex, IList<ProFormaDescriptor> descriptors)
        {
            ZeroBasedStartIndex = zeroBasedStartIndex;
            ZeroBasedEndIndex = zeroBasedEndIndex;
            Descriptors = descriptors ?? new List<ProFormaDescriptor>();
        }

        public int ZeroBasedStartIndex { get; }
        public int ZeroBasedEndIndex { get; }
        public IList<ProFormaDescriptor> Descriptors { get; }
    }
}
