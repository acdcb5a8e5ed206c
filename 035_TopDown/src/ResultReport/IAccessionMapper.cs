/*
 * Gives updated isoform info for an accession and sequence, set up from the accessions to include,
 * and reports progress.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public interface IAccessionMapper : INotifyProgressUpdated
    {
        IMinimalIsoformInfo GetUpdatedProteinInformation(string accession, string sequence);
        void Initialize(IEnumerable<string> accessionsToInclude);
    }
}
