/*
 * Stores a CrossLink row for a cross-link between two isoforms. The row holds each isoform's id
 * and residue index plus the modification set and id. The interface overload of Wrap unpacks the
 * cross-link and passes its values to the field-by-field overload.
 */
using SQLite;

namespace TopDown.Dto;

[Table("CrossLink")]
internal class CrossLinkDto {
    public static CrossLinkDto Wrap(TopDown.Proteomics.ICrossLink crosslink) {
        return Wrap(crosslink.ModificationSetId, crosslink.ModificationId, crosslink.FirstIsoformId, crosslink.SecondIsoformId, crosslink.FirstIsoformIndex, crosslink.SecondIsoformIndex);
    }

    /// <summary>
    /// Argument order is ids first, then indexes. All four are ints, so swapping them still
    /// compiles and stores wrong links.
    /// </summary>
    public static CrossLinkDto Wrap(string modificationSetId, int modificationId, int firstIsoformId, int secondIsoformId, int firstIsoformIndex, int secondIsoformIndex) {
        return new CrossLinkDto {
            ModificationSetId = modificationSetId,
            ModificationId = modificationId,
            FirstIsoformId = firstIsoformId,
            SecondIsoformId = secondIsoformId,
            FirstIsoformIndex = firstIsoformIndex,
            SecondIsoformIndex = secondIsoformIndex
        };
    }

    /// <summary>
    /// Wrap leaves Id at 0 and the insert assigns it. Both isoform ids are indexed so links can be
    /// found from either side.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int FirstIsoformId { get; set; }

    [Indexed]
    public int SecondIsoformId { get; set; }

    public int FirstIsoformIndex { get; set; }
    public int SecondIsoformIndex { get; set; }
    public string ModificationSetId { get; set; } = null!;
    public int ModificationId { get; set; }
}
