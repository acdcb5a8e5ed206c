/*
 * Checks two things. First, that UniProtWriter turns one entry into the expected flat-text lines.
 * Second, that the helpers of GaravelliModification take one hydrogen per charge off a difference
 * formula and one proton mass per charge off a delta mass. A nested subclass reaches those
 * protected helpers.
 */
using TopDown.Biochemistry;
using TopDown.IO.UniProt;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using Xunit;

namespace TopDown.IO.Tests;

public class UniProtWriterTests
{
    [Fact]
    public void WriteEntry_WritesTheFlatTextRecord()
    {
        // 25 A plus 40 C makes 65 residues, the length that both the ID and SQ lines report;
        // SequenceMass 5000 appears as the MW value.
        var entry = new UniProtEntry
        {
            Id = "TEST_HUMAN",
            Reviewed = true,
            AccessionNumbers = new List<string> { "Q00001", "Q99999" },
            RecommendedName = new UniProtName { Full = "Test protein" },
            Sequence = new string('A', 25) + new string('C', 40),
            SequenceMass = 5000,
        };
        // The GI comment is expected at the end of the DE line rather than as a CC line of its
        // own.
        entry.Comments.Add(new UniProtComment { Type = "GI", Text = "12345" });
        entry.Isoforms.Add(new UniProtIsoform { Id = "Q00001-1", Name = "1" });
        // Its FeatureIds and Note show up as Sequence=VSP_1 and Note=Short on the isoform's CC
        // line.
        entry.Isoforms.Add(new UniProtIsoform { Id = "Q00001-2", Name = "2", FeatureIds = new List<string> { "VSP_1" }, Note = "Short" });
        entry.Features.Add(new UniProtFeature { Type = UniprotFeatureType.ModRes, StartPosition = 4, EndPosition = 4, Description = "Phosphoserine" });
        // Because this feature has an Id, it yields a second FT line carrying /FTId=VSP_1 beneath
        // the description.
        entry.Features.Add(new UniProtFeature { Type = UniprotFeatureType.VarSeq, StartPosition = 10, EndPosition = 12, Description = "KLM -> W", Id = "VSP_1" });
        // A feature of type Unknown is left out of the output: the FT lines hold only MOD_RES and
        // VAR_SEQ, and SQ follows directly.
        entry.Features.Add(new UniProtFeature { Type = UniprotFeatureType.Unknown, StartPosition = 1, EndPosition = 1, Description = "skipped" });

        var stream = new MemoryStream();
        // The writer is disposed before the bytes are read so all its text has reached the stream;
        // MemoryStream.ToArray still works after a stream is closed.
        using (var writer = new UniProtWriter(stream))
        {
            writer.WriteEntry(entry);
        }
        // Splitting on Environment.NewLine makes the test follow the platform's line ending. Since
        // the text ends with a newline, the last element is empty, which is why "//" is checked at
        // index ^2.
        var lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split(Environment.NewLine);

        Assert.Equal("ID   TEST_HUMAN              Reviewed;          65 AA.", lines[0]);
        Assert.Equal("AC   Q00001; Q99999;", lines[1]);
        Assert.Equal("DE   RecName: Full=Test protein; GI Numbers: 12345", lines[2]);
        // lines[3] and lines[5], the CC block's opening line and the first isoform's line, are not
        // asserted.
        Assert.Equal("CC       Event=Alternative splicing; Named isoforms=2;", lines[4]);
        Assert.Equal("CC       Name=2; IsoId=Q00001-2; Sequence=VSP_1; Note=Short;", lines[6]);
        Assert.Equal("FT   MOD_RES       4      4       Phosphoserine.", lines[7]);
        Assert.Equal("FT   VAR_SEQ      10     12       KLM -> W.", lines[8]);
        Assert.Equal("FT                                /FTId=VSP_1.", lines[9]);
        Assert.Equal("SQ   SEQUENCE   65 AA;  5000 MW;  0000000000000000 CRC64;", lines[10]);
        // Residues come in blocks of 10 separated by spaces, 60 per line, with a trailing space.
        // The 25 A fill two blocks and half of the third, then C follows.
        Assert.Equal("     AAAAAAAAAA AAAAAAAAAA AAAAACCCCC CCCCCCCCCC CCCCCCCCCC CCCCCCCCCC ", lines[11]);
        // 65 residues minus the 60 on the first line leaves 5 C for the second.
        Assert.Equal("     CCCCC", lines[12]);
        Assert.Equal("//", lines[^2]);
    }

    /// <summary>
    /// A modification known by its difference formula and masses, the way the modification
    /// classes built on GaravelliModification use its helpers.
    /// </summary>
    private sealed class ChargedModification : GaravelliModification
    {
        private readonly IElementProvider _elements;
        private readonly string _diffFormula;
        private readonly int _charge;

        public ChargedModification(IElementProvider elements, string diffFormula, int charge)
        {
            _elements = elements;
            _diffFormula = diffFormula;
            _charge = charge;
        }

        public override IModificationType ModificationType => null;
        public override ICollection<char> AllowedResidueSymbols { get; protected set; } = new List<char> { 'K' };
        public override ModificationTerminalSpecificity AllowedTermini => default;
        public override string ModificationSetId => "TEST";
        public override int ModificationId => 1;
        public override string Name => "charged";
        /// <summary>
        /// Passing the charge lets the base helper take one H off the parsed difference formula for
        /// each charge.
        /// </summary>
        public override ChemicalFormula GetChemicalFormula() => GetChemicalFormula(_elements, _diffFormula, _charge);
        /// <summary>
        /// 42.0 is the monoisotopic delta and null the average one, so an average-mass request
        /// throws UnknownDeltaMassException.
        /// </summary>
        public override double GetDeltaMass(MassType massType) => GetDeltaMass(massType, 42.0, null, _charge);
        public string NeutralFormula() => CreateDiffFormula(_diffFormula, _charge);
    }

    [Fact]
    public void GaravelliModification_RemovesOneHydrogenOrProtonPerCharge()
    {
        var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var modification = new ChargedModification(provider, "C 3 H 9 N 1", 2);

        // H 9 with charge 2 becomes H 7; C and N are left unchanged.
        Assert.Equal("C 3 H 7 N 1", modification.NeutralFormula());
        Assert.Equal(ChemicalFormula.ParseString("C3H7N".AsSpan(), provider).GetMass(), modification.GetChemicalFormula().GetMass(), 6);
        // 1.00727638 is the proton mass, so 42.0 − 2 × 1.00727638 = 39.98544724.
        Assert.Equal(42.0 - 2 * 1.00727638, modification.GetDeltaMass(MassType.Monoisotopic), 8);
        Assert.Throws<UnknownDeltaMassException>(() => modification.GetDeltaMass(MassType.Average));
    }
}
