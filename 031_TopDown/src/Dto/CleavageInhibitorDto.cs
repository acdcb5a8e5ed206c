/*
 * Stores one CleavageInhibitors row linking an inhibiting sequence and its terminus to a cleavage
 * rule by the caller-supplied rule id. No primary key is declared here.
 */
using SQLite;
using TopDown.Digestion;
using TopDownProteomics.Proteomics;

namespace TopDown.Dto;

[Serializable, Table("CleavageInhibitors")]
internal class CleavageInhibitorDto : ICleavageInhibitor {
    public static CleavageInhibitorDto Wrap(ICleavageInhibitor inhibitor, string cleavageRuleId) {
        return new CleavageInhibitorDto { CleavageRuleId = cleavageRuleId, InhibitingSequence = inhibitor.InhibitingSequence, Terminus = inhibitor.Terminus};
    }

    public string CleavageRuleId { get; set; } = null!;

    public string InhibitingSequence { get; set; } = null!;

    public Terminus Terminus { get; set; }
}
