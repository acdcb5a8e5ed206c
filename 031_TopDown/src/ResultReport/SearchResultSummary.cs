using System.Collections.Generic;

namespace TopDown.ResultReport
{
    /// <summary>
    /// The protein entries found, in the order the query gave them.
    /// </summary>
    public class SearchResultSummary
    {
        public SearchResultSummary(IList<ProteinEntryResultInfo> results)
        {
            Results = results;
        }

        public IList<ProteinEntryResultInfo> Results { get; }
    }
}
