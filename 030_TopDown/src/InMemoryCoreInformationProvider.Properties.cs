using MathNet.Numerics;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.Encodings.Web;
using System.Collections.Concurrent;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown
{
    /// <summary>
    /// Represents core information provider AA, element, modification information for top-down proteomics.
    /// </summary>
    public partial class InMemoryCoreInformationProvider
    {
        #region Public Properties

        /// <summary>
        /// Gets the amino acids.
        /// </summary>
        /// <value>
        /// The amino acids.
        /// </value>
        public Residue[] AminoAcids { get; private set; }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <value>
        /// The elements.
        /// </value>
        public ElementForJson[] Elements { get; private set; }

        /// <summary>
        /// Gets the modifications.
        /// </summary>
        /// <value>
        /// The modifications.
        /// </value>
        public Modification[] AllModifications { get; private set; } 

        /// <summary>
        /// Gets the residue modifications.
        /// </summary>
        /// <value>
        /// The residue modifications.
        /// </value>
        [JsonIgnore]
        public Modification[] ResidModifications { get; private set; } 

        /// <summary>
        /// Gets the PSI-mod modifications.
        /// </summary>
        /// <value>
        /// The psi-mod modifications.
        /// </value>
        [JsonIgnore]
        public Modification[] PsiModModifications { get; private set; } 

        /// <summary>
        /// Gets the unimod modifications.
        /// </summary>
        /// <value>
        /// The unimod modifications.
        /// </value>
        [JsonIgnore]
        public Modification[] UnimodModifications { get; private set; }

        /// <summary>
        /// Gets the other modifications.
        /// </summary>
        /// <value>
        /// The other modifications.
        /// </value>
        [JsonIgnore]
        public Dictionary<(string chemicalFormula, int count), Modification> OtherModifications { get; private set; }

        /// <summary>
        /// Gets the modificationGroups.
        /// </summary>
        /// <value>
        /// The modificationGroups.
        /// </value>
        public ModificationGroup[] ModificationGroups { get; private set; }

        /// <summary>
        /// Gets the modifications by modification group.
        /// </summary>
        /// <value>
        /// The modifications per modification group.
        /// </value>
        public Modification[][] ModificationsByGroup { get; private set; }

        /// <summary>
        /// Gets the modification set.
        /// </summary>
        /// <value>
        /// The modification set.
        /// </value>
        public ModificationSet[] ModificationSets { get; private set; }

        /// <summary>
        /// Gets the ion types.
        /// </summary>
        /// <value>
        /// The ion types.
        /// </value>
        public IonType[] IonTypes { get; private set; }

        /// <summary>
        /// Gets the fragmentation methods.
        /// </summary>
        /// <value>
        /// The fragmentation methods.
        /// </value>
        public Dictionary<string, FragmentationMethod> FragmentationMethods { get; private set; }

        /// <summary>
        /// Gets the ion map.
        /// </summary>
        /// <value>
        /// The ion map.
        /// </value>
        public Dictionary<string, List<IonType>> IonTypesMap { get; private set; }

        /// <summary>
        /// Gets the cleavage rules.
        /// </summary>
        /// <value>
        /// The cleavage rules.
        /// </value>
        public CleavageRule[] CleavageRules { get; private set; }

        /// <summary>
        /// Gets the mass of an electron.
        /// </summary>
        /// <value>
        /// The mass of an electron.
        /// </value>
        public double ElectronMass { get; private set; }

        /// <summary>
        /// Gets the isotope difference mass.
        /// </summary>
        /// <value>
        /// The isotope difference mass.
        /// </value>
        public double IsotopeDifferenceMass { get; private set; }

        /// <summary>
        /// Gets the neutron mass.
        /// </summary>
        /// <value>
        /// The neutron mass.
        /// </value>
        public double NeutronMass { get; private set; }

        /// <summary>
        /// Gets the mass of a proton.
        /// </summary>
        /// <value>
        /// The mass of a proton.
        /// </value>
        public double ProtonMass { get; private set; } 

        /// <summary>
        /// Gets the mass of a hydrogen atom.
        /// </summary>
        /// <value>
        /// The mass of a hydrogen atom.
        /// </value>
        public MassPair HydrogenMass { get; private set; }

        /// <summary>
        /// Gets the water mass.
        /// </summary>
        /// <value>
        /// The water mass.
        /// </value>
        public MassPair WaterMass { get; private set; }

        #endregion
    }
}
