/*
 * Tests protein database parsing for FASTA and UniProt XML, the summaries built from each, a
 * FASTA-backed accession mapper, and the entry provider that feeds candidate sequence generation.
 * Inputs are inline strings or files written through TestFiles. UniProt modifications are resolved
 * through DictionaryMapper, which knows one name, so the tests see both a mapped modification and
 * one reported as a feature error. Records with invalid residues are reported through the parser's
 * InvalidParse event while parsing goes on.
 */
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.IO.Fasta;
using TopDown.IO.UniProt;
using TopDown.Proteomics;
using TopDown.Reporting;
using Xunit;

namespace TopDown.IO.Tests;

public class ProteinDatabaseTests
{
    /// <summary>
    /// Two records: a sp|accession|name header whose sequence spans two lines ending in a stop
    /// star, and a bare accession header; neither sequence starts with M.
    /// </summary>
    private const string Fasta =
        ">sp|P00001|TEST1_HUMAN First protein OS=Homo sapiens\n" +
        "PEPSIDE\nKAAA*\n" +
        ">P00002 Second protein\n" +
        "GGGSSS\n";

    /// <summary>
    /// One entry with two accessions, a displayed and a described isoform, and one feature of each
    /// kind the tests check; positions in the XML are 1-based.
    /// </summary>
    private const string UniProtXml =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
        "<uniprot xmlns=\"http://uniprot.org/uniprot\">\n" +
        "<entry dataset=\"Swiss-Prot\">\n" +
        "  <accession>Q00001</accession>\n" +
        "  <accession>Q99999</accession>\n" +
        "  <name>TEST_HUMAN</name>\n" +
        "  <protein><recommendedName><fullName>Test protein</fullName></recommendedName></protein>\n" +
        "  <gene><name type=\"primary\">TST1</name></gene>\n" +
        "  <organism><name type=\"scientific\">Homo sapiens</name><dbReference type=\"NCBI Taxonomy\" id=\"9606\"/></organism>\n" +
        "  <comment type=\"alternative products\">\n" +
        "    <event type=\"alternative splicing\"/>\n" +
        "    <isoform><id>Q00001-1</id><name>1</name><sequence type=\"displayed\"/></isoform>\n" +
        "    <isoform><id>Q00001-2</id><name>2</name><sequence type=\"described\" ref=\"VSP_0001\"/></isoform>\n" +
        "  </comment>\n" +
        "  <feature type=\"chain\" id=\"PRO_1\" description=\"Test protein\"><location><begin position=\"2\"/><end position=\"12\"/></location></feature>\n" +
        "  <feature type=\"modified residue\" description=\"Phosphoserine\"><location><position position=\"4\"/></location></feature>\n" +
        "  <feature type=\"modified residue\" description=\"Unheard-of residue\"><location><position position=\"5\"/></location></feature>\n" +
        "  <feature type=\"disulfide bond\"><location><begin position=\"3\"/><end position=\"9\"/></location></feature>\n" +
        "  <feature type=\"sequence variant\" id=\"VAR_1\"><original>K</original><variation>R</variation><location><position position=\"10\"/></location></feature>\n" +
        "  <feature type=\"splice variant\" id=\"VSP_0001\" description=\"In isoform 2.\"><original>KLM</original><variation>W</variation><location><begin position=\"10\"/><end position=\"12\"/></location></feature>\n" +
        "  <sequence length=\"12\" mass=\"1300\">MPCSEAGHCKLM</sequence>\n" +
        "</entry>\n" +
        "</uniprot>\n";

    /// <summary>
    /// Only Phosphoserine maps; any other name gives null and false.
    /// </summary>
    private sealed class DictionaryMapper : IUniprotModificationMapper
    {
        public bool TryGetModification(string uniprotModification, out IModificationIdentifier modification)
        {
            modification = uniprotModification == "Phosphoserine" ? new ModificationIdentifier("PSI-MOD", 46) : null;
            return modification != null;
        }
    }

    private static ICoreInformationProvider Provider() => InMemoryCoreInformationProvider.CreateFromEmbedded();

