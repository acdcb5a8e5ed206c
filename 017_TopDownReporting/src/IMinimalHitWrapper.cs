using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Proteomics;
using TopDown.ResultReport;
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

    /// <summary>
    /// The hit as the result-set generator gave it (what the report stores of it)
    /// </summary>
    IMinimalHit MinimalHit { get; set; }

    /// <summary>
    /// The data file of the hit, once stored in the report
    /// </summary>
    DataFile DataFile { get; set; }

    /// <summary>
    /// The proteoform of the hit, once stored in the report
    /// </summary>
    ChemicalProteoform ChemicalProteoform { get; set; }

    /// <summary>
    /// The spectra of the hit, once stored in the report
    /// </summary>
    ICollection<Spectrum> Spectra { get; set; }
}
