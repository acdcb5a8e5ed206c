/*
 * Bundles one candidate proteoform with the decoy candidates built for it and the target search
 * context it belongs to, as a get-only record; all three are stored as passed, without null
 * checks.
 */
namespace TopDown.Search
{
    public class CandidateTargetSearchContext : ICandidateTargetSearchContext
    {
        public CandidateTargetSearchContext(ICandidateProteoform candidateProteoform, ICandidateProteoform[] decoyCandidateProteoforms, ITargetSearchContextNew targetSearchContext)
        {
            this.CandidateProteoform = candidateProteoform;
            this.DecoyCandidateProteoforms = decoyCandidateProteoforms;
            this.TargetSearchContext = targetSearchContext;
        }

        public ICandidateProteoform CandidateProteoform { get; }

        public ICandidateProteoform[] DecoyCandidateProteoforms { get; }

        public ITargetSearchContextNew TargetSearchContext { get; }
    }
}
