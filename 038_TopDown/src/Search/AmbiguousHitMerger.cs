namespace TopDown.Search;

public partial class AmbiguousHitMerger
{
    private partial class AmbiguousHit // helper class to represent each hash as an object
    {
        /// <summary>
        /// Holds one hash and every fully resolved placement it can stand for.
        /// </summary>
        public AmbiguousHit(string originalHash, string[] possibleHashes)
        {
            OriginalHash = originalHash;
            _possibleHashes = possibleHashes;
            _subHits = new List<AmbiguousHit>();
        }

        public string OriginalHash { get; }
        private string[] _possibleHashes;
        private IList<AmbiguousHit> _subHits;

        /// <summary>
        /// The number of resolved placements; a higher count means a more ambiguous hash.
        /// </summary>
        public int Count => _possibleHashes.Length;

        /// <summary>
        /// True when every placement of the other hash is also a placement of this one, so this
        /// hash can stand for a part of the other.
        /// </summary>
        public bool ShouldMergeInto(AmbiguousHit other)
        {
            return other._possibleHashes.All(h => _possibleHashes.Contains(h));
        }

        public void AddSubHit(AmbiguousHit ambiguousHit)
        {
            _subHits.Add(ambiguousHit);
        }

        /// <summary>
        /// Depth first, itself first; a hit merged into several parents can appear more than once,
        /// so callers remove duplicates.
        /// </summary>
        public IEnumerable<AmbiguousHit> GetAllContainedHits()
        {
            yield return this;
            foreach (var hit in _subHits)
            foreach (var subHit in hit.GetAllContainedHits())
                yield return subHit;
        }
    }

    public class MergedHits
    {
        public MergedHits(string leastAmbiguousHash, string[] hashes)
        {
            LeastAmbiguousHash = leastAmbiguousHash;
            Hashes = hashes;
        }

        public string LeastAmbiguousHash { get; }
        public string[] Hashes { get; }
    }

    /// <summary>
    /// Every more ambiguous hash is attached to each less ambiguous one it can merge into, and only
    /// hashes that merged into nothing are returned as roots with their contained hashes.
    /// </summary>
    public IEnumerable<MergedHits> MergeAmbiguousHits(ICollection<string> proformaIndexHashes)
    {
        // Ascending order lets the backward loop visit the most ambiguous hashes first, while they
        // still sit to the right of their candidates.
        var sortedByAmbiguityList = Parse(proformaIndexHashes).OrderBy(a => a.Count).ToList();

        for (int i = sortedByAmbiguityList.Count - 1; i >= 0; i--)
        {
            var ambiguousHit = sortedByAmbiguityList[i];
            bool wasMerged = false;
            //start with i-1 to ensure that only Hits with lower or equal ambiguity are chosen
            for (int j = i - 1; j >= 0; j--)
            {
                var mergeProcessor = sortedByAmbiguityList[j];
                if (!ambiguousHit.ShouldMergeInto(mergeProcessor))
                    continue;
                mergeProcessor.AddSubHit(ambiguousHit);
                wasMerged = true;
            }

            //if the hit was distributed, remove it from the list
            if (wasMerged)
                sortedByAmbiguityList.RemoveAt(i);
        }

        foreach (var ambiguousHit in sortedByAmbiguityList)
        {
            var possibleHits = ambiguousHit.GetAllContainedHits().Distinct();
            var mergedHits = new MergedHits(ambiguousHit.OriginalHash,
                possibleHits.Select(a => a.OriginalHash).ToArray());
            yield return mergedHits;
        }
    }


    /// <summary>
    /// Expands each hash into every combination of one locus per mod, e.g. "[A@1,2]|[B@3,4]" gives
    /// four placements.
    /// </summary>
    private IEnumerable<AmbiguousHit> Parse(IEnumerable<string> proformaIndexHashes)
    {
        foreach (var hash in proformaIndexHashes)
        {
            //unbox

            IList<string>
                unboxedHash = new List<string>() {""}; //if the hash is the empty string there is only one option
            foreach (var modStr in hash.Split('|'))
            {
                // Empty pieces come from an empty hash or stray separators and are skipped.
                if (modStr == "") continue;

                string[] modSplit = modStr.Split('@');
                string singleModStr = modSplit[0].Trim('[');
                // Any ^n suffix is cut off with the location list, so the count plays no part in
                // the expansion.
                string[] locSplit = modSplit[1].Trim(']').Split(',');

                IList<string> newUnboxedHash = new List<string>();
                //box each open locus
                foreach (var oldHash in unboxedHash)
                {
                    foreach (var loc in locSplit)
                    {
                        // Each placement string starts with "|" because the seed entry is the
                        // empty string.
                        newUnboxedHash.Add($"{oldHash}|[{singleModStr}@{loc}]");
                    }
                }

                unboxedHash = newUnboxedHash;
            }

            var ambiguousHit = new AmbiguousHit(hash, unboxedHash.ToArray());
            yield return ambiguousHit;
        }
    }


    public AmbiguousHitMerger()
    {
    }
}
