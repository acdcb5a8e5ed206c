using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TopDown.Reporting;

/// <summary>
/// Reads the result files of a search engine into result sets, and turns FDR-filtered hits back into the full
/// hit information the report stores
/// </summary>
public interface IResultSetGenerator
{
    Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress);

    Task<IEnumerable<IHitExtendedInfo>> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers);
}
