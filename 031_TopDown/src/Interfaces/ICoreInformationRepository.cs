/*
 * Declares bulk loads into a core-information store and two lookups that read back ion types and
 * fragmentation methods; as an IUnitOfWork, its loads belong to the repository's transaction,
 * which Commit keeps and Rollback drops.
 */
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Writes the core information (residues, modifications, ion types, ...) of a project or report file
    /// </summary>
    public interface ICoreInformationRepository : IUnitOfWork
    {
        void LoadElements(IEnumerable<TopDownProteomics.Chemistry.IElement> elements);

        void LoadAminoAcids(IEnumerable<IResidue> aminoAcids);

        void LoadModifications(IEnumerable<Modification> modifications);

        void LoadIonTypes(IEnumerable<IonType> ionTypes);

        void LoadFragmentationMethods(IEnumerable<FragmentationMethod> fragmentationMethods);

        /// <summary>
        /// Each call takes one ion type and one fragmentation method.
        /// </summary>
        void LoadIonTypeFragmentationMethodMapping(IonType ionType, FragmentationMethod fragmentationMethod);

        void LoadCommonMass(string id, double monoisotopicMass, double averageMass);

        /// <summary>
        /// The ion type is found from its ion pair together with the terminus it belongs to.
        /// </summary>
        IonType GetIonType(IonPair pair, Terminus terminus);

        FragmentationMethod GetFragmentationMethod(string id);
    }
}
