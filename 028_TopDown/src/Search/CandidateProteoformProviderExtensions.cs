using System.Collections.Generic;
using System.Linq;

namespace TopDown.Search
{
    /// <summary>
    /// What the older search runner asks of a candidate provider: its candidates each paired with
    /// a decoy, and how many candidates it gives.
    /// </summary>
    public static class CandidateProteoformProviderExtensions
    {
        /// <summary>
        /// Each candidate with a shuffled decoy of itself (made when first asked for).
        /// </summary>
        public static IEnumerable<ICandidateProteoformForwardDecoyPair> GetCandidateProteoforms(this ICandidateProteoformProvider provider, ICoreInformationProvider coreInformationProvider)
        {
            var decoyFactory = new ShuffleCandidateProteoformFactory();
            return provider.GetCandidates().Select(c => (ICandidateProteoformForwardDecoyPair)new CandidateProteoformForwardDecoyPair(c, decoyFactory, coreInformationProvider));
        }

        /// <summary>
        /// Enumerates the candidates once to count them.
        /// </summary>
        public static int GetProteoformsSearchedCount(this ICandidateProteoformProvider provider)
        {
            return provider.GetCandidates().Count();
        }

        public static int GetNumProteoformsInDatabase(this ICandidateProteoformProvider provider)
        {
            return provider.GetProteoformsSearchedCount();
        }
    }
}
