/*
 * Defines the database row classes for the program's SQLite store. Each class is bound to a table
 * by its Table attribute, and its properties become columns unless marked Ignore. Most classes
 * have a static Wrap factory that copies scalar values from a domain interface into a new row.
 * Wrap takes any foreign key ids as arguments and leaves Ignore-marked navigation properties
 * unset, so callers must link related rows themselves. Several rows also implement the domain
 * interface, so loaded rows can be used directly. ModificationDto and ResidueDto keep a parsed
 * chemical formula in a private field; after loading from the database it is filled only by
 * SetChemicalFormula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using SQLite;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Dto;

/// <summary>
/// Links an ion type id to a fragmentation method id, one pair per row. No constraint shown here
/// stops the same pair from being stored twice.
/// </summary>
[Table("IonPairFragmentationMethodMap")]
class IonTypeFragmentationMethodPairDto {
    /// <summary>
    /// Id is not set here, so it stays 0 until the AutoIncrement key is assigned on insert.
    /// </summary>
    public IonTypeFragmentationMethodPairDto(string ionTypeId, string fragmentationMethodId)
    {
        IonTypeId = ionTypeId;
        FragmentationMethodId = fragmentationMethodId;
    }

    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string IonTypeId { get; set; }

    public string FragmentationMethodId { get; set; }
}

/// <summary>
/// AtomicMass is stored in the column named Mass. Wrap takes the atomic number from the caller, not
/// from the isotope.
/// </summary>
[Serializable]
[Table("Isotope")]
class IsotopeDto : IIsotope {
    /// <summary>
    /// JsonIgnore only leaves this out of System.Text.Json output. With no Ignore attribute, it is
    /// still a database column.
    /// </summary>
    [JsonIgnore]
    public int AtomicNumber { get; set; }

    [Column("Mass")]
    public double AtomicMass { get; set; }

    public double RelativeAbundance { get; set; }

    public int NeutronCount { get; set; }

    public static IsotopeDto Wrap(IIsotope isotope, int atomicNumber) {
        return new IsotopeDto {
            AtomicNumber = atomicNumber,
            AtomicMass = isotope.AtomicMass,
            RelativeAbundance = isotope.RelativeAbundance,
            NeutronCount = isotope.NeutronCount
        };
    }
}

/// <summary>
/// FactorId holds the id of the factor this level belongs to. Id is assigned by the database on
/// insert.
/// </summary>
[Table("Level")]
class LevelDto {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public int FactorId { get; set; }

    public string Name { get; set; }

    public bool Active { get; set; }
}

/// <summary>
/// Link row with no primary key, so rows can only be found through their two id columns.
/// </summary>
[Table("LevelToDataFile")]
class LevelToDataFileDto {
    public int DataFileId { get; set; }

    public int LevelId { get; set; }

    public static LevelToDataFileDto Wrap(int dataFileId, int levelId)
    {
        return new LevelToDataFileDto {
            DataFileId = dataFileId,
            LevelId = levelId
        };
    }
}

/// <summary>
/// Stores one confidence record for a hit. Pvalue and Qvalue are nullable, so a missing value is
/// stored as NULL rather than 0.
/// </summary>
[Table("LocalQualitativeConfidence")]
class LocalQualitativeConfidenceDto {
    public int HitId { get; set; }

    public AggregationLevel AggregationLevel { get; set; }

    public int ExternalId { get; set; }

    public double? Pvalue { get; set; }

    public double? Qvalue { get; set; }

    public static LocalQualitativeConfidenceDto Wrap(IQualitativeConfidence confidence, int hitId) {
        return new LocalQualitativeConfidenceDto {
            HitId = hitId,
            AggregationLevel = confidence.AggregationLevel,
            ExternalId = confidence.ExternalId,
            Pvalue = confidence.Pvalue,
            Qvalue = confidence.Qvalue
        };
    }
}

/// <summary>
/// Only the two ids and the mass values are columns. Both Ignore-marked navigation properties stay
/// null after Wrap and after loading.
/// </summary>
[Table("MatchedObservedFragment")]
class MatchedObservedFragmentDto : IMatchedObservedFragment {
    public int MatchedTheoreticalFragmentId { get; set; }
    /// <summary>
    /// Nullable, so an observed fragment with no matching inferred mass is stored with a NULL id.
    /// </summary>
    public int? MatchingFragmentId { get; set; }

    [Ignore]
    public IMatchedTheoreticalFragment MatchedTheoreticalFragment { get; set; }

    [Ignore]
    public IInferredNeutralMass MatchingFragment { get; set; }

    public double Mass { get; set; }
    public double MassDifferenceDaltons { get; set; }
    public double MassDifferencePpm { get; set; }
    public bool IsDeltaM { get; set; }

    /// <summary>
    /// The ids come from the caller. If matchedTheoreticalFragmentId is the auto-assigned Id of a
    /// MatchedTheoreticalFragmentDto row, that row must be inserted before this one is built.
    /// </summary>
    public static MatchedObservedFragmentDto Wrap(IMatchedObservedFragment fragment, int matchedTheoreticalFragmentId, int? matchingFragmentId) {
        return new MatchedObservedFragmentDto {
            MatchedTheoreticalFragmentId = matchedTheoreticalFragmentId,
            MatchingFragmentId = matchingFragmentId,
            Mass = fragment.Mass,
            MassDifferenceDaltons = fragment.MassDifferenceDaltons,
            MassDifferencePpm = fragment.MassDifferencePpm,
            IsDeltaM = fragment.IsDeltaM
        };
    }
}

/// <summary>
/// Stores the ion type only as IonTypeId. The IonType object and the Matches collection are not
/// columns.
/// </summary>
[Table("MatchedTheoreticalFragment")]
class MatchedTheoreticalFragmentDto : IMatchedTheoreticalFragment {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public int HitId { get; set; }
    public string IonTypeId { get; set; }

    [Ignore]
    public IReadOnlyCollection<IMatchedObservedFragment> Matches { get; set; }

    public int CleavageSiteIndex { get; set; }
    public int IonNumber { get; set; }

    [Ignore]
    public TopDown.MassSpectrometry.IIonType IonType { get; set; }

    public string Name { get; set; }
    public double TheoreticalMass { get; set; }

    /// <summary>
    /// Reads fragment.IonType.Id, so a fragment with a null IonType throws here. Matches is not
    /// copied, and Id stays 0 so that the insert assigns it.
    /// </summary>
    public static MatchedTheoreticalFragmentDto Wrap(IMatchedTheoreticalFragment fragment, int hitId) {
        return new MatchedTheoreticalFragmentDto {
            HitId = hitId,
            IonTypeId = fragment.IonType.Id,
            CleavageSiteIndex = fragment.CleavageSiteIndex,
            IonNumber = fragment.IonNumber,
            Name = fragment.Name,
            TheoreticalMass = fragment.TheoreticalMass
        };
    }
}

/// <summary>
/// Has no primary key. The indexed HitId, IonTypeId and CleavageSiteIndex columns support lookups
/// of ions by hit, by ion type or by cleavage site.
/// </summary>
[Table("MatchingIon")]
class MatchingIonDto {
    [Indexed]
    public int HitId { get; set; }

    [Indexed]
    public string IonTypeId { get; set; }

    public double ObservedMz { get; set; }
    public double TheoreticalMz { get; set; }
    public int Charge { get; set; }
    public int IonNumber { get; set; }

    [Indexed]
    public int CleavageSiteIndex { get; set; }

    public bool IsDeltaM { get; set; }
    /// <summary>
    /// Nullable, so ions with no shift are stored as NULL rather than a 0 ppm shift.
    /// </summary>
    public double? AppliedPpmShift { get; set; }

    public static MatchingIonDto Wrap(IMatchingIon ion, int hitId) {
        return new MatchingIonDto {
            HitId = hitId,
            IonTypeId = ion.IonTypeId,
            ObservedMz = ion.ObservedMz,
            TheoreticalMz = ion.TheoreticalMz,
            Charge = ion.Charge,
            IonNumber = ion.IonNumber,
            CleavageSiteIndex = ion.CleavageSiteIndex,
            IsDeltaM = ion.IsDeltaM,
            AppliedPpmShift = ion.AppliedPpmShift
        };
    }
}

/// <summary>
/// Maps only the listed columns of the Hit table. The three foreign ids and the IsCharacterized
/// flag are indexed for filtering.
/// </summary>
[Table("Hit")]
class MinimalHitDto {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int ResultSetId { get; set; }
    [Indexed]
    public int DataFileId { get; set; }
    [Indexed]
    public int ChemicalProteoformId { get; set; }

    [Indexed]
    public bool IsCharacterized { get; set; }

    public double ScoreForDecoy { get; set; }

    public double? ObservedPrecursorMass { get; set; }
    public MassType ObservedPrecursorMassType { get; set; }

    /// <summary>
    /// ScoreForDecoy is read through info.HitHash, so info must have a non-null HitHash. All
    /// foreign ids come from the caller.
    /// </summary>
    public static MinimalHitDto Wrap(IHitExtendedInfo info, bool isCharacterized, int resultSetId, int dataFileId, int chemicalProteoformId) {
        return new MinimalHitDto {
            ResultSetId = resultSetId,
            DataFileId = dataFileId,
            ChemicalProteoformId = chemicalProteoformId,
            IsCharacterized = isCharacterized,
            ScoreForDecoy = info.HitHash.ScoreForDecoy,
            ObservedPrecursorMass = info.ObservedPrecursorMass,
            ObservedPrecursorMassType = info.ObservedPrecursorMassType
        };
    }
}

/// <summary>
/// Id is a plain column here, with no key attribute, and Wrap copies it from the source
/// ModificationId. ModificationId and Formula are Ignore-marked aliases of Id and DiffFormula, so
/// they add no extra columns.
/// </summary>
[Serializable]
[Table("Modification")]
class ModificationDto : IModification {
    public int Id { get; set; }
    public string ModificationSetId { get; set; }

    [Ignore]
    public int ModificationId => Id;

    public string Name { get; set; }

    public int ModificationTypeId { get; set; }

    [Ignore]
    public IModificationType ModificationType { get; set; }

    public double? DiffAverage { get; set; }
    public double? DiffMonoisotopic { get; set; }
    public string DiffFormula { get; set; }

    [Ignore]
    public string Formula => DiffFormula;

    [Ignore]
    public ICollection<char> AllowedResidueSymbols { get; set; }

    /// <summary>
    /// Stores the allowed residues as one string in the Residues column, in collection order. For
    /// example, {'S','T','Y'} becomes "STY", and reading "STY" gives back a char array of those
    /// three symbols. A null collection and a NULL column map to each other.
    /// </summary>
    [Column("Residues")]
    public string AllowedResidueSymbolsSQL {
        get => AllowedResidueSymbols == null ? null : new string(AllowedResidueSymbols.ToArray());
        set => AllowedResidueSymbols = value?.ToCharArray();
    }

    [Column("Terminus")]
    public ModificationTerminalSpecificity AllowedTermini { get; set; }

    /// <summary>
    /// Parses DiffFormula again on every call, without using or updating the cached formula.
    /// </summary>
    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) {
        return ChemicalFormula.ParseString(DiffFormula, elementProvider);
    }

    /// <summary>
    /// Returns the cached formula. It is null until Wrap or SetChemicalFormula has filled it.
    /// </summary>
    public ChemicalFormula GetChemicalFormula() {
        return _chemicalFormula;
    }

    /// <summary>
    /// The monoisotopic case reads DiffMonoisotopic and the average case reads DiffAverage. A null
    /// value throws UnknownDeltaMassException naming the set and id. Any other MassType throws
    /// TopDownException.
    /// </summary>
    public double GetDeltaMass(MassType massType) {
        switch (massType) {
            case MassType.Monoisotopic:
                return !DiffMonoisotopic.HasValue ? throw new UnknownDeltaMassException(ModificationSetId, Id) : DiffMonoisotopic.Value;
            case MassType.Average:
                return !DiffAverage.HasValue ? throw new UnknownDeltaMassException(ModificationSetId, Id) : DiffAverage.Value;
            default:
                throw new TopDownException("Unknown mass type.");
        }
    }

    /// <summary>
    /// Always reports failure and sets the out value to null.
    /// </summary>
    public bool TryGetModification(out IModification modification) {
        modification = null;
        return false;
    }

    /// <summary>
    /// Calls GetDeltaMass on the source for both mass types, so a source that cannot supply either
    /// mass makes Wrap throw. The source formula is used both for the stored string and as the
    /// cache. ModificationType must not be null.
    /// </summary>
    public static ModificationDto Wrap(IModification modification) {
        var formula = modification.GetChemicalFormula();

        return new ModificationDto {
            Id = modification.ModificationId,
            ModificationSetId = modification.ModificationSetId,
            Name = modification.Name,
            ModificationTypeId = modification.ModificationType.Id,
            DiffAverage = modification.GetDeltaMass(MassType.Average),
            DiffMonoisotopic = modification.GetDeltaMass(MassType.Monoisotopic),
            DiffFormula = formula.GetChemicalFormulaString(),
            AllowedResidueSymbols = modification.AllowedResidueSymbols,
            AllowedTermini = modification.AllowedTermini,
            _chemicalFormula = formula
        };
    }

    /// <summary>
    /// Call this after a row is loaded, because the ORM fills only column properties. An existing
    /// cache is kept. A null or empty formula becomes ChemicalFormula.Empty instead of being
    /// parsed.
    /// </summary>
    internal void SetChemicalFormula(IElementProvider elementProvider) {
        if (_chemicalFormula == null) {
            _chemicalFormula = string.IsNullOrEmpty(Formula)
                ? ChemicalFormula.Empty
                : ChemicalFormula.ParseString(Formula, elementProvider);
        }
    }

    /// <summary>
    /// A private field rather than a property, so it is neither a column nor filled when rows are
    /// read.
    /// </summary>
    private ChemicalFormula _chemicalFormula;
}

/// <summary>
/// Stored in the ModificationRole table. Id is assigned on insert.
/// </summary>
[Serializable]
[Table("ModificationRole")]
class ModificationGroupDto: IModificationGroup {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string Name { get; set; }

    public bool IsSystemRole { get; set; }
}

/// <summary>
/// Assigns a modification, identified by its set id and modification id together, to a group, whose
/// id is stored in the ModificationRoleId column. The table has no key of its own.
/// </summary>
[Table("ModificationRolePairMap")]
class ModificationGroupMapDto {
    public string ModificationSetId { get; set; }
    public int ModificationId { get; set; }

    [Column("ModificationRoleId")]
    public int ModificationGroupId { get; set; }
}

/// <summary>
/// Id is a string with no key attribute. Wrap copies all four values unchanged.
/// </summary>
[Serializable]
[Table("ModificationSet")]
class ModificationSetDto : IModificationSet {
    public string Id { get; set; }
    public string Description { get; set; }
    public string HomeUrl { get; set; }
    public string ModificationUrl { get; set; }

    public static ModificationSetDto Wrap(IModificationSet set) {
        return new ModificationSetDto {
            Id = set.Id,
            Description = set.Description,
            HomeUrl = set.HomeUrl,
            ModificationUrl = set.ModificationUrl
        };
    }
}

/// <summary>
/// Wrap copies the source Id into the AutoIncrement key column, together with its name and color.
/// </summary>
[Serializable]
[Table("ModificationType")]
class ModificationTypeDto : IModificationType {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string Name { get; set; }
    public string Color { get; set; }

    public static ModificationTypeDto Wrap(IModificationType type) {
        return new ModificationTypeDto {
            Id = type.Id,
            Name = type.Name,
            Color = type.Color
        };
    }
}

/// <summary>
/// Shared base for precursor and fragment rows. It has no Table attribute, so its columns appear in
/// each derived table. ChargeStates is Ignore-marked and is never stored.
/// </summary>
class NeutralMassDto : IInferredNeutralMass {
    /// <summary>
    /// Copies the scalar values, and assigns ChargeStates as the same collection reference rather
    /// than a copy. Id is left for the insert to assign.
    /// </summary>
    protected void SetMassValues(IInferredNeutralMass mass) {
        Mass = mass.Mass;
        Intensity = mass.Intensity;
        Score = mass.Score;
        MassType = mass.MassType;
        SumIntensity = mass.SumIntensity;
        ChargeStates = mass.ChargeStates;
    }

    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public double Mass { get; set; }
    public double Intensity { get; set; }
    public double Score { get; set; }

    public MassType MassType { get; set; }

    public double SumIntensity { get; set; }

    [Ignore]
    public ICollection<IInferredChargeState> ChargeStates { get; set; }
}

/// <summary>
/// The parameterless constructor creates an empty row that can then be filled property by property.
/// The other constructor builds a row from a mass and the target id.
/// </summary>
[Table("Precursor")]
class PrecursorDto : NeutralMassDto {
    public PrecursorDto() {
    }

    public PrecursorDto(IInferredNeutralMass mass, int targetId) {
        SetMassValues(mass);
        TargetId = targetId;
    }

    public int TargetId { get; set; }

    /// <summary>
    /// Delegates to the constructor. TargetId comes from the caller.
    /// </summary>
    public static PrecursorDto Wrap(IInferredNeutralMass mass, int targetId) {
        return new PrecursorDto(mass, targetId);
    }
}

/// <summary>
/// Same layout as PrecursorDto, but linked to a fragment set id instead of a target id.
/// </summary>
[Table("Fragment")]
class FragmentDto : NeutralMassDto {
    public FragmentDto() {
    }

    public FragmentDto(IInferredNeutralMass mass, int fragmentSetId) {
        SetMassValues(mass);
        FragmentSetId = fragmentSetId;
    }

    public int FragmentSetId { get; set; }

    /// <summary>
    /// Delegates to the constructor. FragmentSetId comes from the caller.
    /// </summary>
    public static FragmentDto Wrap(IInferredNeutralMass mass, int fragmentSetId) {
        return new FragmentDto(mass, fragmentSetId);
    }
}

/// <summary>
/// EntryId is indexed for lookup by entry. ProteinEntry is Ignore-marked and not set by Wrap.
/// </summary>
[Table("CrossReference")]
class ProteinDatabaseCrossReferenceDto : IProteinDatabaseCrossReference {
    [Indexed]
    public int EntryId { get; set; }

    [Ignore]
    public IProteinEntry ProteinEntry { get; set; }

    public string Abbreviation { get; set; }
    public string Identifier { get; set; }

    public static ProteinDatabaseCrossReferenceDto Wrap(IProteinDatabaseCrossReference crossReference, int entryId) {
        return new ProteinDatabaseCrossReferenceDto {
            EntryId = entryId,
            Identifier = crossReference.Identifier,
            Abbreviation = crossReference.Abbreviation
        };
    }
}

/// <summary>
/// One of two classes mapped to the Entry table. This one includes GeneName. Wrap does not copy
/// Isoforms or CrossReferences, and Id stays 0 until insert.
/// </summary>
[Table("Entry")]
class ProteinEntryCandidateDto : IProteinEntry {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string AccessionNumber { get; set; }
    public string GeneName { get; set; }
    public string Description { get; set; }
    public int? TaxonId { get; set; }

    [Ignore]
    public ICollection<IProteinIsoform> Isoforms { get; set; }

    [Ignore]
    public ICollection<IProteinDatabaseCrossReference> CrossReferences { get; set; }

    public static ProteinEntryCandidateDto Wrap(IProteinEntry entry) {
        return new ProteinEntryCandidateDto {
            AccessionNumber = entry.AccessionNumber,
            GeneName = entry.GeneName,
            Description = entry.Description,
            TaxonId = entry.TaxonId
        };
    }
}

/// <summary>
/// Reads the same Entry table with fewer columns, leaving out GeneName.
/// </summary>
[Table("Entry")]
class ProteinEntrySearchResultDto : IProteinEntrySummary {
    [PrimaryKey]
    [AutoIncrement]
    [Indexed]
    public int Id { get; set; }

    public string AccessionNumber { get; set; }
    public string Description { get; set; }
    public int? TaxonId { get; set; }
    public static ProteinEntrySearchResultDto Wrap(IProteinEntrySummary entry) {
        return new ProteinEntrySearchResultDto {
            AccessionNumber = entry.AccessionNumber,
            Description = entry.Description,
            TaxonId = entry.TaxonId
        };
    }
}

/// <summary>
/// One of two classes mapped to the Isoform table. The entry, features and candidate sequences are
/// not stored.
/// </summary>
[Table("Isoform")]
class ProteinIsoformCandidateDto : IProteinIsoform {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int EntryId { get; set; }

    [Ignore]
    public IProteinEntry ProteinEntry { get; set; }

    /// <summary>
    /// The explicit interface property returns the same ProteinEntry object, so both interface
    /// views see one entry.
    /// </summary>
    [Ignore]
    IProteinEntrySummary IProteinIsoformSummary.ProteinEntry => ProteinEntry;

    [Ignore]
    public IReadOnlyCollection<IProteinFeature> Features { get; set; }

    [Ignore]
    public ICollection<ICandidateIsoformSequence> CandidateIsoformSequences { get; set; }

    public string AccessionNumber { get; set; }
    public string Description { get; set; }
    public bool IsSubsequence { get; set; }
    public double PriorWeight { get; set; }
    public string Sequence { get; set; }
    public bool IsCanonical { get; set; }
    public bool IsAlternateIsoform { get; set; }
    public bool ContainsNTerminus { get; set; }
    public bool ContainsCTerminus { get; set; }
    public bool HasCuratedProteoforms { get; set; }

    /// <summary>
    /// PriorWeight and HasCuratedProteoforms are not copied, so the new row holds 0 and false for
    /// them.
    /// </summary>
    public static ProteinIsoformCandidateDto Wrap(IProteinIsoform isoform, int entryId) {
        return new ProteinIsoformCandidateDto {
            AccessionNumber = isoform.AccessionNumber,
            EntryId = entryId,
            Sequence = isoform.Sequence,
            Description = isoform.Description,
            IsSubsequence = isoform.IsSubsequence,
            IsCanonical = isoform.IsCanonical,
            IsAlternateIsoform = isoform.IsAlternateIsoform,
            ContainsNTerminus = isoform.ContainsNTerminus,
            ContainsCTerminus = isoform.ContainsCTerminus
        };
    }
}

/// <summary>
/// Stores a feature linked to its isoform by the indexed IsoformId.
/// </summary>
[Table("IsoformFeature")]
class ProteinIsoformFeatureDto : FeatureDtoBase {
    public ProteinIsoformFeatureDto() {
    }

    /// <summary>
    /// Passes the feature to the inherited SetValues, then sets the isoform link.
    /// </summary>
    public ProteinIsoformFeatureDto(IProteinFeature feature, int isoformId) {
        SetValues(feature);
        IsoformId = isoformId;
    }

    [Indexed]
    public int IsoformId { get; set; }

    public static ProteinIsoformFeatureDto Wrap(IProteinFeature feature, int isoformId) {
        return new ProteinIsoformFeatureDto(feature, isoformId);
    }
}

/// <summary>
/// Reads the Isoform table with only its summary columns.
/// </summary>
[Table("Isoform")]
class ProteinIsoformSearchResultDto : IProteinIsoformSummary {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int EntryId { get; set; }

    [Ignore]
    public IProteinEntrySummary ProteinEntry { get; set; }

    [Ignore]
    public ICollection<IProteinFeature> Features { get; set; }

    public string AccessionNumber { get; set; }
    public string Description { get; set; }
    public string Sequence { get; set; }

    public static ProteinIsoformSearchResultDto Wrap(IProteinIsoformSummary isoform, int entryId) {
        return new ProteinIsoformSearchResultDto {
            AccessionNumber = isoform.AccessionNumber,
            EntryId = entryId,
            Sequence = isoform.Sequence,
            Description = isoform.Description
        };
    }
}

/// <summary>
/// Both masses and IsModified are indexed, supporting lookups by mass and by modification state. A
/// null IsoformId stores a proteoform with no isoform.
/// </summary>
[Table("Proteoform")]
class ProteoformDto {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int? IsoformId { get; set; }

    public string Sequence { get; set; }

    [Indexed]
    public double MonoisotopicMass { get; set; }

    [Indexed]
    public double AverageMass { get; set; }

    [Indexed]
    public bool IsModified { get; set; }

    /// <summary>
    /// Computes both masses through the information provider and writes the sequence as a ProForma
    /// string. Both Wrap overloads then fill the columns the same way. IsModified is true if either
    /// terminal modification is set or the list has at least one entry. A null or empty list counts
    /// as unmodified, because null?.Count &gt; 0 is false.
    /// </summary>
    public static ProteoformDto Wrap(IChemicalProteoform proteoform, int? isoformId
        , ICoreInformationProvider informationProvider) {
        var proteoformMass = proteoform.GetProteoformMass(informationProvider);
        var sequenceString = proteoform.GetProFormaString(null, null);
        var avg = proteoformMass.GetMass(MassType.Average);
        var mono = proteoformMass.GetMass(MassType.Monoisotopic);
        var isModified = proteoform.NTerminalModification != null
                         || proteoform.CTerminalModification != null
                         || (proteoform.Modifications?.Count > 0);

        return Wrap(new ProformaChemicalProteoform(sequenceString, mono, avg, isModified), isoformId);
    }

    public static ProteoformDto Wrap(IProformaChemicalProteoform proteoform, int? isoformId) {
        return new ProteoformDto {
            IsoformId = isoformId,
            AverageMass = proteoform.AverageMass,
            MonoisotopicMass = proteoform.MonoisotopicMass,
            IsModified = proteoform.HasModifications,
            Sequence = proteoform.Proforma
        };
    }
}

/// <summary>
/// Holds per-file intensity values for one biological proteoform. The table has no key.
/// </summary>
[Table("QuantDataFileObservation")]
public class QuantDataFileObservationDto {
    public int BiologicalProteoformId { get; set; }
    public int DataFileId { get; set; }
    public double ZScore { get; set; }
    public double SumIntensity { get; set; }
    public double NormalizedSumIntensity { get; set; }
    public double Log2TransformedIntensity { get; set; }
}

/// <summary>
/// Holds one normalization record per data file. The table has no key.
/// </summary>
[Table("QuantNormalization")]
public class QuantNormalizationDto {
    public int DataFileId { get; set; }
    public int ScanCount { get; set; }
    public double TotalSumIntensity { get; set; }
    public double NormalizationFactor { get; set; }
}

/// <summary>
/// The char Symbol is not a column itself. SymbolSQL stores it as a one-character string in the
/// Symbol column.
/// </summary>
[Serializable]
[Table("AminoAcid")]
class ResidueDto : IResidue {
    public string Name { get; set; }

    [Ignore]
    public char Symbol { get; set; }

    [Column("Symbol")]
    public string SymbolSQL {
        get => Symbol.ToString();
        // A null or empty string gives '\0'. A longer string keeps only its first character, so
        // "Ab" becomes 'A'.
        set => Symbol = string.IsNullOrEmpty(value) ? '\0' : value[0];
    }

    public double MonoisotopicMass { get; set; }
    public double AverageMass { get; set; }
    public string Formula { get; set; }

    public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) {
        return ChemicalFormula.ParseString(Formula, elementProvider);
    }

    /// <summary>
    /// Every mass type other than Monoisotopic returns AverageMass.
    /// </summary>
    public double GetMass(MassType massType) {
        return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
    }

    public ChemicalFormula GetChemicalFormula() {
        return _chemicalFormula;
    }

    /// <summary>
    /// Both masses are recomputed from the residue's formula rather than copied from the residue.
    /// The formula is also kept as the cache.
    /// </summary>
    public static ResidueDto Wrap(IResidue residue) {
        var formula = residue.GetChemicalFormula();

        return new ResidueDto {
            Name = residue.Name,
            Symbol = residue.Symbol,
            MonoisotopicMass = formula.GetMass(MassType.Monoisotopic),
            AverageMass = formula.GetMass(MassType.Average),
            Formula = formula.GetChemicalFormulaString(),
            _chemicalFormula = formula
        };
    }

    /// <summary>
    /// Parses Formula only when nothing is cached yet. Rows loaded from the database need this call
    /// before the parameterless GetChemicalFormula returns a value.
    /// </summary>
    internal void SetChemicalFormula(IElementProvider elementProvider) {
        if (_chemicalFormula == null) {
            _chemicalFormula = ChemicalFormula.ParseString(Formula, elementProvider);
        }
    }

    /// <summary>
    /// A private field, so it is never a column and is null on a freshly loaded row.
    /// </summary>
    private ChemicalFormula _chemicalFormula;
}
