/*
 * Pairs a target with its hits and decoy hits. The sequences are stored as given, so a lazy
 * sequence is re-evaluated by each enumeration.
 */
using System.Collections.Generic;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.Results;

public class TargetHitsPair : ITargetHitsPair
{

    public TargetHitsPair(ITarget target, IEnumerable<IHit> hits, IEnumerable<IHit> decoyHits)
    {
        Target = target;
        Hits = hits;
        DecoyHits = decoyHits;
    }

    public ITarget Target { get; private set; }

    public IEnumerable<IHit> Hits { get;private set; }
    public IEnumerable<IHit> DecoyHits { get; private set; }
}
