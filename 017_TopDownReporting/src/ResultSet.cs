/*
 * Holds one named set of search results: forward and decoy hits, the score types those hits use,
 * and indexes saying which score is the default, which is used for decoys and which are shown. The
 * constructor sets all of these except Id, Hits and Parameters, which keep their default values
 * until something assigns them.
 */
using System.Collections.Generic;
using TopDown.ResultReport;

namespace TopDown.Reporting;

public class ResultSet : IResultSet, IResultSetSummary
{
    public ResultSet(string name,
        bool isActive,
        ICollection<IHitHash> forwardHits,
        ICollection<IHitHash> decoyHits,
        bool canCharacterizeProteoforms,
        IList<IScoreType> scoreTypes,
        int defaultScoreIndex,
        int decoyScoreIndex,
        IList<bool> scoreVisibilityFlags)
    {
        Name = name;
        IsActive = isActive;
        ForwardHits = forwardHits;
        DecoyHits = decoyHits;
        CanCharacterizeProteoforms = canCharacterizeProteoforms;
        ScoreTypes = scoreTypes;
        DefaultScoreIndex = defaultScoreIndex;
        DecoyScoreIndex = decoyScoreIndex;
        ScoreVisibilityFlags = scoreVisibilityFlags;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Worked out on every read, so DefaultScoreIndex must be a valid index into ScoreTypes;
    /// reassigning either property changes the result.
    /// </summary>
    public IScoreType DefaultScoreType => ScoreTypes[DefaultScoreIndex];

    public ICollection<IHitHash> ForwardHits { get; set; }
    public ICollection<IHitHash> DecoyHits { get; set; }
    public ICollection<IMinimalHit> Hits { get; set; }

    public ICollection<IResultParameter> Parameters { get; set; }

    public bool CanCharacterizeProteoforms { get; set; }
    public IList<IScoreType> ScoreTypes { get; set; }
    public int DefaultScoreIndex { get; set; }
    public int DecoyScoreIndex { get; set; }
    public IList<bool> ScoreVisibilityFlags { get; set; }
}
