using System.Numerics;
using System.Runtime.Intrinsics;

namespace TopDown.Cadmium.Transients;

/// <summary>
/// Turns the FT section of a peak into its STORI plot: each row of the heavy-side matrix is the
/// transform of a step that keeps the transient up to one fraction of its length, so its product
/// with the section around the apex gives the peak's signal accumulated up to that time.
/// </summary>
public class HeavySideSectionProcessor
{
    private readonly HeavySideMatrix _matrix;
    private readonly StoriTransientProcessor.Parameters _parameters;
    private readonly ThresholdAggregator? _aggregator;

    public HeavySideSectionProcessor(HeavySideMatrix matrix, StoriTransientProcessor.Parameters parameters, ThresholdAggregator? aggregator = null)
    {
        _matrix = matrix;
        _parameters = parameters;
        _aggregator = aggregator;
    }

    /// <summary>
    /// Null when the section does not hold FrequencyHalfWidth bins on both sides of the apex.
    /// </summary>
    public StoriPlot? ComputeStori(FTPeak peak, TransientInfo transientInfo)
    {
        var apex = (int)Math.Round(peak.FTSection.ApexIndex);
        var data = ComputeStori(peak.FTSection.Section, apex);
        if (data == null)
        {
            _aggregator?.Increment(ThresholdEvent.HeavySideSuppressFailed);
            return null;
        }

        return new StoriPlot
        {
            Data = data,
            Apex = peak.FTSection.ApexIndex
        };
    }

    /// <summary>
    /// Tries the apex and its two neighbouring bins as the centre of the plot and keeps the one
    /// whose plot ends highest. The m/z of the lowest and highest bins used are kept on the plot;
    /// with UpdateHzMz the peak's frequency and m/z are moved to the chosen bin.
    /// </summary>
    public (StoriPlot, bool) FrequencyCorrectStori(StoriPlot stori, FTPeak peak, TransientInfo transientInfo)
    {
        var section = peak.FTSection.Section;
        var halfWidth = _matrix.FrequencyHalfWidth;
        var apex = (int)Math.Round(peak.FTSection.ApexIndex);
        if (apex - 1 - halfWidth < 0 || apex + 1 + halfWidth >= section.Length)
        {
            throw new CorrectionWidthException();
        }

        int bestCentre = apex;
        Complex[] best = stori.Data;
        foreach (var centre in new[] { apex - 1, apex + 1 })
        {
            var candidate = ComputeStori(section, centre);
            if (candidate[^1].Magnitude > best[^1].Magnitude)
            {
                best = candidate;
                bestCentre = centre;
            }
        }

        var lowBin = peak.FTSectionOffset + bestCentre - halfWidth;
        var highBin = peak.FTSectionOffset + bestCentre + halfWidth;
        var mzA = MzFromBin(transientInfo, lowBin);
        var mzB = MzFromBin(transientInfo, highBin);

        if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.UpdateHzMz) && bestCentre != apex)
        {
            peak.UpdateHz(transientInfo, peak.FTSectionOffset + bestCentre);
            peak.UpdateMz(transientInfo, peak.FTSectionOffset + bestCentre);
        }

        var corrected = new StoriPlot
        {
            Data = best,
            Apex = bestCentre,
            FrequencyCorrectLowMz = Math.Min(mzA, mzB),
            FrequencyCorrectHighMz = Math.Max(mzA, mzB)
        };
        return (corrected, bestCentre != apex);
    }

    private static double MzFromBin(TransientInfo info, double bin)
    {
        var xy = Math.Pow(info.DeltaFrequencyKhz * bin, 2);
        return (info.CalB + (info.CalC / xy)) / xy;
    }

    private Complex[]? ComputeStori(Complex[] section, int centre)
    {
        var halfWidth = _matrix.FrequencyHalfWidth;
        if (centre - halfWidth < 0 || centre + halfWidth >= section.Length)
            return null;

        // The step's transform is applied as a convolution: bin centre+k meets the matrix column
        // halfWidth-k, so the window is taken in reverse order.
        var window = section.AsSpan(centre - halfWidth, 2 * halfWidth + 1).ToArray();
        Array.Reverse(window);
        var result = new Complex[_matrix.TargetStoriSize];
        if (_matrix.VectorData != null)
        {
            var packed = VectorUtility.ConvertToVectorPairs(window.AsSpan());
            for (int t = 0; t < result.Length; t++)
            {
                result[t] = VectorUtility.DotProductComplex2(packed, _matrix.VectorData[t]);
            }
        }
        else
        {
            for (int t = 0; t < result.Length; t++)
            {
                var row = _matrix.Data[t];
                Complex sum = Complex.Zero;
                for (int j = 0; j < row.Length; j++)
                {
                    sum += window[j] * row[j];
                }
                result[t] = sum;
            }
        }

        return result;
    }
}
