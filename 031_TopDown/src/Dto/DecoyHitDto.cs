/*
 * Records a decoy score for one chemical proteoform within one result set and data file.
 * ScoreForDecoy is the only value Wrap reads from the hit hash; all three ids come from the
 * caller.
 */
using SQLite;
using TopDown.Reporting;

namespace TopDown.Dto;

[Table("DecoyHit")]
internal class DecoyHitDto {
    public static DecoyHitDto Wrap(IHitHash hitHash, int resultSetId, int dataFileId, int chemicalProteoformId) {
        return new DecoyHitDto {
            ResultSetId = resultSetId,
            DataFileId = dataFileId,
            ChemicalProteoformId = chemicalProteoformId,
            ScoreForDecoy = hitHash.ScoreForDecoy,
        };
    }

    /// <summary>
    /// Assigned on insert. The three foreign ids are each indexed separately.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int ResultSetId { get; set; }

    [Indexed]
    public int DataFileId { get; set; }

    [Indexed]
    public int ChemicalProteoformId { get; set; }
    public double ScoreForDecoy { get; set; }
}
