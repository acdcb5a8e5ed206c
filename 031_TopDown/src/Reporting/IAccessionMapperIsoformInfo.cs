using System.Collections.Generic;
using TopDown.Proteomics;
using TopDown.ResultReport;

namespace TopDown.Reporting
{
    /// <summary>
    /// The isoform an accession mapper found, with the sequence features that apply to the
    /// mapped stretch.
    /// </summary>
    public interface IAccessionMapperIsoformInfo : IMinimalIsoformInfo
    {
        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
    }
}
