/*
 * Checks the embedded core information provider: water, residue, formula and modification masses,
 * modification groups and ion types, and the rejection of a JSON file with a mass removed. It then
 * checks tryptic digestion, a three-set Venn layout, instrument file name parsing, and copying one
 * provider's tables into an InMemoryCoreInformationProvider.
 */
using System.IO;
using TopDown.Biochemistry;
using TopDown.Diagrams;
using TopDown.Digestion;
using TopDown.NamingConvention;
using Xunit;

namespace TopDown.Tests;

public class ModelTests
{
    [Fact]
    public void EmbeddedProvider_GivesWaterResidueAndModificationMasses()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

        Assert.Equal(18.010565, provider.GetWaterMass(MassType.Monoisotopic), 5);
        Assert.Equal(18.0153, provider.GetWaterMass(MassType.Average), 3);
        Assert.Equal(57.021464, provider.GetResidue('G').GetMass(MassType.Monoisotopic), 5);
        Assert.Equal(128.094963, provider.GetResidue('K').GetMass(MassType.Monoisotopic), 5);
        // formulas are parsed against the provider's own elements once loaded
        Assert.Equal(150.953636, provider.GetResidue('U').GetChemicalFormula().GetMass(MassType.Monoisotopic), 4);

        var phospho = provider.GetModification(new ModificationIdentifier("Unimod", 21));
        Assert.Equal(79.966331, phospho.GetDeltaMass(MassType.Monoisotopic), 5);
    }

    [Fact]
    public void EmbeddedProvider_GroupMembersAreTheSetInstances()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

        var group = provider.GetModificationGroups().Single(g => g.Name == "Phosphorylation");
        var members = provider.GetModificationsByGroup(group).ToList();

        Assert.Equal(3, members.Count);
        // Assert.Same requires the group member to be the very object the provider returns by id,
        // not an equal copy.
        Assert.Same(provider.GetModification(new ModificationIdentifier("PSI-MOD", 46)), members.Single(m => m.ModificationId == 46));
        // HCD gives exactly two ion types, B then Y.
        Assert.Equal(new[] { "B", "Y" }, provider.GetIonTypesByFragmentationMethodId("HCD").Select(i => i.Id));
    }

    [Fact]
    public void CreateFromJson_MissingMassIsRejected()
    {
        var json = new StreamReader(typeof(InMemoryCoreInformationProvider).Assembly
            .GetManifestResourceStream("TopDown.encodedInMemoryCoreInformationProvider.json")!).ReadToEnd();
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // Renaming the key leaves the JSON without a proton mass, which CreateFromJson must
        // reject.
        File.WriteAllText(path, json.Replace("\"ProtonMass\":", "\"UnusedProtonMass\":"));
        try
        {
            Assert.Throws<ArgumentException>(() => InMemoryCoreInformationProvider.CreateFromJson(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void TrypsinDigest_CutsAfterKAndRButNotBeforeP()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        ICleavageRule trypsin = provider.GetCleavageRules().Single(r => r.Description == "Trypsin");

        var digestor = new ProteinDigestor(provider, MassType.Monoisotopic);
        // The proline after the K at position 4 blocks that cut, so the only inner cleavage site
        // is after the R at position 9. The pieces are 1 to 9 and 10 to 13, and one missed
        // cleavage joins them.
        var peptides = digestor.DigestProtein("AAAKPAAARAAAK", trypsin, maximumMissCleavages: 1, minimumMass: 0);

        // Peptides come grouped by start: both pieces starting at residue 1 first, then the end
        // piece.
        Assert.Equal(new[] { "AAAKPAAAR", "AAAKPAAARAAAK", "AAAK" }, peptides.Select(p => p.Sequence));
        Assert.Equal(new[] { 0, 1, 0 }, peptides.Select(p => p.MissedCleavages));
        // Positions in the description are one-based and inclusive.
        Assert.StartsWith("Trypsin digest [1-9]", peptides[0].Description);

        // the mass window drops the short end piece (AAAK, about 359 Da)
        var heavy = digestor.DigestProtein("AAAKPAAARAAAK", trypsin, maximumMissCleavages: 1);
        Assert.DoesNotContain(heavy, p => p.Sequence == "AAAK");
    }

    [Fact]
    public void TrypsinDigest_CutsAfterALysineAtTheFirstResidue()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        ICleavageRule trypsin = provider.GetCleavageRules().Single(r => r.Description == "Trypsin");

        var peptides = new ProteinDigestor(provider, MassType.Monoisotopic).DigestProtein("KAAAAR", trypsin, maximumMissCleavages: 0, minimumMass: 0);

        // A K in first place still gives a one-residue peptide.
        Assert.Equal(new[] { "K", "AAAAR" }, peptides.Select(p => p.Sequence));
    }

    [Fact]
    public void ThreeSetVennLayout_RegionsSplitTheUnion()
    {
        var a = new VennSet<int>("a", Enumerable.Range(1, 10).ToList());
        var b = new VennSet<int>("b", Enumerable.Range(6, 10).ToList());
        // a holds 1 to 10 and b holds 6 to 15; c adds only 20 to their union, giving 16 distinct
        // members.
        var c = new VennSet<int>("c", new List<int> { 1, 2, 3, 11, 12, 20 });

        var layout = VennLayout<int>.GetVennLayout(a, b, c);

        var circles = layout.VennCircles.ToList();
        Assert.Equal(3, circles.Count);
        // areas follow the set sizes
        Assert.Equal(10.0 / 6.0, Math.Pow(circles[0].Radius / circles[2].Radius, 2), 6);
        var regions = layout.VennRegions.ToList();
        Assert.Equal(7, regions.Count);
        Assert.Equal(16, regions.Sum(r => r.Count));
        // 1, 2 and 3 lie in a, and 11 and 12 lie in b, leaving 20 alone in c. No member of c lies
        // in 6 to 10, so the triple region is empty.
        Assert.Equal(new[] { 20 }, regions.Single(r => r.Include.Count() == 1 && r.Include.First() == c).Objects);
        Assert.Empty(regions.Single(r => r.Include.Count() == 3).Objects);
    }

    [Fact]
    public void FileNameParse_DateUserProjectAndFields()
    {
        var parser = new InstrumentFileNameParser();

        var info = parser.GetBasicInstrumentFileInfo("/data/20240131_jdoe_liver_block1_biorep2.raw");

        // The name splits on underscores into date, user, project and then custom fields; the
        // folder and the extension play no part.
        Assert.Equal(new DateTime(2024, 1, 31), info.Date);
        Assert.Equal("jdoe", info.User);
        Assert.Equal("liver", info.Project);
        Assert.Equal(new[] { "block1", "biorep2" }, info.CustomFieldList);
        // A first field of seven digits does not read as a date, so parsing throws.
        Assert.Throws<InvalidInstrumentFileNameException>(() => parser.GetBasicInstrumentFileInfo("2024131_jdoe_liver.raw"));
    }
}

public class CoreInformationCopyTests
{
    [Fact]
    public void InMemoryProvider_CopiesAnotherProvidersTables()
    {
        var source = new MockCoreInformationProvider();

        // Copies the source's tables; each value is then compared against the source read
        // directly.
        var copy = new InMemoryCoreInformationProvider(source);

        Assert.Equal(source.GetWaterMass(MassType.Monoisotopic), copy.GetWaterMass(MassType.Monoisotopic), 9);
        Assert.Equal(source.GetResidue('W').GetMass(MassType.Average), copy.GetResidue('W').GetMass(MassType.Average), 9);
        Assert.Equal(source.GetModifications().Count(), copy.GetModifications().Count());
        Assert.Equal(source.GetCleavageRules().Single().Description, copy.GetCleavageRules().Single().Description);
    }
}
