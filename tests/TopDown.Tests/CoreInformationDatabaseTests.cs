/*
 * Copies the embedded core information into a SQLite file and reads it back. The admin creates the
 * schema, and one loader fills elements, amino acids, modification sets, modifications and the
 * water mass before Commit. The loader is disposed before a SQLite provider opens the same path,
 * and that provider is then compared with the embedded source.
 */
using TopDown.CoreInformation;
using TopDownProteomics.Chemistry;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// The core information in SQLite: a database made by its admin and filled by its loader from the embedded
/// provider gives the same reference data back through the SQLite provider.
/// </summary>
public class CoreInformationDatabaseTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("coreinfo").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void SQLiteCoreInformation_LoadedFromTheEmbeddedProvider_GivesTheSameResiduesElementsAndModifications()
    {
        var embedded = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var path = Path.Combine(_dir, "core.db");
        new SQLiteCoreInformationDatabaseAdmin(path).CreateDatabase();
        using (var loader = new SQLiteCoreInformationLoader(path))
        {
            loader.LoadElements(embedded.GetElements());
            loader.LoadAminoAcids(embedded.GetResidues());
            // Modification sets go in before the modifications; the provider later finds a
            // modification by its set id together with its own id.
            foreach (var set in embedded.GetModificationSets())
                loader.LoadModificationSet(set);
            loader.LoadModifications(embedded.GetModifications());
            loader.LoadCommonMass("water", embedded.GetWaterMass(MassType.Monoisotopic), embedded.GetWaterMass(MassType.Average));
            loader.Commit();
        }

        var sqlite = new SQLiteCoreInformationProvider(path);

        // Masses are rounded to six decimals and both sides are ordered by symbol, so small
        // precision differences and SQLite row order cannot fail the comparison.
        Assert.Equal(embedded.GetElements().Select(e => (e.Symbol, Math.Round(e.GetMass(MassType.Monoisotopic), 6))).OrderBy(x => x.Symbol),
            sqlite.GetElements().Select(e => (e.Symbol, Math.Round(e.GetMass(MassType.Monoisotopic), 6))).OrderBy(x => x.Symbol));
        Assert.Equal(embedded.GetResidues().Select(r => (r.Symbol, Math.Round(r.GetChemicalFormula().GetMass(MassType.Monoisotopic), 6))).OrderBy(x => x.Symbol),
            sqlite.GetResidues().Select(r => (r.Symbol, Math.Round(r.GetChemicalFormula().GetMass(MassType.Monoisotopic), 6))).OrderBy(x => x.Symbol));

        var modifications = embedded.GetModifications().ToList();
        // Only the number of modifications is compared in full. One phosphorylation, found by a
        // case-insensitive name match, is checked field by field after being looked up by set and
        // id.
        Assert.Equal(modifications.Count, sqlite.GetModifications().Count());
        var phospho = modifications.First(m => m.Name.Contains("phospho", StringComparison.OrdinalIgnoreCase));
        var stored = sqlite.GetModification(phospho.ModificationSetId, phospho.ModificationId);
        Assert.Equal(phospho.Name, stored.Name);
        Assert.Equal(phospho.GetDeltaMass(MassType.Monoisotopic), stored.GetDeltaMass(MassType.Monoisotopic), 6);
        // The average water mass read back must agree with the embedded value to nine decimal
        // places.
        Assert.Equal(embedded.GetWaterMass(MassType.Average), sqlite.GetWaterMass(MassType.Average), 9);
    }
}
