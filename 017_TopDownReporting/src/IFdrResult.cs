using System.Collections.Generic;
using TopDown.ResultReport;

namespace TopDown.Reporting;

/// <summary>
/// The FDR outcome of one result set: the forward wrappers kept, the decoy wrappers and decoy scores
/// </summary>
public interface IFdrResult
{
    IResultSet ResultSet { get; }

    ICollection<IMinimalHitWrapper> Wrappers { get; set; }

    ICollection<IMinimalHitWrapper> DecoyWrappers { get; set; }

    ICollection<IDecoyScore> DecoyScores { get; }
}
