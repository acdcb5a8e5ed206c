using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown
{
    /// <summary>
    /// The reference data a search works with: elements and residues, modifications with their
    /// groups and sets, ion types per fragmentation method, cleavage rules and common masses.
    /// </summary>
    public interface ICoreInformationProvider : IElementProvider, TopDownProteomics.Biochemistry.IResidueProvider, IModificationProvider
    {
        IModification GetModification(IModificationIdentifier modification);

        IEnumerable<IModification> GetModifications();

        IEnumerable<IModificationGroup> GetModificationGroups();

        IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group);

        IEnumerable<IModificationSet> GetModificationSets();

        IIonType GetIonType(IonPair pair, Terminus terminus);

        IEnumerable<IIonType> GetIonTypes();

        IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId);

        IFragmentationMethod GetFragmentationMethod(string id);

        IEnumerable<IFragmentationMethod> GetFragmentationMethods();

        IEnumerable<ICleavageRule> GetCleavageRules();

        double GetWaterMass(MassType massType);

        double GetHydrogenMass(MassType massType);

        double GetProtonMass();

        double GetElectronMass();

        double GetNeutronMass();

        /// <summary>
        /// Mass difference between neighbouring isotope peaks (about 1.00335 Da).
        /// </summary>
        double GetIsotopeDifferenceMass();
    }
}
