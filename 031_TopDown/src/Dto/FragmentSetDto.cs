/*
 * Stores a fragment set as a FragmentSet row under a target id. Scan numbers are kept as
 * comma-joined text and parsed back on read, and the fragments themselves stay only on the object.
 */
using SQLite;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.Dto;

[Table("FragmentSet")]
internal class FragmentSetDto : IFragmentSetWithSource {
    /// <summary>
    /// Fragments is held by reference and not stored. ScanNumbersText stays null when the source
    /// does not carry scan numbers.
    /// </summary>
    public static FragmentSetDto Wrap(IFragmentSet fragmentSet, int targetId) {
        FragmentSetDto dto = new FragmentSetDto {
            TargetId = targetId,
            FragmentationMethodId = fragmentSet.FragmentationMethodId,
            Fragments = fragmentSet.Fragments
        };

        if (fragmentSet is IFragmentSetWithSource fragmentSetWithSource) {
            // [3, 7] becomes "3,7", and an empty list becomes "".
            dto.ScanNumbersText = String.Join(",", fragmentSetWithSource.ScanNumbers);
        }

        return dto;
    }

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int TargetId { get; set; }

    public string FragmentationMethodId { get; set; } = null!;

    [Column("ScanNumbers")]
    public string? ScanNumbersText { get; set; }

    [Ignore]
    public ICollection<IInferredNeutralMass> Fragments { get; set; } = null!;

    [Ignore]
    public ICollection<int> ScanNumbers {
        // Null text gives null despite the non-null type; empty text gives []; "3,7" gives [3, 7],
        // and an empty or non-numeric part throws.
        get {
            var txtNumbers = ScanNumbersText;
            if (txtNumbers == "") return new List<int>();
            return txtNumbers?.Split(',').Select(x => Convert.ToInt32(x)).ToList()!;
        }
    }
}
