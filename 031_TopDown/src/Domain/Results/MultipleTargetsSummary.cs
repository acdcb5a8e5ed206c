using System.Collections.Generic;

namespace TopDown.Domain.Results
{
    /// <summary>
    /// The targets of a set of data files
    /// </summary>
    public class MultipleTargetsSummary
    {
        public IList<TargetSummaryOld> Targets { get; set; }
    }
}
