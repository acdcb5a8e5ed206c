// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma
{
    /// <summary>One place of a tag group, with its localization weight (0 when none was given).</summary>
    public class ProFormaMembershipDescriptor
    {
        public ProFormaMembershipDescriptor(int zeroBasedStartIndex, int zeroBasedEndIndex, double weight = 0.0)
        {
            ZeroBasedStartIndex = zeroBasedStartIndex;
            ZeroBasedEndIndex = zeroBasedEndIndex;
            Weight = weight;
        }

        public int ZeroBasedStartIndex { get; }
        public int ZeroBasedEndIndex { get; }
        public double Weight { get; }
    }
}
