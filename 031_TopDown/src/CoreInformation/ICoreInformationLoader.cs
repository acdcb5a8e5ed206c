using System;
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.CoreInformation
{
    /// <summary>
    /// Writes the core reference data (residues, elements, modifications and their sets, types and
    /// groups, cleavage rules, ion types, fragmentation methods, common masses) into a store; nothing
    /// is kept until Commit.
    /// </summary>
    public interface ICoreInformationLoader : IDisposable
    {
        void LoadAminoAcids(IEnumerable<IResidue> aminoAcids);

        void LoadCleavageRules(IEnumerable<ICleavageRule> cleavageRules);

        void LoadCommonMass(string id, double monoisotopicMass, double averageMass);

        void LoadElements(IEnumerable<IElement> elements);

        void LoadEnum<T>();

        void LoadFragmentationMethods(IEnumerable<IFragmentationMethod> fragmentationMethods);

        void LoadIonTypes(IEnumerable<IIonType> ionTypes);

        void LoadIonTypeFragmentationMethodMapping(IIonType ionType, IFragmentationMethod fragmentationMethod);

        IModificationGroup LoadModificationGroup(string name, bool isSystemGroup = false);

        void LoadModificationGroupMap(IModification modification, IModificationGroup group);

        void LoadModifications(params IModification[] modifications);

        void LoadModifications(IEnumerable<IModification> modifications);

        void LoadModificationSet(IModificationSet modificationSet);

        IModificationType LoadModificationType(string name, string color);

        void Commit();
    }
}