    [Fact]
    public void FastaFile_ParsesToEntriesWithOneCanonicalIsoform()
    {
        using var files = new TestFiles();
        string path = files.Write("db.fasta", Fasta);

        var entries = new ProteinDatabaseParser().Parse(path, Provider(), null, true).Select(x => x.ProteinEntry).ToList();

        // The accession is the middle field of a bar-separated header and the first word of a
        // plain one.
        Assert.Equal(new[] { "P00001", "P00002" }, entries.Select(x => x.AccessionNumber));
        // The description is everything after the second bar.
        Assert.Equal("TEST1_HUMAN First protein OS=Homo sapiens", entries[0].Description);
        // Lines are joined, the stop star is dropped and the missing initial methionine added.
        Assert.Equal("MPEPSIDEKAAA", entries[0].Isoforms.Single().Sequence);
        Assert.Equal("MGGGSSS", entries[1].Isoforms.Single().Sequence);

        var summary = new ProteinDatabaseParser().GetSummary(path);
        // GetSummary reads the same file and counts both records.
        Assert.Equal(2, summary.TotalEntries);
    }

    [Fact]
    public void UniProtXml_GivesEntryIsoformsAndFeatures()
    {
        var parser = new ProteinDatabaseParser();
        var errors = new List<string>();
        // Collects InvalidParse messages so the test can check that a valid entry raises none.
        parser.InvalidParse += (s, e) => errors.Add(e.Message);

        var info = parser.ParseText(UniProtXml, Provider(), new DictionaryMapper(), true).Single();
        var entry = info.ProteinEntry;

        // The first accession becomes the entry's; the second, Q99999, is not used for it.
        Assert.Equal("Q00001", entry.AccessionNumber);
        Assert.Equal("TST1", entry.GeneName);
        Assert.Equal(9606, entry.TaxonId);
        // The displayed isoform takes the entry accession and the described one its own id.
        Assert.Equal(new[] { "Q00001", "Q00001-2" }, entry.Isoforms.Select(x => x.AccessionNumber));

        var canonical = entry.Isoforms.First();
        Assert.Equal("MPCSEAGHCKLM", canonical.Sequence);
        var ptm = canonical.Features.Single(x => x.Type == ProteinFeatureType.ModifiedResidue);
        // 1-based XML positions become 0-based indices: position 4 gives 3, the bond 3..9 gives
        // 2..8, the chain 2..12 gives 1..11 and the variant at 10 gives 9.
        Assert.Equal((3, "PSI-MOD", 46), (ptm.StartIndex, ptm.ModificationSetId, ptm.ModificationId));
        var bond = canonical.Features.Single(x => x.Type == ProteinFeatureType.DisulfideBond);
        Assert.Equal((2, 8), (bond.StartIndex, bond.EndIndex));
        var chain = canonical.Features.Single(x => x.Type == ProteinFeatureType.Chain);
        Assert.Equal((1, 11), (chain.StartIndex, chain.EndIndex));
        var snp = canonical.Features.Single(x => x.Type == ProteinFeatureType.MonomerSubstitution);
        Assert.Equal((9, "R"), (snp.StartIndex, snp.ReplacementSequence));

        // The unmapped modification is reported, not built.
        Assert.Contains(info.FeatureErrors, x => x.Contains("Unheard-of residue"));

        // Isoform 2 replaces KLM by W; it keeps the features that end before the change.
        var alternate = entry.Isoforms.Last();
        // Residues 10 to 12 (KLM) are replaced by W, so MPCSEAGHC is followed by W.
        Assert.Equal("MPCSEAGHCW", alternate.Sequence);
        Assert.True(alternate.IsAlternateIsoform);
        Assert.Contains(alternate.Features, x => x.Type == ProteinFeatureType.ModifiedResidue);
        // The chain ends at 12, inside the replaced span, so it is dropped, while the modification
        // at position 4 is kept.
        Assert.DoesNotContain(alternate.Features, x => x.Type == ProteinFeatureType.Chain);
        // The unmapped modification went to FeatureErrors, not through the event.
        Assert.Empty(errors);
    }

    [Fact]
    public void UniProtXmlSummary_CountsEntriesModificationsVariantsAndBonds()
    {
        var summary = new ProteinDatabaseParser().GetSummaryText(UniProtXml);

        Assert.Equal(1, summary.TotalEntries);
        // Both names are listed whether they map or not, since the summary is built without a
        // mapper.
        Assert.Equal(new[] { "Phosphoserine", "Unheard-of residue" }, summary.Modifications);
        // The splice variant is not counted with the sequence variants.
        Assert.Equal(1, summary.SnpCount);
        Assert.Equal(1, summary.DisulfideBondCount);
    }

