using System.Linq;
using TopDown;
using TopDown.CoreInformation;

/// <summary>
/// Loads the embedded core information (elements, residues, modifications, ion types, fragmentation methods,
/// cleavage rules, common masses) into a new report with the code's own loader: the viewer reads them from the
/// report (its core-information provider), e.g. the ion types of the matched ions.
/// </summary>
public static class ReportCoreInformation
{
    public static void Load(string reportPath)
    {
        var core = InMemoryCoreInformationProvider.CreateFromEmbedded();
        using var loader = new SQLiteCoreInformationLoader(reportPath);
        loader.LoadElements(core.GetElements());
        loader.LoadAminoAcids(core.GetResidues());
        foreach (var set in core.GetModificationSets())
        {
            loader.LoadModificationSet(set);
        }
        loader.LoadModifications(core.GetModifications());
        loader.LoadIonTypes(core.GetIonTypes());
        loader.LoadFragmentationMethods(core.GetFragmentationMethods());
        foreach (var method in core.GetFragmentationMethods())
        {
            foreach (var ionType in core.GetIonTypesByFragmentationMethodId(method.Id))
            {
                loader.LoadIonTypeFragmentationMethodMapping(ionType, method);
            }
        }
        loader.LoadCleavageRules(core.GetCleavageRules());
        loader.LoadCommonMass("water", core.GetWaterMass(MassType.Monoisotopic), core.GetWaterMass(MassType.Average));
        loader.LoadCommonMass("hydrogen", core.GetHydrogenMass(MassType.Monoisotopic), core.GetHydrogenMass(MassType.Average));
        loader.LoadCommonMass("proton", core.GetProtonMass(), core.GetProtonMass());
        loader.LoadCommonMass("electron", core.GetElectronMass(), core.GetElectronMass());
        loader.LoadCommonMass("neutron", core.GetNeutronMass(), core.GetNeutronMass());
        loader.LoadCommonMass("isotope_difference", core.GetIsotopeDifferenceMass(), core.GetIsotopeDifferenceMass());
        loader.Commit();
    }
}
