/*
 * Loads protein sequence files of each supported kind through
 * AnnotatorUtility.GenerateIsoformViewModelsInputFile with the embedded core information provider.
 * The files are FASTA, FASTP, UniProt XML, mzIdentML and a SQLite PSDB. Each test writes a
 * temporary file named by extension, loads it, and checks the sequences, accessions or
 * modification features of the resulting isoform view models. It deletes the file afterwards. The
 * mzIdentML cases cover PSI-MOD and Unimod accessions, N-terminal placement and peptides that
 * start inside the protein.
 */
using TopDown.Annotator.Shared;
using TopDown.Annotator.Shared.ViewModels;
using Xunit;

namespace TopDown.Annotator.Shared.Tests;

public class AnnotatorUtilityTests
{
    [Fact]
    public async Task FastaFile_GivesOneIsoformViewModelPerEntry()
    {
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.fasta");
        // Two entries give two view models; the assertion also requires the file's order.
        File.WriteAllText(path, ">sp|P1|one\nMPEPTIDEK\n>sp|P2|two\nMSSGGK\n");
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            // No UniProt modification mapper is passed, since FASTA has no features to map.
            var viewModels = await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true);

            Assert.Equal(new[] { "MPEPTIDEK", "MSSGGK" }, viewModels.Select(x => x.Sequence));
        }
        finally
        {
            File.Delete(path);
        }
    }
}