    [Fact]
    public void RecordWithInvalidResidues_IsReportedAndSkipped()
    {
        var parser = new ProteinDatabaseParser();
        var errors = new List<string>();
        parser.InvalidParse += (s, e) => errors.Add(e.Message);

        // '1' is not a residue, so BAD1 is reported and skipped, and parsing still continues to
        // OK1.
        var entries = parser.ParseText(">sp|BAD1|bad\nPEP1DE\n>sp|OK1|good\nPEPTIDE\n", Provider(), null, false).ToList();

        Assert.Equal("OK1", entries.Single().ProteinEntry.AccessionNumber);
        Assert.Contains(errors, x => x.Contains("BAD1"));
    }

    [Fact]
    public void TextThatIsNeitherFastaNorXml_Throws()
    {
        // ToList forces enumeration, so a lazily run parse still throws inside the lambda.
        Assert.Throws<TopDownException>(() => new ProteinDatabaseParser().ParseText("ID   X\n", Provider(), null, false).ToList());
        Assert.Throws<TopDownException>(() => new ProteinDatabaseParser().GetSummaryText("ID   X\n"));
    }

    [Fact]
    public void FastaParser_SplitsHeadersAndKeepsBlankLineSeparatedRecords()
    {
        // The blank line between the records does not produce an empty record.
        var entries = new FastaParser().ParseText(">tr|A1|alpha beta\nAAA\n\n>plain header\nCCC\nDDD*\n").ToList();

        Assert.Equal(("A1", "alpha beta", "AAA"), (entries[0].AccessionNumber, entries[0].Description, entries[0].Sequence));
        // With no bars the whole header is the description and the accession is null; the two
        // sequence lines are joined and the star is dropped.
        Assert.Equal((null, "plain header", "CCCDDD"), (entries[1].AccessionNumber, entries[1].Description, entries[1].Sequence));
        Assert.Equal(2, new FastaParser().GetSummaryText(">a\nA\n>b\nB\n").TotalEntries);
    }

    [Fact]
    public void FastaAccessionMapper_FindsTheSequenceInTheReferenceEntry()
    {
        using var files = new TestFiles();
        var mapper = new FastaAccessionMapper(files.Write("ref.fasta", ">sp|P1|TEST1_HUMAN Test\nMAPEPTIDEK\n"));

        // Lookups throw until Initialize has loaded the requested accessions.
        Assert.Throws<TopDownException>(() => mapper.GetUpdatedProteinInformation("P1", "PEPTIDE"));
        mapper.Initialize(new[] { "P1" }, CancellationToken.None, null);
        IAccessionMapperIsoformInfo info = mapper.GetUpdatedProteinInformation("P1", "PEPTIDE");

        // PEPTIDE starts at 0-based index 2 of MAPEPTIDEK and ends at 8 inclusive.
        Assert.Equal(("P1", 2, 8, "MAPEPTIDEK"), (info.Accession, info.StartIndex, info.EndIndex, info.IsoformSequence));
        // UniprotId is the third bar-separated field of the header.
        Assert.Equal("TEST1_HUMAN", info.UniprotId);
        // A sequence that does not occur in the isoform throws.
        Assert.Throws<TopDownException>(() => mapper.GetUpdatedProteinInformation("P1", "WWW"));
    }

    [Fact]
    public void ProteinDatabaseEntryProvider_FeedsTheCandidateGenerator()
    {
        using var files = new TestFiles();
        string path = files.Write("db.fasta", ">sp|P1|one\nMPEPTIDE\n>sp|P2|two\nMKKK\n");
        var provider = Provider();

        using var entryProvider = new ProteinDatabaseEntryProvider(path, provider, null, true);
        Assert.Equal(2, entryProvider.GetEntryCount());
        // GetProteinEntry is reached through the interface; MKKK already starts with M, so it
        // comes back unchanged.
        Assert.Equal("MKKK", ((IProteinEntryProvider)entryProvider).GetProteinEntry("P2").Isoforms.Single().Sequence);

        var generator = new CandidateIsoformSequenceGenerator(provider, entryProvider, new CandidateIsoformSequenceGenerator.Parameters());
        // Contains is used instead of equality because the generator may yield other candidates
        // alongside the full sequences.
        var sequences = generator.GetCandidateIsoformSequences().Select(x => x.Sequence).ToList();

        Assert.Contains("MPEPTIDE", sequences);
        Assert.Contains("MKKK", sequences);
    }
}
