using SQLite;
using TopDown.Digestion;
using TopDown.InstrumentData;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Search.BrilaTra;
using Xunit;

namespace TopDown.SequenceTag.Tests;

/// <summary>
/// The tag search (039) over candidate proteoforms of the core's providers: the expander over
/// isoforms, and the SQLite proteoform database whose gene ids the tag hits carry.
/// </summary>
public class SequenceTagSearchTests
{
    internal static readonly ICoreInformationProvider Core = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>
    /// The candidates of one unmodified isoform per (id, sequence), as the core's expander gives them.
    /// </summary>
    internal static ICandidateProteoformProvider Candidates(params (int Id, string Sequence)[] isoforms)
    {
        var list = isoforms.Select(i => new ProteinIsoform($"P{i.Id:00000}-1", new ProteinEntry($"P{i.Id:00000}", $"GENE{i.Id}", $"protein {i.Id}"), $"isoform {i.Id}", i.Sequence) { Id = i.Id }).ToArray();
        var generator = new CandidateIsoformSequenceGenerator(Core, list, new CandidateIsoformSequenceGenerator.Parameters());
        return new CandidateProteoformExpander(generator, Core, new CandidateProteoformExpander.Parameters(Tolerance.Create(10)));
    }

    /// <summary>
    /// N-terminal fragment masses of a sequence: a start mass plus each longer prefix.
    /// </summary>
    internal static List<INeutralMassSummary> Ladder(string sequence, double start)
    {
        return Enumerable.Range(0, sequence.Length + 1)
            .Select(i => (INeutralMassSummary)new NeutralMass(start + AminoAcids.Mass(sequence.Substring(0, i)), 1000))
            .ToList();
    }

    internal static SequenceTagCompiler Compiler() => new()
    {
        FragmentMassType = MassType.Monoisotopic,
        CompilerTolerance = Tolerance.Create(10),
        MinimumFragmentsUsed = 3,
    };

    [Fact]
    public void Run_WithTagsOfASpectrum_RanksTheCandidateHoldingTheWholeTagFirst()
    {
        // two runs of fragments: WETMHY and, far above it, GSA
        var tags = Compiler().CompileTags(Ladder("WETMHY", 300.0).Concat(Ladder("GSA", 3000.0)), Core, new AminoAcids());
        var candidates = Candidates((8, "GSAKWETAAAKR"), (7, "GSAKWETMHYKR"), (9, "KPAKWETAAAKR"));

        var hits = new SequenceTagSearch(tags, candidates).Run().ToList();

        Assert.Equal(new[] { "WETMHY", "GSA" }, tags.Select(t => t.SequenceString).OrderByDescending(s => s.Length));
        // 7 holds both tags, 8 only GSA, 9 neither
        Assert.Equal(new[] { 7, 8 }, hits.Select(h => h.MatchingGeneId));
        Assert.True(hits[0].Score > hits[1].Score);
        Assert.Equal("isoform 7", hits[0].Description);
        Assert.Equal("{GSA}K{WETMHY}KR", hits[0].MatchingSequence.Format);
        Assert.Equal(2, hits[0].MatchingTags.Count());
    }

    [Fact]
    public void Run_ATagFoundOnlyInTheReversedSequenceStillMakesAHitOnTheForwardSequence()
    {
        var tag = Tag.CreateTag("WETMHY", new AminoAcids());
        var candidates = Candidates((3, "GSAKYHMTEWKR"));

        var hit = Assert.Single(new SequenceTagSearch(new[] { tag }, candidates).Run());

        // -ln of the product of the residue frequencies of WETMHY
        Assert.Equal(-Math.Log(0.013 * 0.062 * 0.058 * 0.024 * 0.022 * 0.032), hit.Score, 6);
        // the match is marked where it sits in the forward sequence
        Assert.Equal("GSAK{YHMTEW}KR", hit.MatchingSequence.Format);
    }

    [Fact]
    public void MatchingGeneId_OfASQLiteCandidateIsItsGeneRow_WhichRestrictsTheDatabaseToThatGene()
    {
        var dir = Directory.CreateTempSubdirectory("seqtag").FullName;
        try
        {
            var path = Path.Combine(dir, "forms.db");
            using (var conn = new SQLiteConnection(path))
            {
                conn.Execute("CREATE TABLE protein_sequence (id INTEGER PRIMARY KEY, Sequence TEXT)");
                conn.Execute("CREATE TABLE gene (id INTEGER PRIMARY KEY, description TEXT, ProteinSequenceid INTEGER)");
                conn.Execute("CREATE TABLE protein_form (fid INTEGER PRIMARY KEY, id INTEGER, seq TEXT, monoMass REAL, avMass REAL, numBases INTEGER, basicSeq INTEGER)");
                foreach (var (gene, seq) in new[] { (41, "GSAKWETMHYKR"), (42, "GSAKAAAAAAKR") })
                {
                    conn.Execute("INSERT INTO protein_sequence VALUES (?, ?)", gene, seq);
                    conn.Execute("INSERT INTO gene VALUES (?, ?, ?)", gene, $">gene{gene}, P000{gene}-1; Isoform 1 in Gene {gene} protein", gene);
                    conn.Execute("INSERT INTO protein_form VALUES (?, ?, ?, ?, ?, ?, ?)", gene, gene, seq, 1000.0, 1000.0, seq.Length, 1);
                }
            }
            var parameters = new SQLiteBrilaTraCandidateProteoformProvider.Parameters(Tolerance.Create(10));
            parameters.EnsureDefaultValues();
            var tags = new[] { Tag.CreateTag("WETMHY", new AminoAcids()) };

            var hit = Assert.Single(new SequenceTagSearch(tags, new SQLiteBrilaTraCandidateProteoformProvider(path, Core, parameters, null, null, null)).Run());
            Assert.Equal(41, hit.MatchingGeneId);

            // the second stage asks the database again for the genes the tags hit
            var restricted = new SQLiteBrilaTraCandidateProteoformProvider(path, Core, parameters, new[] { hit.MatchingGeneId }, null, null);
            Assert.Equal(new[] { "GSAKWETMHYKR" }, restricted.GetCandidates(null).Select(c => c.Proteoform.Sequence));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