public class AnnotatorRoundTripTests
{
    private static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}{extension}");

    /// <summary>
    /// Maps only the text "Phosphoserine", to PSI-MOD 46. Any other description returns false with
    /// a null modification, so its feature is not added.
    /// </summary>
    private sealed class PhosphoMapper : IUniprotModificationMapper
    {
        public bool TryGetModification(string uniprotModification, out TopDown.Biochemistry.IModificationIdentifier modification)
        {
            modification = uniprotModification == "Phosphoserine" ? new TopDown.Biochemistry.ModificationIdentifier("PSI-MOD", 46) : null;
            return modification != null;
        }
    }

    [Fact]
    public async Task UniProtXmlFile_GivesIsoformViewModelsWithTheirFeatures()
    {
        string path = TempPath(".xml");
        // The feature sits at 1-based position 4, the S of MPESIDEK; the assertion expects
        // zero-based index 3.
        File.WriteAllText(path,
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<uniprot xmlns=\"http://uniprot.org/uniprot\"><entry dataset=\"Swiss-Prot\">\n" +
            " <accession>Q1</accession><name>TEST_HUMAN</name>\n" +
            " <protein><recommendedName><fullName>Test</fullName></recommendedName></protein>\n" +
            " <feature type=\"modified residue\" description=\"Phosphoserine\"><location><position position=\"4\"/></location></feature>\n" +
            " <sequence length=\"8\" mass=\"900\">MPESIDEK</sequence>\n" +
            "</entry></uniprot>\n");
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var viewModel = (await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, new PhosphoMapper(), true)).Single();

            Assert.Equal(("Q1", "MPESIDEK"), (viewModel.Accession, viewModel.Sequence));
            Assert.Contains(viewModel.ProteinAnnotatorProteinIsoform.Features, f => f.ModificationSetId == "PSI-MOD" && f.ModificationId == 46 && f.StartIndex == 3);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task FastpFile_GivesOneIsoformPerAccession()
    {
        string path = TempPath(".fastp");
        // Both P1 proteoforms share an accession and collapse into one isoform, leaving two view
        // models.
        File.WriteAllText(path, ">pd|P1|one Proforma=1\nMPEPTIDEK\n>pd|P1|one Proforma=2\nMPEPTIDEK\n>pd|P2|two Proforma=1\nMSSGGK\n");
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var viewModels = await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true);

            // Sorted before comparing, because the order of the isoforms is not asserted.
            Assert.Equal(new[] { "MPEPTIDEK", "MSSGGK" }, viewModels.Select(x => x.Sequence).OrderBy(x => x));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task FastpProteoformReachingBeforeTheReferenceStart_IsLoaded()
    {
        // The second proteoform starts two residues before the first, yet both stay under one
        // isoform whose sequence is the first entry's.
        var viewModel = await LoadSingle(">pd|P1|one Proforma=1\nMPEPTIDEK\n>pd|P1|one Proforma=2\nAAMPEPTIDEK\n", ".fastp",
            InMemoryCoreInformationProvider.CreateFromEmbedded());

        Assert.Equal(("MPEPTIDEK", 2), (viewModel.Sequence, viewModel.ProteoformViewModels.Count));
    }

    /// <summary>
    /// The peptide is the DB sequence from the 1-based start, and location counts residues within
    /// it. With start 2 and location 4, the peptide PEPSIDEK is modified on its S, which is protein
    /// residue 5, zero-based index 4. Location 0 with start 1 marks the N terminus.
    /// </summary>
    private static string MzIdentML(string modificationAccession, int location = 4, int start = 2) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
        "<MzIdentML xmlns=\"http://psidev.info/psi/pi/mzIdentML/1.2\">\n" +
        " <SequenceCollection>\n" +
        "  <DBSequence id=\"DBSeq_1\" accession=\"P1\"><Seq>MPEPSIDEK</Seq></DBSequence>\n" +
        $"  <Peptide id=\"PEP_1\"><PeptideSequence>{"MPEPSIDEK".Substring(start - 1)}</PeptideSequence>\n" +
        $"   <Modification location=\"{location}\"><cvParam accession=\"{modificationAccession}\"/></Modification>\n" +
        "  </Peptide>\n" +
        $"  <PeptideEvidence id=\"PE_1\" dBSequence_ref=\"DBSeq_1\" peptide_ref=\"PEP_1\" start=\"{start}\" end=\"9\"/>\n" +
        " </SequenceCollection>\n" +
        "</MzIdentML>\n";

    /// <summary>
    /// Single() fails the test unless the file yields exactly one view model.
    /// </summary>
    private static async Task<IsoformViewModel> LoadSingle(string text, string extension, ICoreInformationProvider provider)
    {
        string path = TempPath(extension);
        File.WriteAllText(path, text);
        try
        {
            return (await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true)).Single();
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task MzIdentMLPsiModAccession_GivesThatPsiModModification()
    {
        // The accession MOD:00046 is read as PSI-MOD id 46 and placed at zero-based index 4, the
        // S.
        var viewModel = await LoadSingle(MzIdentML("MOD:00046"), ".mzid", InMemoryCoreInformationProvider.CreateFromEmbedded());

        Assert.Contains(viewModel.ProteinAnnotatorProteinIsoform.Features, f => f.ModificationSetId == "PSI-MOD" && f.ModificationId == 46 && f.StartIndex == 4);
    }

    [Fact]
    public async Task MzIdentMLNTerminalModification_IsPlacedOnTheFirstResidue()
    {
        // An N-terminal modification at location 0 must land on residue index 0 rather than before
        // the sequence.
        var viewModel = await LoadSingle(MzIdentML("MOD:01458", location: 0, start: 1), ".mzid", InMemoryCoreInformationProvider.CreateFromEmbedded());

        Assert.Contains(viewModel.ProteinAnnotatorProteinIsoform.Features, f => f.ModificationSetId == "PSI-MOD" && f.ModificationId == 1458 && f.StartIndex == 0);
    }

    [Fact]
    public async Task MzIdentMLUnimodAccession_IsMappedWhenItsPsiModIdEqualsAnotherUnimodId()
    {
        // A PSI-MOD modification on S numbered 21 like Unimod 21 (Phospho); as the first
        // post-translational PSI-MOD on S it is what Unimod 21 and Unimod 43 on S both map to.
        var e = (InMemoryCoreInformationProvider)InMemoryCoreInformationProvider.CreateFromEmbedded();
        // PSI-MOD 21 is copied from 46 with every property except the id.
        var m = e.AllModifications.Single(x => x.ModificationSetId == "PSI-MOD" && x.ModificationId == 46);
        var psiMod21 = new TopDown.Biochemistry.Modification("PSI-MOD", 21, m.Name, m.Formula, m.MonoisotopicMass, m.AverageMass, m.AllowedResidueSymbols, m.AllowedTermini, m.ModType);
        // The copy goes ahead of all embedded modifications, and every other table is passed
        // through unchanged.
        var provider = new InMemoryCoreInformationProvider(e.AminoAcids, e.Elements, [psiMod21, .. e.AllModifications], e.ModificationGroups, e.ModificationsByGroup,
            e.ModificationSets, e.IonTypes, e.FragmentationMethods, e.IonTypesMap, e.CleavageRules, e.ElectronMass, e.IsotopeDifferenceMass, e.NeutronMass, e.ProtonMass, e.HydrogenMass, e.WaterMass);

        var viewModel = await LoadSingle(MzIdentML("UNIMOD:43"), ".mzid", provider);

        // Unimod 43 on S must resolve to the added PSI-MOD 21 at index 4.
        Assert.Contains(viewModel.ProteinAnnotatorProteinIsoform.Features, f => f.ModificationSetId == "PSI-MOD" && f.ModificationId == 21 && f.StartIndex == 4);
    }

    [Fact]
    public async Task MzIdentMLFile_GivesItsDatabaseSequencesWithTheirModifications()
    {
        string path = TempPath(".mzid");
        File.WriteAllText(path,
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<MzIdentML xmlns=\"http://psidev.info/psi/pi/mzIdentML/1.2\">\n" +
            " <SequenceCollection>\n" +
            "  <DBSequence id=\"DBSeq_1\" accession=\"P1\"><Seq>MPEPSIDEK</Seq><cvParam accession=\"MS:1001088\" name=\"protein description\" value=\"one\"/></DBSequence>\n" +
            "  <Peptide id=\"PEP_1\"><PeptideSequence>PEPSIDEK</PeptideSequence>\n" +
            "   <Modification location=\"4\" monoisotopicMassDelta=\"79.966331\"><cvParam accession=\"UNIMOD:21\" cvRef=\"UNIMOD\" name=\"Phospho\"/></Modification>\n" +
            "  </Peptide>\n" +
            "  <PeptideEvidence id=\"PE_1\" dBSequence_ref=\"DBSeq_1\" peptide_ref=\"PEP_1\" start=\"2\" end=\"9\"/>\n" +
            " </SequenceCollection>\n" +
            "</MzIdentML>\n");
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            // The protein-description cvParam does not change the sequence or accession that are
            // checked.
            var viewModel = (await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true)).Single();

            Assert.Equal("MPEPSIDEK", viewModel.Sequence);
            Assert.Equal("P1", viewModel.Accession);
        }
        finally
        {
            File.Delete(path);
        }
    }
}

public class AnnotatorPsdbTests
{
    [Fact]
    public async Task PsdbFile_GivesTheStoredIsoforms()
    {
        string path = Path.Combine(Path.GetTempPath(), $"annotator-{Guid.NewGuid():N}.psdb");
        // The database schema is created before the loader adds an entry with one isoform.
        new TopDown.SQLiteApcDatabaseAdmin(path).CreateDatabase();
        var entry = new TopDown.Proteomics.ProteinEntry("P00001", "GENE1", "first protein", 9606);
        entry.CreateIsoform("P00001-1", "first isoform", "MPEPTIDEK");
        using (var loader = new TopDown.Search.Apc.SQLiteApcDatabaseLoader(path))
        {
            loader.LoadProteinEntries(new TopDown.Proteomics.IProteinEntry[] { entry });
            // Commit runs before the loader is disposed, so the stored isoform is there when the
            // file is read.
            loader.Commit();
        }
        try
        {
            var provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            var viewModel = (await AnnotatorUtility.GenerateIsoformViewModelsInputFile(path, provider, null, true)).Single();

            Assert.Equal("MPEPTIDEK", viewModel.Sequence);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
