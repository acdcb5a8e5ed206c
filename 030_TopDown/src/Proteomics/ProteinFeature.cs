using System;
using System.Globalization;
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    /// <summary>
    /// One class for all feature kinds. Type decides which fields matter; for example,
    /// ReplacementSequence holds residues, a mass text or a formula. Indexes are inclusive at both
    /// ends.
    /// </summary>
    public class ProteinFeature : IProteinFeature
    {
        /// <summary>
        /// Creates a variant feature.
        /// </summary>
        /// <param name="startIndex"> The position in the original sequence where the variant occurs. </param>
        /// <param name="endIndex"> The position in the original sequence where the variant ends. </param>
        /// <param name="replacementSequence"> The sequence of residues that replace the original ones. </param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <returns> A new feature representing a variant. </returns>
        public static ProteinFeature CreateVariant(int startIndex, int endIndex, string replacementSequence, string isoformAccessionFilter = null)
        {
            return new ProteinFeature
            {
                Type = ProteinFeatureType.SequenceVariation,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }
        /// <summary>
        /// Creates a variant feature.
        /// </summary>
        /// <param name="id"> The id of the feature. </param>
        /// <param name="startIndex"> The position in the original sequence where the variant occurs. </param>
        /// <param name="endIndex"> The position in the original sequence where the variant ends (somtimes this differs from the SnpEnd, CreateVariant is the only one that needs to look at this since it can be longer). </param>
        /// <param name="replacementSequence"> The sequence of residues that replace the original ones. </param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <returns> A new feature representing a variant. </returns>
        public static ProteinFeature CreateVariant(string id, int startIndex, int endIndex, string replacementSequence, string isoformAccessionFilter = null)
        {
            return new ProteinFeature
            {
                Type = ProteinFeatureType.SequenceVariation,
                FeatureId = id,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Creates a single-nucleotide polymorphism feature.
        /// </summary>
        /// <param name="index"> The position in the original sequence where the SNP occurs. </param>
        /// <param name="replacementAminoAcid"> The single amino acid that replaces the original one. </param>
        /// <returns> A new feature representing a single-nucleotide polymorphism. </returns>
        public static ProteinFeature CreateSnp(int index, string replacementAminoAcid)
        {
            // Has no isoform filter, so the SNP applies to all isoforms.
            return new ProteinFeature
            {
                Type = ProteinFeatureType.MonomerSubstitution,
                StartIndex = index,
                EndIndex = index,
                ReplacementSequence = replacementAminoAcid,
            };
        }
        /// <summary>
        /// Creates a single-nucleotide polymorphism feature.
        /// </summary>
        /// <param name="startIndex"> The position in the original sequence where the SNP occurs. </param>
        /// <param name="endIndex"> The position in the original sequence where the SNP ends (sometimes this differs from the StartIndex). </param>
        /// <param name="replacementAminoAcid"> The single amino acid that replaces the original one. </param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <returns> A new feature representing a single-nucleotide polymorphism. </returns>
        public static ProteinFeature CreateSnp(int startIndex, int endIndex, string replacementAminoAcid, string isoformAccessionFilter = null)
        {
            return new ProteinFeature
            {
                Type = ProteinFeatureType.MonomerSubstitution,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementAminoAcid,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Creates an insertion or deletion feature.
        /// </summary>
        /// <param name="startIndex"> The position in the original sequence where the insertion/deletion begins. </param>
        /// <param name="endIndex"> The position in the original sequence where the insertion/deletion ends. </param>
        /// <param name="replacementSequence"> The residues that are inserted into or sequence or replace those deleted in the original. </param>
        /// <returns> A new feature representing an insertion or deletion. </returns>
        public static ProteinFeature CreateInDel(int startIndex, int endIndex, string replacementSequence)
        {
            return new ProteinFeature
            {
                Type = ProteinFeatureType.InsertionOrDeletion,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence
            };
        }

        /// <summary>
        /// Creates a post-translational modification.
        /// </summary>
        /// <param name="index"> The position in the original sequence where the modification occurs. </param>
        /// <param name="resid"> The ID of the RESID modification. </param>
        /// <returns> A new feature representing a post-translational modification. </returns>
        public static ProteinFeature CreateResidPtm(int index, int resid)
        {
            return CreatePtm(index, "RESID", resid);
        }

        /// <summary>
        /// Creates a post-translational modification.
        /// </summary>
        /// <param name="index"> The position in the original sequence where the modification occurs. </param>
        /// <param name="modification"> The modification to add at the given index. </param>
        /// <returns> A new feature representing a post-translational modification. </returns>
        public static ProteinFeature CreatePtm(int index, IModificationIdentifier modification)
        {
            return CreatePtm(index, modification.ModificationSetId, modification.ModificationId);
        }

        /// <summary>
        /// Creates a post-translational modification.
        /// </summary>
        /// <param name="index"> The position in the original sequence where the modification occurs. </param>
        /// <param name="modificationSetId"> The modification set of the PTM. </param>
        /// <param name="modificationId"> The ID of the PTM. </param>
        /// <param name="priorWeight"> The prior weight of the PTM. </param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <param name="isAlwaysPresent"> Whether or not the PTM is always present.</param>
        /// <returns> A new feature representing a post-translational modification. </returns>
        public static ProteinFeature CreatePtm(int index, string modificationSetId, int modificationId, double priorWeight = 1, string isoformAccessionFilter = null, bool isAlwaysPresent = false)
        {
            // Start and end are both the index, so a PTM always has a length of 1.
            return new ProteinFeature
            {
                Type = ProteinFeatureType.ModifiedResidue,
                StartIndex = index,
                EndIndex = index,
                ModificationSetId = modificationSetId,
                ModificationId = modificationId,
                PriorWeight = priorWeight,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent
            };
        }

        /// <summary>
        /// Creates a protein feature that corresponds to a range.  This can be one of a number of different types.
        /// </summary>
        /// <param name="startIndex"> The first position in the original sequence where the feature occurs. </param>
        /// <param name="endIndex"> The last position in the original sequence where the feature occurs. </param>
        /// <param name="proteinFeatureType"> The type of the feature at the specified location.</param>
        /// <param name="originalType"> The original description of the type from external source.</param>
        /// <param name="description"> The description of the feature from external source.</param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <returns> A new feature representing some range in the isoform. </returns>
        public static ProteinFeature CreateRangeProteinFeature(int startIndex, int endIndex, ProteinFeatureType proteinFeatureType, string originalType = null, string description = null, string isoformAccessionFilter = null)
        {
            return new ProteinFeature
            {
                Type = proteinFeatureType,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Creates a disulfide bond feature.
        /// </summary>
        /// <param name="startIndex"> The first position in the original sequence where the feature occurs. </param>
        /// <param name="endIndex"> The last position in the original sequence where the feature occurs. </param>
        /// <param name="originalType"> The original description of the type from external source.</param>
        /// <param name="description"> The description of the feature from external source.</param>
        /// <returns> A new feature representing some range in the isoform. </returns>
        public static ProteinFeature CreateDisulfideBond(int startIndex, int endIndex, string originalType = null, string description = null)
        {
            return new ProteinFeature
            {
                Type = ProteinFeatureType.DisulfideBond,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description
            };
        }

        /// <summary>
        /// Creates a custom modification feature.
        /// </summary>
        /// <param name="customMass"> the custom mass of this CustomModificationMass.</param>
        /// <param name="startIndex"> The position in the original sequence where the modification occurs.</param>
        /// <param name="endIndex"> The position in the original sequence where the modification ends.</param>
        /// <param name="name"> the localization name of this CustomModificationMass.</param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all). </param>
        /// <param name="isAlwaysPresent">If true the always present feature, given that it's a custom mass this doesn't really matter, I think. </param>
        /// <returns> A new feature representing a custom modification.</returns>
        public static ProteinFeature CreateCustomModificationMass(int startIndex, int endIndex, string customMass, string isoformAccessionFilter = null, bool isAlwaysPresent = false, string name = null)
        {
            // The mass is kept as text in ReplacementSequence and parsed only in
            // TryGetModification.
            return new ProteinFeature
            {
                Type = ProteinFeatureType.ModifiedResidueCustomMass,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customMass,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                ModificationSetId = "CustomMass",
                Description = name
            };
        }

        /// <summary>
        /// Creates a custom modification feature.
        /// </summary>
        /// <param name="customFormula"> the custom formula of this CustomModificationFormula.</param>
        /// <param name="name"> the localization name of this CustomModificationFormula.</param>
        /// <param name="startIndex"> The position in the original sequence where the modification occurs.</param>
        /// <param name="endIndex"> The position in the original sequence where the modification ends.</param>
        /// <param name="informationProvider">The information provider.</param>
        /// <param name="isoformAccessionFilter"> The accession number of the isoform (null if all).</param>
        /// <param name="isAlwaysPresent">If true the always present feature, given that it's a custom mass this doesn't really matter, I think.</param>
        /// <returns> A new feature representing a custom modification.</returns>
        public static ProteinFeature CreateCustomModificationChemicalFormula(int startIndex, int endIndex, string customFormula, ICoreInformationProvider informationProvider, string isoformAccessionFilter = null, bool isAlwaysPresent = false, string name = null)
        {
            // The provider is stored so the formula can be parsed later. Without it,
            // TryGetModification returns false.
            return new ProteinFeature
            {
                Type = ProteinFeatureType.ModifiedResidueCustomFormula,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customFormula,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                ModificationSetId = "CustomFormula",
                InformationProvider = informationProvider,
                Description = name
            };
        }

        private int Id { get; set; }

        public string FeatureId { get; set; }

        public ProteinFeatureType Type { get; private set; }

        public int Index
        {
            get
            {
                return StartIndex;
            }
        }

        public int Length
        {
            get
            {
                // Inclusive range, so for example StartIndex 5 and EndIndex 7 give a Length of 3.
                return ((EndIndex - StartIndex) + 1);
            }
        }

        public int StartIndex { get; private set; }

        public int EndIndex { get; private set; }

        public string IsoformAccessionFilter { get; private set; }

        public string ReplacementSequence { get; set; }

        public string OriginalType { get; private set; }

        public string Description { get; set; }

        public string ModificationSetId { get; set; }

        public int ModificationId { get; private set; }

        public double PriorWeight { get; set; }

        public bool IsAlwaysPresent { get; set; }

        private ICoreInformationProvider InformationProvider { get; set; }

        public IProteinFeature CloneWithDifferentIndexes(int start, int end)
        {
            // A shallow copy. Only the indexes change, and strings and the provider are shared.
            ProteinFeature feature = (ProteinFeature)MemberwiseClone();
            feature.StartIndex = start;
            feature.EndIndex = end;
            return feature;
        }

        /// <summary>
        /// Generates a string that represents the protein feature.
        /// </summary>
        /// <returns> A string consisting of the type and indices. </returns>
        public override string ToString()
        {
            return String.Format("{0} {1}-{2}", Type, StartIndex, EndIndex);
        }

        /// <summary>
        /// Orders by position, then by modification id. The modification set is not compared, so
        /// the same id from different sets counts as equal.
        /// </summary>
        public int CompareTo(IIndexedModificationIdentifier other)
        {
            if (Index < other.Index)
            {
                return -1;
            }
            else if (Index > other.Index)
            {
                return 1;
            }

            return ModificationId.CompareTo(other.ModificationId);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as IIndexedModificationIdentifier);
        }

        public bool IsEndogenousCleavage()
        {
            return IsEndogenousCleavage(Type);
        }

        /// <summary>
        /// These types mark where the protein itself is cut into its mature pieces.
        /// </summary>
        public static bool IsEndogenousCleavage(ProteinFeatureType proteinFeatureType)
        {
            switch (proteinFeatureType)
            {
                case ProteinFeatureType.Chain:
                case ProteinFeatureType.Peptide:
                case ProteinFeatureType.Transit:
                case ProteinFeatureType.EndogenousCleavage:
                case ProteinFeatureType.Propep:
                case ProteinFeatureType.Signal:
                    return true;
                default:
                    return false;
            }
        }

        public bool TryGetModification(out IModification modification)
        {
            if (Type == ProteinFeatureType.ModifiedResidueCustomMass)
            {
                // The mass text is read with the invariant culture; text that is not a number gives false.
                if (!double.TryParse(ReplacementSequence, NumberStyles.Float, CultureInfo.InvariantCulture, out double mass))
                {
                    modification = null;
                    return false;
                }

                modification = new CustomMassModification(mass, Description, null);

                return true;
            }
            else if (Type == ProteinFeatureType.ModifiedResidueCustomFormula
                && InformationProvider != null)
            {
                modification = new CustomFormulaModification(TopDownProteomics.Chemistry.ChemicalFormula.ParseString(ReplacementSequence.AsSpan(), InformationProvider), Description, null);

                return true;
            }
            else
            {
                modification = null;
                return false;
            }
        }
    }
}
