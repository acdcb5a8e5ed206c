/*
 * Stores an EnzymeCuts row linking a match sequence and cut location to a cleavage rule by the
 * caller-supplied rule id.
 */
using SQLite;
using TopDown.Digestion;

namespace TopDown.Dto;

[Serializable, Table("EnzymeCuts")]
internal class EnzymeCutDto : IEnzymeCut {
    public static EnzymeCutDto Wrap(IEnzymeCut cut, string cleavageRuleId) {
        return new EnzymeCutDto { CleavageRuleId = cleavageRuleId, MatchSequence = cut.MatchSequence, Location = cut.Location};
    }

    public string CleavageRuleId { get; set; } = null!;

    public string MatchSequence { get; set; } = null!;

    public int Location { get; set; }
}
