using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// A target with the hits and the decoy hits found for it.
    /// </summary>
    public interface ITargetHitsPair
    {
        ITarget Target { get; }

        IEnumerable<IHit> Hits { get; }

        IEnumerable<IHit> DecoyHits { get; }
    }
}
