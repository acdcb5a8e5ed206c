/*
 * Checks how candidate sequences are generated from isoforms, cut by trypsin and served by lazy
 * and decoy entry providers, all using the embedded core information. The generator turns isoforms
 * into candidate sequences. The digestor cuts those candidates and keeps the pieces that reach a
 * terminus, and the lazy provider fills each entry's candidates from a small list-backed provider.
 */
using TopDown.Digestion;
using TopDown.Interfaces;
using TopDown.Proteomics;
using Xunit;

namespace TopDown.Tests;

public class DigestorJoinTests
{
    [Fact]
    public void CandidateDigestor_KeepsTerminalTrypticPeptidesOfAnIsoform()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        ICleavageRule trypsin = provider.GetCleavageRules().Single(r => r.Description == "Trypsin");
        var entry = new ProteinEntry("P1", "G1", "test");
        var isoform = entry.CreateIsoform("P1-1", "test", "AAAKPAAARGGGKAAAK");
        var generator = new CandidateIsoformSequenceGenerator(provider, new[] { isoform }, new CandidateIsoformSequenceGenerator.Parameters());

        // Zero missed cleavages, so every tryptic cut is applied.
        var digested = new CandidateIsoformSequenceDigestor(generator, trypsin, 0, provider).GetCandidateIsoformSequences().ToList();

        // the middle piece GGGK reaches neither terminus and is dropped
        Assert.Equal(new[] { "AAAKPAAAR", "AAAK" }, digested.Select(c => c.Sequence));
        // In the 17-residue isoform, AAAK runs from index 13 to 16, with the end index inclusive.
        Assert.Equal(new[] { 13, 16 }, new[] { digested[1].StartIndex, digested[1].EndIndex });
        Assert.True(digested[0].ContainsNTerminus && !digested[0].ContainsCTerminus);
        // The minimum mass is water plus three alanine residues and one lysine residue, compared
        // to four decimals.
        Assert.Equal(18.010565 + 3 * 71.037114 + 128.094963, digested[1].GetMinimumMass(MassType.Monoisotopic), 4);
    }

    [Fact]
    public void CandidateDigestor_KeepsTheSubsequenceFlagOfAnUncutSubsequence()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        ICleavageRule trypsin = provider.GetCleavageRules().Single(r => r.Description == "Trypsin");
        var isoform = (ProteinIsoform)new ProteinEntry("P1", "G1", "test").CreateIsoform("P1-1", "test", "MAGSPEPTIDEGGGAAA");
        // The signal range 0 to 3 covers MAGS, which yields a candidate starting at index 4.
        isoform.AddFeature(ProteinFeature.CreateRangeProteinFeature(0, 3, ProteinFeatureType.Signal));
        var generator = new CandidateIsoformSequenceGenerator(provider, new[] { isoform }, new CandidateIsoformSequenceGenerator.Parameters());

        var digested = new CandidateIsoformSequenceDigestor(generator, trypsin, 0, provider).GetCandidateIsoformSequences();

        // PEPTIDEGGGAAA contains no K or R, so trypsin leaves it uncut, and the piece must keep
        // its candidate's IsSubsequence flag.
        Assert.True(digested.Single(c => c.Sequence == "PEPTIDEGGGAAA").IsSubsequence);
    }

    [Fact]
    public void Generator_AppliesAVariantOfASubsequenceAtItsOwnResidue()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var isoform = (ProteinIsoform)new ProteinEntry("P1", "G1", "test").CreateIsoform("P1-1", "test", "MAGSPEPTIDEKAAAGGG");
        isoform.AddFeature(ProteinFeature.CreateRangeProteinFeature(0, 3, ProteinFeatureType.Signal));
        isoform.AddFeature(ProteinFeature.CreateSnp(9, "W"));
        isoform.AddFeature(9, "PSI-MOD", 46);
        isoform.AddFeature(11, "PSI-MOD", 46);

        // StartIndex 4 picks the candidate after the signal range, and ContainsSequenceVariant
        // picks the one with the SNP applied.
        var variant = new CandidateIsoformSequenceGenerator(provider, new[] { isoform }, new CandidateIsoformSequenceGenerator.Parameters())
            .GetCandidateIsoformSequences().Single(c => c.StartIndex == 4 && c.ContainsSequenceVariant);

        // the SNP replaces isoform residue 9 (D); the modification on it goes, the one on K (7 here) stays
        Assert.Equal("PEPTIWEKAAAGGG", variant.Sequence);
        Assert.Equal(new[] { 7 }, variant.PossibleModifications.Select(f => f.StartIndex));
    }

    [Fact]
    public void DecoyProvider_PassesOnAnEntryTheLazyProviderRejects()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var entry = new ProteinEntry("P3", "G3", "test");
        ((ProteinIsoform)entry.CreateIsoform("P3-1", "test", "MKLV")).AddFeature(10, "PSI-MOD", 46);

        var decoys = new DecoyCandidateEntryProvider(new LazyCandidateEntryProvider(new ListEntryProvider(entry), provider));

        // The modification index 10 lies beyond the 4-residue sequence; the lazy provider gives no
        // entry, and the decoy wrapper returns null as well.
        Assert.Null(decoys.GetProteinEntry("P3"));
    }

    [Fact]
    public void LazyProvider_FillsTheEntriesCandidateSequences()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var entry = new ProteinEntry("P2", "G2", "test");
        var isoform = entry.CreateIsoform("P2-1", "test", "MKLVAAGR");

        var entries = new LazyCandidateEntryProvider(new ListEntryProvider(entry), provider).GetProteinEntries().ToList();

        var candidate = Assert.Single(Assert.Single(Assert.Single(entries).Isoforms).CandidateIsoformSequences);
        Assert.Equal("MKLVAAGR", candidate.Sequence);
        // The candidate refers to the entry's own isoform object.
        Assert.Same(isoform, candidate.Isoform);
    }

    /// <summary>
    /// Serves a fixed array and discards InvalidEntry subscriptions. GetProteinEntry uses Single,
    /// so an unknown accession throws instead of returning null.
    /// </summary>
    private class ListEntryProvider : IEntryProvider
    {
        private readonly ProteinEntry[] _entries;

        public ListEntryProvider(params ProteinEntry[] entries) { _entries = entries; }

        public event EventHandler<InvalidEntryArgs> InvalidEntry { add { } remove { } }
        public int GetEntryCount() => _entries.Length;
        public ProteinEntry GetProteinEntry(string accessionNumber) => _entries.Single(e => e.AccessionNumber == accessionNumber);
        public IEnumerable<ProteinEntry> GetProteinEntries() => _entries;
        public void Dispose() { }
    }
}
