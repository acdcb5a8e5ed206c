using System;
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Reporting
{
    /// <summary>
    /// Maps the accession and sequence of a reported isoform to up-to-date protein information.
    /// Initialize receives the accessions to include and must run before any lookup.
    /// </summary>
    public interface IAccessionMapper
    {
        IAccessionMapperIsoformInfo GetUpdatedProteinInformation(string accession, string sequence);

        void Initialize(IEnumerable<string> accessionsToInclude, CancellationToken cancellationToken, IProgress<double> progress);
    }
}
