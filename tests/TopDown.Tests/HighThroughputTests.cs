/*
 * Builds small high-throughput trees from a target filter, two search nodes and collecting leaves,
 * feeds hand-made targets through HighThroughputLogic.Run, and checks where each target ends up.
 * The searches are replaced by a runner that returns fixed hits per target id. The leaves record
 * the histories they receive, so the assertions read each target's route from those records.
 * Further tests check that every leaf condition fails on an empty search result while its negation
 * passes, and which targets the filter keeps by fragment count and mass.
 */
using TopDown.BasicSearch.HighThroughput;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// The high-throughput decision tree (028): a target filter, a search node and its conditions send
/// each target down the branch its hits call for.
/// </summary>
public class HighThroughputTests
{
    /// <summary>
    /// A target with one precursor and the given number of fragments.
    /// </summary>
    private static Target MakeTarget(int id, double precursorMass, int fragments)
    {
        // Mass ids are id × 100 + 1 for the precursor and id × 100 + 10 + i for the fragments, so
        // targets never share an id while each has fewer than 90 fragments. All fragments share
        // one level-2 HCD spectrum.
        var target = new Target(precursorMass / 10) { Id = id };
        target.CreateAndAddMapping(new SpectrumSummary(1, null), new Mass(id * 100 + 1, precursorMass));
        var ms2 = new SpectrumSummary(2, "HCD");
        for (int i = 0; i < fragments; i++)
            target.CreateAndAddMapping(ms2, new Mass(id * 100 + 10 + i, 500 + i));
        return target;
    }

    /// <summary>
    /// A hit scored as the search algorithms score it.
    /// </summary>
    private static Hit MakeHit(double pScore, double eValue, double cScore)
    {
        // Only the three scores read by the conditions are set; both constructor arguments are
        // left null.
        var hit = new Hit(null, null) { ProbabilityScore = pScore, ExpectedValueScore = eValue, CScore = cScore };
        return hit;
    }

    [Fact]
    public void HighThroughputLogic_Run_SendsEachTargetToTheNodeItsHitsCallFor()
    {
        // Target 1: one strong hit. Target 2: three weak hits. Target 3: no hits. Target 4: too few fragments.
        var hitsByTarget = new Dictionary<int, Hit[]>
        {
            [1] = new[] { MakeHit(1e-12, 1e-9, 40) },
            [2] = new[] { MakeHit(1e-2, 10, 1), MakeHit(1e-3, 5, 2), MakeHit(0.1, 50, 0) },
            [3] = new Hit[0],
        };
        var runner = new FixedResultsSearchRunner(hitsByTarget);
        var good = new CollectingNode("good");
        var many = new CollectingNode("many weak hits");
        var rest = new CollectingNode("rest");
        // Good: best P-score at most 1e-5, best E-value at most 1e-4, and no C-score below 3.
        var isGood = new AndHTCondition(new AndHTCondition(new PScoreHTCondition(1e-5), new EValueHTCondition(1e-4)), new CScoreHTCondition(3));
        // Matches three or more hits, or fewer than one.
        var isMany = new OrHTCondition(new NumHitsHTCondition(3), new NotHTCondition(new NumHitsHTCondition(1)));
        var secondSearch = new SearchHTNode(runner, SearchParameters.GetDefaultSearchParameters(), new SearchTarget(), "second", isMany, many, rest);
        var firstSearch = new SearchHTNode(runner, SearchParameters.GetDefaultSearchParameters(), new SearchTarget(), "first", isGood, good, secondSearch);
        // The arguments follow TargetFilterHTNode_KeepsTargetsWithinTheFragmentAndMassLimits: at
        // least 5 fragments and at least 1000 Da. The -1 maximum lets the ten-fragment targets
        // through, as the searched ids 1 to 3 show, while target 4 with two fragments is dropped
        // before any search.
        var root = new TargetFilterHTNode(5, -1, 1000, MassType.Monoisotopic, firstSearch);
        var logic = new HighThroughputLogic();
        var progress = new List<int>();
        logic.ProgressUpdated += (_, e) => progress.Add(e.Progress);

        logic.Run(new[] { MakeTarget(1, 5000, 10), MakeTarget(2, 6000, 10), MakeTarget(3, 7000, 10), MakeTarget(4, 8000, 2) }, "file.raw", root);

        // Target 1 meets all three limits: P 1e-12, E 1e-9 and C 40. Target 2's best P-score,
        // 1e-3, is above 1e-5, so it goes to the second search, where its three hits satisfy
        // NumHits(3).
        Assert.Equal(new[] { 1 }, good.Seen.Keys);
        // Target 3 has no hits: Not(NumHits >= 1) sends it with the many-hit target.
        Assert.Equal(new[] { 2, 3 }, many.Seen.Keys.OrderBy(k => k));
        Assert.Empty(rest.Seen);
        // Target 2 went through both searches; each recorded its coverages in the history.
        Assert.Equal(2, many.Seen[2].ProcessedNodes.Count());
        Assert.Equal("file.raw", many.Seen[2].File);
        // Targets 2 and 3 are searched twice, once per search node, hence the Distinct.
        Assert.Equal(new[] { 1, 2, 3 }, runner.Searched.OrderBy(k => k).Distinct());
        Assert.Equal(100, progress.Last());
    }

