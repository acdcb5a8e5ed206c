/*
 * Round-trips protein data through two writers and checks the output with the matching parsers.
 * Entry builds one protein whose ten-residue isoform carries a PTM, a disulfide bond and a chain.
 * That entry is written as UniProt XML and read back twice: once by the raw XML parser, and once
 * by the database parser, which needs PtmListMapper to turn the UniProt description back into a
 * modification. A second XML test writes a substitution feature, and the FASTA test writes one
 * record per proteoform. Each test writes its own temp file and deletes it in finally.
 */
using ProSightAnnotator.Core;
using TopDown.Biochemistry;
using TopDown.IO;
using TopDown.IO.Fasta;
using TopDown.IO.UniProt;
using TopDown.Proteomics;
using Xunit;

namespace ProSightAnnotator.Core.Tests;

public class WriterTests
{
    /// <summary>
    /// Maps only the description "Phosphoserine", to PSI-MOD 46, the same pair the entry's PTM
    /// uses, so the round trip can compare them; any other description yields null and false.
    /// </summary>
    private sealed class PtmListMapper : TopDown.IUniprotModificationMapper
    {
        public bool TryGetModification(string uniprotModification, out IModificationIdentifier modification)
        {
            modification = uniprotModification == "Phosphoserine" ? new ModificationIdentifier("PSI-MOD", 46) : null;
            return modification != null;
        }
    }

    /// <summary>
    /// Feature indices here are zero-based: in MASCKLSTCW index 2 is S, and indices 3 and 8 are the
    /// two C residues. The XML holds these as positions 3, 4 and 9.
    /// </summary>
    private static ProteinEntry Entry()
    {
        var entry = new ProteinEntry("P12345", "GENE1", "Test protein", 9606);
        var isoform = (ProteinIsoform)entry.CreateIsoform("P12345", "Test protein", "MASCKLSTCW");
        isoform.Features = new List<IProteinFeature>
        {
            ProteinFeature.CreatePtm(2, "PSI-MOD", 46),
            ProteinFeature.CreateDisulfideBond(3, 8),
            ProteinFeature.CreateRangeProteinFeature(1, 9, ProteinFeatureType.Chain),
        };
        return entry;
    }

    [Fact]
    public void UniProtXmlWriter_WritesEntriesTheUniProtParserReadsBack()
    {
        // A fresh GUID in the name keeps tests that run at the same time from sharing a file; the
        // finally block removes it even when an assertion fails.
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.xml");
        try
        {
            var provider = TopDown.InMemoryCoreInformationProvider.CreateFromEmbedded();
            new UniProtXmlWriter().WriteEntries(new[] { Entry() }, path, provider);
            Assert.Equal("http://uniprot.org/uniprot", System.Xml.Linq.XDocument.Load(path).Root!.Name.NamespaceName);

            var read = new UniProtXmlParser().Parse(path).Single();
            Assert.Equal("P12345", read.AccessionNumbers.Single());
            Assert.Equal("Test protein", read.RecommendedName.Full);
            Assert.Equal("MASCKLSTCW", read.Sequence);
            var phospho = read.Features.Single(x => x.Type == UniprotFeatureType.ModRes);
            // Zero-based index 2 becomes one-based position 3, the serine, and the feature text is
            // the UniProt name rather than the PSI-MOD id.
            Assert.Equal(("Phosphoserine", 3), (phospho.Description, phospho.StartPosition));
            var bond = read.Features.Single(x => x.Type == UniprotFeatureType.DisulfId);
            Assert.Equal((4, 9), (bond.StartPosition, bond.EndPosition));

            // Through the protein database parser the PTM comes back as the same modification.
            var isoform = new ProteinDatabaseParser().Parse(path, provider, new PtmListMapper(), false).Single().ProteinEntry.Isoforms.Single();
            var ptm = isoform.Features.Single(x => x.Type == ProteinFeatureType.ModifiedResidue);
            // The PTM comes back at index 2 and the chain at 1 to 9, so the one-based XML
            // positions are shifted back on reading.
            Assert.Equal((2, "PSI-MOD", 46), (ptm.StartIndex, ptm.ModificationSetId, ptm.ModificationId));
            Assert.Contains(isoform.Features, x => x.Type == ProteinFeatureType.Chain && x.StartIndex == 1 && x.EndIndex == 9);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void UniProtXmlWriter_WritesACustomMonomerSubstitution()
    {
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.xml");
        try
        {
            var entry = new ProteinEntry("P12345", "GENE1", "Test protein", 9606);
            // Index 4 is K. The replacement W is expected as a feature description at position 5,
            // while the written sequence keeps the original residue.
            var substitution = ProteinFeature.CreateRangeProteinFeature(4, 4, ProteinFeatureType.MonomerSubstitutionCustom);
            substitution.ReplacementSequence = "W";
            ((ProteinIsoform)entry.CreateIsoform("P12345", "Test protein", "MASCKLSTCW")).Features = new List<IProteinFeature> { substitution };
            new UniProtXmlWriter().WriteEntries(new[] { entry }, path, TopDown.InMemoryCoreInformationProvider.CreateFromEmbedded());

            var read = new UniProtXmlParser().Parse(path).Single();
            Assert.Equal("MASCKLSTCW", read.Sequence);
            Assert.Contains(read.Features, x => x.Description == "W" && x.StartPosition == 5);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ProformaFastaWriter_WritesNumberedRecordsTheFastaParserReadsBack()
    {
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.fastp");
        try
        {
            var proteoforms = new List<IProformaChemicalProteoform>
            {
                new ProformaChemicalProteoform("MASCKLSTCW", 1100.0, 1100.5, false),
                new ProformaChemicalProteoform("MAS[Phospho]CKLSTCW", 1180.0, 1180.5, true),
            };
            var provider = TopDown.InMemoryCoreInformationProvider.CreateFromEmbedded();
            // One entry is paired with two proteoforms; the writer emits one record per
            // proteoform, each with the entry's accession.
            new ProformaFastaWriter().WriteEntries(new List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> { Tuple.Create<IProteinEntry, List<IProformaChemicalProteoform>>(Entry(), proteoforms) }, path, provider);

            var records = new FastaParser().Parse(path).ToList();
            Assert.Equal(new[] { "P12345", "P12345" }, records.Select(x => x.AccessionNumber));
            // Descriptions carry the protein name, the OX taxon 9606 and a Proforma counter
            // numbered 1 and 2 in list order. The sequences are the Proforma strings themselves,
            // bracketed modifications included.
            Assert.Equal(new[] { "Test protein OX=9606 Proforma=1", "Test protein OX=9606 Proforma=2" }, records.Select(x => x.Description));
            Assert.Equal("MAS[Phospho]CKLSTCW", records[1].Sequence);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
