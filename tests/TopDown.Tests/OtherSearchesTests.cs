using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;
using static TopDown.Tests.SearchEngineTests;

namespace TopDown.Tests;

/// <summary>
/// The intact-mass search, the PTM miner, ambiguous-hit merging and isomer scores (038).
/// </summary>
public class OtherSearchesTests
{
    [Fact]
    public void IntactMassTagSearch_MatchesTheProteoformAtTheMeasuredMassWithASmallPValue()
    {
        var candidates = Candidates(Known, "PEPTIDEKPEPTIDEK", "GASPVTKLMWGASPVTKLMW");
        var proteoforms = new CandidateToAmbiguousProteoformConverter(candidates, Provider);
        var decoys = RandomFromRealDistributionDecoyAmbiguousProteoformFactory.Create(proteoforms);
        double knownMass = proteoforms.GetProteoforms().Single(p => p.Sequence == Known).GetMass(MassType.Monoisotopic);
        var measured = new List<IInferredNeutralMass> { new Mass(knownMass + 0.005, 1000) };

        var hit = new IntactMassTagSearch(Provider, minNumDecoys: 300).Search(measured, Tolerance.Create(10), proteoforms, decoys);

        var match = Assert.Single(hit.RealMatches);
        Assert.Equal(Known, match.Proteoform.Sequence);
        Assert.Equal(0.005, match.Score, 6);
        Assert.True(hit.DecoyMatches.Count >= 300);
        // Random sequences of the same length almost never fall within 5 mDa of the measured mass.
        Assert.True(match.PValue < 0.05, $"p = {match.PValue}");
    }
}