    [Fact]
    public void Conditions_OnAnEmptyResultOnlyNotPasses()
    {
        var pair = new TargetFragmentCoveragesPair(new Target(), new List<FragmentCoverage>());

        Assert.False(new PScoreHTCondition(1).Evaluate(pair));
        Assert.False(new EValueHTCondition(1e9).Evaluate(pair));
        Assert.False(new CScoreHTCondition(-1).Evaluate(pair));
        // Even a zero hit count fails on an empty result, so its negation passes; the thresholds
        // here are loose enough that any real score would meet them.
        Assert.False(new NumHitsHTCondition(0).Evaluate(pair));
        Assert.True(new NotHTCondition(new NumHitsHTCondition(0)).Evaluate(pair));

        // A coverage that holds no hits passes no score condition either.
        var noHits = new TargetFragmentCoveragesPair(new Target(), new List<FragmentCoverage> { new FragmentCoverage() });
        Assert.False(new PScoreHTCondition(1).Evaluate(noHits));
        Assert.False(new EValueHTCondition(1e9).Evaluate(noHits));
        Assert.False(new CScoreHTCondition(-1).Evaluate(noHits));
    }

    [Fact]
    public void TargetFilterHTNode_KeepsTargetsWithinTheFragmentAndMassLimits()
    {
        var next = new CollectingNode("next");
        var filter = new TargetFilterHTNode(3, 8, 6000, MassType.Monoisotopic, next);
        // Only target 1 has 3 to 8 fragments and at least 6000 Da: target 2 has too few fragments,
        // target 3 too many and target 4 too little mass.
        var targets = new[] { MakeTarget(1, 7000, 5), MakeTarget(2, 7000, 2), MakeTarget(3, 7000, 9), MakeTarget(4, 5000, 5) };

        filter.Process(targets.ToDictionary(t => t.Id, t => (ITargetHistory)new TargetHistory(t, "f", new List<IProcessedNode>())));

        Assert.Equal(new[] { 1 }, next.Seen.Keys);
    }

    private class Mass : INeutralMassSummary
    {
        public Mass(int id, double mass)
        {
            Id = id;
            Value = mass;
        }

        private double Value { get; }
        public int Id { get; }
        /// <summary>
        /// C# does not allow a member to share its class's name, so Mass is exposed only through an
        /// explicit interface implementation backed by Value.
        /// </summary>
        double INeutralMassSummary.Mass => Value;
        public double Intensity => 100;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public INeutralMassSummary Clone() => new Mass(0, Value);
    }

    private class SpectrumSummary : ISpectrumSummary
    {
        public SpectrumSummary(int level, string method)
        {
            Level = level;
            FragmentationMethodId = method;
        }

        /// <summary>
        /// Id is the level, so every MS2 summary reports id 2.
        /// </summary>
        public int Id => Level;
        public int Level { get; }
        public string FragmentationMethodId { get; }
        public InstrumentData.DetectionType DetectionType => default;
        public ICollection<IScanHeaderSummary> ScanHeaders => new List<IScanHeaderSummary>();
    }

    /// <summary>
    /// A leaf of the tree that keeps the histories it is given.
    /// </summary>
    private class CollectingNode : IHighThroughputNode, INotifyProgressUpdated
    {
        public CollectingNode(string name) => Name = name;

        public string Name { get; }
        public IDictionary<int, ITargetHistory> Seen { get; } = new Dictionary<int, ITargetHistory>();
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        public void Process(IDictionary<int, ITargetHistory> targetHistories)
        {
            foreach (var pair in targetHistories)
                Seen.Add(pair.Key, pair.Value);
            ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(1, 1));
        }

        public IEnumerable<IHighThroughputNode> GetDescendants() => Enumerable.Empty<IHighThroughputNode>();
    }

    /// <summary>
    /// A search whose hits per target are fixed by the test.
    /// </summary>
    private class FixedResultsSearchRunner : ISearchRunner
    {
        private readonly IDictionary<int, Hit[]> _hits;

        public FixedResultsSearchRunner(IDictionary<int, Hit[]> hits) => _hits = hits;

        public List<int> Searched { get; } = new List<int>();
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        /// This is an iterator, so targets are recorded and progress is raised only as the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<TargetFragmentCoveragesPair> RunSearch(IEnumerable<Target> targets)
        {
            foreach (var target in targets)
            {
                Searched.Add(target.Id);
                // Every hit gets its own coverage for the target. A target id with no entry in
                // _hits throws, which is why target 4 must never reach a search.
                var coverages = _hits[target.Id].Select(h =>
                {
                    var coverage = new FragmentCoverage(target);
                    coverage.Hits.Add(h);
                    return coverage;
                }).ToList();
                ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(Searched.Count, Searched.Count));
                yield return new TargetFragmentCoveragesPair(target, coverages);
            }
        }
    }
}
