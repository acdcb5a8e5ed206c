/*
 * Holds four proteoform-level flags, which are set once in the constructor and cannot change
 * afterwards; nothing here computes them.
 */
namespace TopDown.Search
{
    /// <summary>
    /// The proteoform-level flags of a hit, decoded from its flag score.
    /// </summary>
    public class ProteoformLevelClassifiers
    {
        /// <summary>
        /// The arguments fill the properties one to one in this order, so swapping two bool
        /// arguments still compiles but sets the wrong flags.
        /// </summary>
        public ProteoformLevelClassifiers(bool matchedFragmentCountIsTopRanked, bool ptmsLocalized, bool sequenceIdentified, bool geneIdentified)
        {
            MatchedFragmentCountIsTopRanked = matchedFragmentCountIsTopRanked;
            PTMsLocalized = ptmsLocalized;
            SequenceIdentified = sequenceIdentified;
            GeneIdentified = geneIdentified;
        }

        public bool MatchedFragmentCountIsTopRanked { get; }

        public bool PTMsLocalized { get; }

        public bool SequenceIdentified { get; }

        public bool GeneIdentified { get; }
    }
}
