/*
 * A result set summary plus its hits, its forward and decoy hit hashes, and its parameters.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public interface IResultSet : IResultSetSummary
    {
        ICollection<IMinimalHit> Hits { get; }

        ICollection<TopDown.Reporting.IHitHash> ForwardHits { get; }

        ICollection<TopDown.Reporting.IHitHash> DecoyHits { get; }

        ICollection<IResultParameter> Parameters { get; }
    }
}
