using System.Collections.Generic;
using TopDown.Results;

namespace TopDown.Reporting;

/// <summary>
/// A hit (or an aggregate of hits) with the confidences the FDR calculation gives it
/// </summary>
public interface IMinimalHitWrapper
{
    IHitHash HitHash { get; }

    ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }

    int ProteoformHash { get; }

    int IsoformAccession { get; }

    int EntryAccession { get; }

    double ScoreForDecoy { get; set; }

    bool IsBetterThan(IMinimalHitWrapper currentBest);

    IQualitativeConfidence CreateAndAddLocalQualitativeConfidence(double pValue, double qValue, AggregationLevel aggregationLevel);

    IQualitativeConfidence CreateAndAddGlobalQualitativeConfidence(double globalQValue, AggregationLevel aggregationLevel);
}
