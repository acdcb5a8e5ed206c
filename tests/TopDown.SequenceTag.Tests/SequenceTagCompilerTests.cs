using TopDown.InstrumentData;
using TopDown.Interfaces;
using Xunit;

namespace TopDown.SequenceTag.Tests;

public class SequenceTagCompilerTests
{
    private readonly AminoAcids _aminoAcids = new();

    /// <summary>
    /// N-terminal fragment masses of a sequence: a start mass plus each longer prefix.
    /// </summary>
    private static List<INeutralMassSummary> Ladder(string sequence, double start)
    {
        return Enumerable.Range(0, sequence.Length + 1)
            .Select(i => (INeutralMassSummary)new NeutralMass(start + AminoAcids.Mass(sequence.Substring(0, i)), 1000))
            .ToList();
    }

    private static SequenceTagCompiler Compiler() => new()
    {
        FragmentMassType = MassType.Monoisotopic,
        CompilerTolerance = Tolerance.Create(10),
        MinimumFragmentsUsed = 3,
    };

    [Fact]
    public void CompileTags_OnTheFragmentLadderOfASequence_FindsThatSequenceAsTheBestTag()
    {
        var fragments = Ladder("WETMHY", 300.0);
        fragments.Add(new NeutralMass(777.7, 500)); // joins nothing

        var tags = Compiler().CompileTags(fragments, null, _aminoAcids);

        var best = tags.First();
        Assert.Equal("WETMHY", best.SequenceString);
        Assert.Equal(-6, best.Score, 6);
        Assert.Equal(7, best.FragmentsUsed.Count);
        Assert.True(best.MatchesSequenceString("PEPWETMHYKR"));
    }

    [Fact]
    public void CompileTags_AMissingFragmentIsBridgedByATwoResidueGap()
    {
        var fragments = Ladder("WETMHY", 300.0);
        fragments.RemoveAt(3); // the fragment after WET

        var tags = Compiler().CompileTags(fragments, null, _aminoAcids);

        // T then M, or M then T: the gap of two residues becomes the alternatives of both orders.
        var best = tags.First();
        Assert.True(best.MatchesSequenceString("WETMHY"));
        Assert.True(best.MatchesSequenceString("WEMTHY"));
        Assert.False(best.MatchesSequenceString("WEMMHY"));
        // A two-residue edge weighs -0.5, the four single ones -1 each.
        Assert.Equal(-4.5, best.Score, 6);
    }

    [Fact]
    public void CompileTags_TagsWithTooFewFragmentsAreDropped()
    {
        var compiler = Compiler();
        compiler.MinimumFragmentsUsed = 8;

        var tags = compiler.CompileTags(Ladder("WETMHY", 300.0), null, _aminoAcids);

        Assert.Empty(tags);
    }

    [Fact]
    public void CompileTags_WithRemoveWaterLosses_DropsThePeakOneWaterBelowAnother()
    {
        var coreInformation = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var water = coreInformation.GetWaterMass(MassType.Monoisotopic);
        var fragments = Ladder("WETMHY", 300.0);
        // A water loss of the last fragment sits as far below it as the water mass.
        fragments.Add(new NeutralMass(fragments.Last().Mass - water, 200));
        var compiler = Compiler();
        compiler.RemoveWaterLosses = true;

        var tags = compiler.CompileTags(fragments, coreInformation, _aminoAcids);

        Assert.DoesNotContain(tags, t => t.FragmentsUsed.Any(f => f.Intensity == 200));
    }

    [Fact]
    public void CompileTags_MaxTagsKeepsOnlyTheBestScoringTags()
    {
        var fragments = Ladder("WETMHY", 300.0);
        fragments.AddRange(Ladder("KRF", 2000.0));
        var compiler = Compiler();
        compiler.MaxTags = 1;

        var tags = compiler.CompileTags(fragments, null, _aminoAcids);

        Assert.Equal("WETMHY", Assert.Single(tags).SequenceString);
    }
}
