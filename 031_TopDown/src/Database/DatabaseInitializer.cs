/*
 * Fills a repository from a fresh MockCoreInformationProvider in a fixed order: elements, residues
 * and ion types, then, when requested, fragmentation methods and their ion-type mappings, then
 * four common masses, then, when requested, modifications. The mapping step reads stored methods
 * and ion types back from the repository, so it has to run after those are loaded.
 */
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using TopDown.Tests;

namespace TopDown.Database
{
    /// <summary>
    /// Writes the standard reference data (elements, residues, ion types, fragmentation methods and
    /// their ion types, common masses, modifications) into a project file's core information.
    /// </summary>
    internal class DatabaseInitializer
    {
        public void InitializeCoreDatabase(ICoreInformationRepository repository, bool loadModifications, bool loadFragmentationMethods)
        {
            var provider = new MockCoreInformationProvider();

            repository.LoadElements(provider.GetElements());
            // Residues that are already the program's own IResidue pass through as they are. Any
            // other residue is wrapped in an AminoAcid with both masses taken from it and empty
            // strings in its remaining text fields.
            repository.LoadAminoAcids(provider.GetResidues()
                .Select(r => r as Interfaces.IResidue ?? new AminoAcid(r.Symbol, string.Empty, r.Name,
                    r.GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic), r.GetMass(TopDownProteomics.Chemistry.MassType.Average), string.Empty))
                .ToList());
            repository.LoadIonTypes(provider.GetIonTypes().Select(x => new IonType(x)).ToList());

            if (loadFragmentationMethods)
            {
                repository.LoadFragmentationMethods(provider.GetFragmentationMethods().Select(x => new FragmentationMethod(x)).ToList());
                // Runs only after the methods are stored, because it looks each one up in the
                // repository by id.
                LoadFragmentationMethodMappings(provider, repository);
            }

            // These masses have a single value, so the same number is stored as both the
            // monoisotopic and the average mass.
            repository.LoadCommonMass("proton", provider.GetProtonMass(), provider.GetProtonMass());
            repository.LoadCommonMass("neutron", provider.GetNeutronMass(), provider.GetNeutronMass());
            repository.LoadCommonMass("electron", provider.GetElectronMass(), provider.GetElectronMass());
            repository.LoadCommonMass("isotope_difference", provider.GetIsotopeDifferenceMass(), provider.GetIsotopeDifferenceMass());

            if (loadModifications)
            {
                LoadCustomModifications(repository);
            }
        }

        /// <summary>
        /// Maps each stored fragmentation method to the stored ion types the provider gives for it.
        /// </summary>
        public void LoadFragmentationMethodMappings(ICoreInformationProvider provider, ICoreInformationRepository repository)
        {
            foreach (var method in provider.GetFragmentationMethods())
            {
                var storedMethod = repository.GetFragmentationMethod(method.Id);

                foreach (var ionType in provider.GetIonTypesByFragmentationMethodId(method.Id))
                {
                    // The stored ion type is found by its ion pair and terminus, so the ion types
                    // loaded earlier must include every pair and terminus that the provider gives
                    // for this method.
                    repository.LoadIonTypeFragmentationMethodMapping(repository.GetIonType(ionType.IonPair, ionType.Terminus), storedMethod);
                }
            }
        }

        /// <summary>
        /// Stores the modifications the standard provider defines.
        /// </summary>
        public void LoadCustomModifications(ICoreInformationRepository repository)
        {
            // Builds a separate provider. OfType keeps only concrete Modification objects, so any
            // other IModification the provider returns is not stored.
            repository.LoadModifications(new MockCoreInformationProvider().GetModifications().OfType<Modification>().ToList());
        }
    }
}
