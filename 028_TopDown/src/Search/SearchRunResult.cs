/*
 * Collects FragmentCoverage hits in one collection, which the constructor creates and callers
 * cannot replace. AddHit and AddHits append to it, and HitCount reports its current size.
 */
using System.Collections.Generic;
using TopDown.Results;
using TopDown.Tools;
using System.Collections.ObjectModel;
namespace TopDown.Search
{
    public class SearchRunResult
    {
        public SearchRunResult()
        {
            Hits = new Collection<FragmentCoverage>();
        }

        public ICollection<FragmentCoverage> Hits { get; private set; }

        public int HitCount { get { return Hits.Count; } }

        public void AddHit(FragmentCoverage hit) { Hits.Add(hit); }

        public void AddHits(IEnumerable<FragmentCoverage> hits) { Hits.AddRange(hits); }
    }
}
