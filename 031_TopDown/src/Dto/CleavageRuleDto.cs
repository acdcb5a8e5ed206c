/*
 * Copies a cleavage rule's id, title and description into a CleavageRule row.
 */
using SQLite;
using TopDown.Digestion;
using TopDownProteomics.Proteomics;

namespace TopDown.Dto;

[Serializable, Table("CleavageRule")]
internal class CleavageRuleDto : ICleavageRule {
    public static CleavageRuleDto Wrap(ICleavageRule rule) {
        return new CleavageRuleDto {
            Id = rule.Id,
            Title = rule.Title, 
            Description = rule.Description,
        };
    }

    public string Id { get; set; } = null!;
    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    /// <summary>
    /// Cuts and inhibitors are not columns and Wrap leaves them null. They live in their own tables
    /// keyed by CleavageRuleId, so a row read back has them null until filled.
    /// </summary>
    [Ignore]
    public ICollection<IEnzymeCut> EnzymeCuts { get; set; } = null!;

    [Ignore]
    public ICollection<ICleavageInhibitor> CleavageInhibitors { get; set; } = null!;
}
