using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// A target together with what a search has found for it.
    /// </summary>
    public interface ITargetSearchContextNew
    {
        ITarget Target { get; }

        ITargetMatchInfo TargetMatchInfo { get; }

        IEnumerable<IHit> Hits { get; }

        /// <summary>
        /// The decoy hits, one collection per decoy trial.
        /// </summary>
        IEnumerable<IHit>[] DecoyHits { get; }

        /// <summary>
        /// decoyTrial is read only when isDecoy is true.
        /// </summary>
        void AddHit(IHit hit, bool isDecoy, int decoyTrial);

        bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial);
    }
}
