using System.Collections.Generic;
using TopDown.ResultReport;

namespace TopDown.Reporting;

/// <summary>
/// A hit with what the report stores beside its identity: confidences, scores, matching ions and scans
/// </summary>
public interface IHitExtendedInfo
{
    IHitHash HitHash { get; }

    ICollection<IQualitativeConfidence> QualitativeConfidences { get; }

    double? ObservedPrecursorMass { get; }

    MassType ObservedPrecursorMassType { get; }

    ICollection<IMatchingIon> MatchingFragmentIons { get; }

    double[] Scores { get; }

    ICollection<int> PrecursorScanNumbers { get; }

    ICollection<int> FragmentScanNumbers { get; }
}
