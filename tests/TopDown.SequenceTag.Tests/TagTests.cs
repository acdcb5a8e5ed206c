/*
 * Checks the tag string syntax. Parentheses or brackets group residues, and | separates
 * alternatives within the group or string containing it. SequenceString writes groups in brackets.
 * Matching finds a tag anywhere in a sequence unless a whole-string match is asked for, and
 * malformed strings throw FormatException.
 */
using Xunit;

namespace TopDown.SequenceTag.Tests;

public class TagTests
{
    private readonly AminoAcids _aminoAcids = new();

    [Fact]
    public void CreateTag_ParsesGroupsAndAlternatives()
    {
        // This parses into the concatenation A, then an alternative of GS or V, then K.
        var tag = Tag.CreateTag("A(GS|V)K", _aminoAcids);

        var concat = Assert.IsType<ConcatTagSegment>(tag.Sequence);
        Assert.Equal(3, concat.SubTagFragments.Count);
        var or = Assert.IsType<OrTagSegment>(concat.SubTagFragments[1]);
        Assert.Equal(2, or.SubTagFragments.Count);
        Assert.Equal("A[GS|V]K", tag.SequenceString);
        Assert.True(tag.MatchesSequenceString("MAGSKL"));
        Assert.True(tag.MatchesSequenceString("MAVKL"));
        // G alone is not an alternative: K has to follow either GS or V.
        Assert.False(tag.MatchesSequenceString("MAGKL"));
        // With canBeSubSequence false the tag must cover the whole string, and the M and L around
        // AVK prevent that.
        Assert.False(tag.MatchesSequenceString("MAVKL", canBeSubSequence: false));
    }

    [Fact]
    public void CreateTag_AlternativeTakesTheWholeRestOfTheString()
    {
        // A top-level | splits the string into AG or SV, not A, G|S, V; so AV does not match.
        var tag = Tag.CreateTag("AG|SV", _aminoAcids);

        Assert.IsType<OrTagSegment>(tag.Sequence);
        Assert.True(tag.MatchesSequenceString("SV"));
        Assert.True(tag.MatchesSequenceString("AG"));
        Assert.False(tag.MatchesSequenceString("AV"));
    }

    [Fact]
    public void GetSequenceMatches_GivesEachPlaceTheTagMatches()
    {
        var tag = Tag.CreateTag("[K|R]P", _aminoAcids);

        var matches = tag.GetSequenceMatches("MKPLLRPE").ToList();

        // Indexes are zero-based: in MKPLLRPE, K is at 1 and R at 5.
        Assert.Equal(new[] { 1, 5 }, matches.Select(m => m.Index));
        Assert.Equal(new[] { "KP", "RP" }, matches.Select(m => m.MatchedSubSequence));
        Assert.All(matches, m => Assert.Same(tag, m.Tag));
    }

    [Fact]
    public void GetPossibleMasses_OfAConcatenationAddsEveryChoiceOfEachPart()
    {
        var tag = Tag.CreateTag("[G|A]S", _aminoAcids);

        // Each choice of the alternative gives one total, so [G|A]S yields the masses of GS and
        // AS; sorting puts GS first because G is lighter.
        var masses = tag.Sequence.GetPossibleMasses(MassType.Monoisotopic).OrderBy(m => m).ToList();

        Assert.Equal(2, masses.Count);
        Assert.Equal(AminoAcids.Mass("GS"), masses[0], 6);
        Assert.Equal(AminoAcids.Mass("AS"), masses[1], 6);
    }

    [Theory]
    [InlineData("")]
    [InlineData("A(GS")]
    [InlineData("|A")]
    [InlineData("A1")]
    [InlineData("()")]
    public void CreateTag_RejectsMalformedStrings(string tagString)
    {
        Assert.Throws<FormatException>(() => Tag.CreateTag(tagString, _aminoAcids));
    }
}
