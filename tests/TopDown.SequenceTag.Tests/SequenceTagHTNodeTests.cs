using TopDown.BasicSearch.HighThroughput;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using Xunit;
using static TopDown.SequenceTag.Tests.SequenceTagSearchTests;

namespace TopDown.SequenceTag.Tests;

/// <summary>
/// The sequence-tag node of the high-throughput tree: tags from each target's fragments, searched
/// against the candidates, send the target to the success or the fail node.
/// </summary>
public class SequenceTagHTNodeTests
{
    /// <summary>
    /// A target whose fragment spectrum holds the given neutral masses.
    /// </summary>
    private static Target MakeTarget(int id, IEnumerable<INeutralMassSummary> fragments)
    {
        var target = new Target(1000) { Id = id };
        target.CreateAndAddMapping(new Spectrum(1), new NeutralMass(10000, 1e6));
        var ms2 = new Spectrum(2) { FragmentationMethodId = "HCD" };
        foreach (var fragment in fragments)
            target.CreateAndAddMapping(ms2, fragment);
        return target;
    }

    [Fact]
    public void Process_SendsTargetsWhoseTagsHitACandidateToSuccess_AndTheRestToFail()
    {
        var success = new CollectingNode();
        var fail = new CollectingNode();
        var node = new SequenceTagHTNode(Compiler(), new SearchTarget(), Candidates((7, "GSAKWETMHYKR"), (8, "GSAKAAAAAAKR")),
            Core, new AminoAcids(), new SequenceTagScoreHTCondition(5), success, fail);
        var tagged = MakeTarget(1, Ladder("WETMHY", 300.0));
        // masses no residue joins: no tags, so no hits
        var untagged = MakeTarget(2, new[] { 300.0, 555.5, 812.25 }.Select(m => (INeutralMassSummary)new NeutralMass(m, 1000)));
        var progress = new List<int>();
        var logic = new HighThroughputLogic();
        logic.ProgressUpdated += (_, e) => progress.Add(e.Progress);

        logic.Run(new[] { tagged, untagged }, "file.raw", node);

        Assert.Equal(new[] { 1 }, success.Seen.Keys);
        Assert.Equal(new[] { 2 }, fail.Seen.Keys);
        // each target's history records this node with its hits, best first
        var processed = Assert.Single(success.Seen[1].ProcessedNodes);
        Assert.Same(node, processed.Node);
        Assert.Equal(7, ((SequenceTagHit)processed.SequenceTagHits.First()).MatchingGeneId);
        Assert.Empty(Assert.Single(fail.Seen[2].ProcessedNodes).SequenceTagHits);
        Assert.Equal("WETMHY", node.GetTags(success.Seen[1]).First().SequenceString);
        Assert.Empty(node.GetTags(fail.Seen[2]));
        Assert.Equal(100, progress.Last());
    }

    /// <summary>
    /// A leaf of the tree that keeps the histories it is given.
    /// </summary>
    private class CollectingNode : IHighThroughputNode, INotifyProgressUpdated
    {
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
}
