/*
 * Turns a result chemical proteoform into a ChemicalProteoform row and rebuilds identifiers from
 * that row on read. Wrap computes both masses once and splits each terminal modification into a
 * set-id column and a numeric-id column. The modification list is stored as a caller-supplied hash
 * string in column ModificationHash. The read-only properties rebuild identifier objects from
 * those columns each time they are accessed.
 */
using System.Text.Json;
using SQLite;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Dto;

[Table("ChemicalProteoform")]
internal class ChemicalProteoformDto : IChemicalProteoform {
    /// <summary>
    /// The hash is stored exactly as passed in. Nothing here derives it from the proteoform's
    /// modifications, so the caller must keep the two consistent.
    /// </summary>
    public static ChemicalProteoformDto Wrap(IResultChemicalProteoform proteoform, string modificationHashCode) {
        ChemicalProteoformDto dto = new ChemicalProteoformDto {
            Sequence = proteoform.Sequence,
            ModificationsText = modificationHashCode,
            MonoisotopicMass = proteoform.GetMass(MassType.Monoisotopic), 
            AverageMass = proteoform.GetMass(MassType.Average)
        };

        // When a terminal modification is null, both of its columns stay null, and the matching
        // getter reads that back as null.
        if (proteoform.NTerminalModification != null) {
			dto.NTerminalModificationSetId = proteoform.NTerminalModification.ModificationSetId;
			dto.NTerminalModificationId = proteoform.NTerminalModification.ModificationId;
        }

        if (proteoform.CTerminalModification != null) {
            dto.CTerminalModificationSetId = proteoform.CTerminalModification.ModificationSetId;
            dto.CTerminalModificationId = proteoform.CTerminalModification.ModificationId;
        }

        return dto;
    }

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Sequence { get; set; } = null!;

	public string? NTerminalModificationSetId { get; set; }
    public int? NTerminalModificationId { get; set; }

    public string? CTerminalModificationSetId { get; set; }
    public int? CTerminalModificationId { get; set; }

    public double MonoisotopicMass { get; set; }

    public double AverageMass { get; set; }

    [Column("ModificationHash")]
    public string? ModificationsText { get; set; }

    [Ignore]
    public IModificationIdentifier? NTerminalModification {
        get {
            // A null or empty set id means there is no modification. Otherwise the id column must
            // hold a value, because .Value throws InvalidOperationException on null.
            if (string.IsNullOrEmpty(NTerminalModificationSetId))
                return null;

            return new ModificationIdentifier(NTerminalModificationSetId, NTerminalModificationId!.Value);
        }
    }

    [Ignore]
    public IModificationIdentifier? CTerminalModification {
        get {
            if (string.IsNullOrEmpty(CTerminalModificationSetId))
                return null;

            return new ModificationIdentifier(CTerminalModificationSetId, CTerminalModificationId!.Value);
        }
    }

    [Ignore]
    public ICollection<IIndexedModificationIdentifier>? Modifications {
        get {
            // Empty or null text gives null, not an empty collection. Any other text is parsed
            // into a new list on every access.
            if(string.IsNullOrEmpty(ModificationsText))
                return null;

            return ProteomicsUtility.CreateModificationsFromHash(ModificationsText).ToList();
        }
    }
}
