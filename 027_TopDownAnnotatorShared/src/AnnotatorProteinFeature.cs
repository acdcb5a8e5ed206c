using System.Globalization;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Tests;
using TopDownProteomics.Chemistry;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Represents a protein feature acquired either via annotation of a building block or from a ProForma string and formatted to the required format for <see cref="TopDown.Proteomics.Protein()"/>.
    /// </summary>
    public class AnnotatorProteinFeature : IProteinFeature
    {
        /// <summary>
        /// Builds a variant that swaps the range StartIndex..EndIndex, both inclusive, for
        /// replacementSequence. A null filter leaves IsoformAccessionFilter unset.
        /// </summary>
        public static AnnotatorProteinFeature CreateVariant(int startIndex, int endIndex, string replacementSequence, string? isoformAccessionFilter = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.Variant,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// Same as the overload without an id, but also records the data source's identifier in
        /// FeatureId.
        /// </summary>
        public static AnnotatorProteinFeature CreateVariant(string id, int startIndex, int endIndex, string replacementSequence, string? isoformAccessionFilter = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.Variant,
                FeatureId = id,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }
        
        /// <summary>
        /// Single-residue substitution: start and end are both index, so Length is 1.
        /// </summary>
        public static AnnotatorProteinFeature CreateSnp(int index, string replacementAminoAcid)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.Snp,
                StartIndex = index,
                EndIndex = index,
                ReplacementSequence = replacementAminoAcid
            };
        }

        /// <summary>
        /// Range form of a substitution. Length is endIndex - startIndex + 1, so start 4 and end 6
        /// cover 3 residues.
        /// </summary>
        public static AnnotatorProteinFeature CreateSnp(int startIndex, int endIndex, string replacementAminoAcid, string? isoformAccessionFilter = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.Snp,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementAminoAcid,
                IsoformAccessionFilter = isoformAccessionFilter
            };
        }

        /// <summary>
        /// The replacement text may differ in length from the replaced range; no check ties the two
        /// together.
        /// </summary>
        public static AnnotatorProteinFeature CreateInDel(int startIndex, int endIndex, string replacementSequence)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.InDel,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = replacementSequence
            };
        }

        /// <summary>
        /// Shorthand for a PTM from the "RESID" set with the default prior weight of 1.0.
        /// </summary>
        public static AnnotatorProteinFeature CreateResidPtm(int index, int resid)
        {
            return CreatePtm(index, "RESID", resid);
        }

        public static AnnotatorProteinFeature CreatePtm(int index, IModificationIdentifier modification)
        {
            return CreatePtm(index, modification.ModificationSetId, modification.ModificationId);
        }

        /// <summary>
        /// A PTM always sits on one residue, because StartIndex and EndIndex are both set to index.
        /// The feature's priorWeight is multiplied into the modification's statistical weight.
        /// </summary>
        public static AnnotatorProteinFeature CreatePtm(int index, string modificationSetId, int modificationId, double priorWeight = 1.0, string? isoformAccessionFilter = null, bool isAlwaysPresent = false)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.Ptm,
                StartIndex = index,
                EndIndex = index,
                ModificationSetId = modificationSetId,
                ModificationId = modificationId,
                PriorWeight = priorWeight,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
            };
        }

        /// <summary>
        /// Generic range feature with no replacement text and no modification; used for region
        /// types such as cleavage regions.
        /// </summary>
        public static AnnotatorProteinFeature CreateRangeProteinFeature(int startIndex, int endIndex, ProteinFeatureType proteinFeatureType, string? originalType = null, string? description = null, string? isoformAccessionFilter = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = proteinFeatureType,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description,
                IsoformAccessionFilter = isoformAccessionFilter,
            };
        }

        /// <summary>
        /// StartIndex and EndIndex are the two bonded residues rather than a contiguous span, yet
        /// Length still counts every residue between them.
        /// </summary>
        public static AnnotatorProteinFeature CreateDisulfideBond(int startIndex, int endIndex, string? originalType = null, string? description = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.DisulfideBond,
                StartIndex = startIndex,
                EndIndex = endIndex,
                OriginalType = originalType,
                Description = description
            };
        }

        /// <summary>
        /// The mass is kept as text in ReplacementSequence and is only parsed to a number in
        /// TryGetModification. The name goes into Description.
        /// </summary>
        public static AnnotatorProteinFeature CreateCustomModificationMass(int startIndex, int endIndex, string customMass, string? isoformAccessionFilter = null, bool isAlwaysPresent = false, string? name = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.CustomModificationMass,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customMass,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                Description = name
            };
        }

        /// <summary>
        /// The formula is kept as text in ReplacementSequence and is only parsed in
        /// TryGetModification. The name goes into Description.
        /// </summary>
        public static AnnotatorProteinFeature CreateCustomModificationChemicalFormula(int startIndex, int endIndex, string customFormula, string? isoformAccessionFilter = null, bool isAlwaysPresent = false, string? name = null)
        {
            return new AnnotatorProteinFeature
            {
                Type = ProteinFeatureType.CustomModificationFormula,
                StartIndex = startIndex,
                EndIndex = endIndex,
                ReplacementSequence = customFormula,
                IsoformAccessionFilter = isoformAccessionFilter,
                IsAlwaysPresent = isAlwaysPresent,
                Description = name
            };
        }

        private int Id { get; set; }

        /// <summary>
        /// Ids observed in some data sources.
        /// Can be via a Source's own internal number, or via their primary accession
        /// </summary>
        public string? FeatureId { get; set; }

        /// <summary>
        /// The general type of this feature
        /// </summary>
        public ProteinFeatureType Type { get; private set; }

        /// <summary>
        /// Zero-based index of the first residue affected by this feature
        /// </summary>
        public int Index => StartIndex;

        /// <summary>
        /// From 1 to X
        /// </summary>
        public int Length => EndIndex - StartIndex + 1;
        
        /// <summary>
        /// Zero-based index of the first residue affected by this feature
        /// </summary>
        public int StartIndex{ get; private set; }

        /// <summary>
        /// Zero-based index of the last residue affected by this feature
        /// </summary>
        public int EndIndex { get; private set; }

        public string? IsoformAccessionFilter { get; private set; }

        /// <summary>
        /// Amino acid sequence used to replace the annotated region. Includes amino accids or chemical formulas.
        /// This is optional and contingent on the feature type.
        /// </summary>
        public string? ReplacementSequence { get; set; }

        /// <summary>
        /// Original type per data source.
        /// </summary>
        public string? OriginalType { get; private set; }
        
        /// <summary>
        /// Free text description via data source.
        /// </summary>
        public string ?Description { get; set; }

        /// <summary>
        /// Available space for different modification sets.
        /// Can be any arbitrary protocol-specific string, as defined in <see cref="IModification.ModificationSetId"/>
        /// Some common sets include:<br/>
        /// "UniProtKB-PTM" for general, UniProt curated PTMs<br/>
        /// "RESID" for chemical modifications, indirectly observed<br/>
        /// "Custom" custom modification, only defined when the <see cref="Type"/> is <see cref="ProteinFeatureType.Ptm"/>
        /// </summary>
        public string? ModificationSetId { get; set; }

        public int ModificationId { get; private set; }

        /// <summary>
        /// Prior weight for this postranslational modification.
        /// The statistical weight for a modification will be the basePriorWeight multiplied by known prior factors and by this modification's own prior weight.
        /// </summary>
        public double PriorWeight { get; set; }

        public bool IsAlwaysPresent { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, then only the indexes change. Type, replacement text
        /// and modification ids stay shared with the original.
        /// </summary>
        public IProteinFeature CloneWithDifferentIndexes(int start, int end)
        {
            AnnotatorProteinFeature newFeature = (AnnotatorProteinFeature)this.MemberwiseClone();
            newFeature.StartIndex = start;
            newFeature.EndIndex = end;
            return newFeature;
        }

        public override string ToString()
        {
            return $"{this.Type} {StartIndex}-{EndIndex}";

        }

        /// <summary>
        /// Orders features by start index first, then by ModificationId. Features that are not PTMs
        /// have ModificationId 0, so at the same index they sort before positive ids.
        /// </summary>
        public int CompareTo(IIndexedModificationIdentifier? other)
        {
            if (this.Index < other.Index) return -1;
            if (this.Index > other.Index) return 1;
            return this.ModificationId.CompareTo(other.ModificationId);
        }

        public int CompareTo(object? obj)
        {
            // Any object that is not an IndexedModificationIdentifier compares as equal, returning
            // 0.
            if (obj is not IndexedModificationIdentifier protein)
            {
                return 0;
            }
            return this.CompareTo(protein);
        }
        
        public bool IsEndogenousCleavage() => IsEndogenousCleavage(Type);
        
        /// <summary>
        /// These are the feature types that describe a span cut out of the precursor protein, as
        /// opposed to a change within it.
        /// </summary>
        public static bool IsEndogenousCleavage(ProteinFeatureType proteinFeatureType)
        {
            return proteinFeatureType is ProteinFeatureType.SignalPeptide or ProteinFeatureType.MaturePeptide or ProteinFeatureType.PropeptidePart or ProteinFeatureType.TransitPeptide
                or ProteinFeatureType.ChainEndogenous or ProteinFeatureType.PeptideEndogenous;
        }

        /// <summary>
        /// If possible, converts <see cref="ReplacementSequence" /> to a <see cref="CustomMassModification"/> or <see cref="CustomFormulaModification" />
        /// depending on the <see cref="Type" />
        /// </summary>
        /// <param name="modification">Modification to output if conversion is possible, null otherwise</param>
        /// <returns>True is the modification was generated (i.e. returns non-null)</returns>
        public bool TryGetModification(out IModification? modification)
        {
            // The text must parse as a double. A null or malformed value throws rather than
            // returning false.
            if (Type == ProteinFeatureType.CustomModificationMass)
            {
                modification = new CustomMassModification(double.Parse(ReplacementSequence, CultureInfo.InvariantCulture));
                return true;
            }
                
            // The formula is parsed with a fresh MockElementProvider on each call. Unparseable
            // text is handled by ChemicalFormula.ParseString rather than here.
            if (Type == ProteinFeatureType.CustomModificationFormula)
            {
                var elementProvider = new MockElementProvider();
                var formula = ChemicalFormula.ParseString(ReplacementSequence, elementProvider);
                modification = new CustomFormulaModification(formula);
                return true;
            }
                
            // Every other feature type yields no modification.
            modification = null;
            return false;
        }
    }
}
