namespace TopDown.Cadmium.Transients;

/// <summary>
/// Splits a STORI plot into straight segments at its kinks and picks the segment that stands for
/// a single ion.
/// </summary>
public class SegmentCreator
{
    private readonly StoriTransientProcessor.Parameters _parameters;
    private readonly ThresholdAggregator? _aggregator;
    private readonly Kinker _kinker = new Kinker();

    public SegmentCreator(StoriTransientProcessor.Parameters parameters, ThresholdAggregator? aggregator = null)
    {
        _parameters = parameters;
        _aggregator = aggregator;
    }

    /// <summary>
    /// Breaks the magnitude plot at kinks whose change of slope exceeds SlopeCv of the plot's mean
    /// slope (at most SegmentsMaxStepdowns downward ones, strongest first, one kink length apart)
    /// and fits a line to each piece. Pieces shorter than durationThreshold of the plot are
    /// dropped.
    /// </summary>
    public StoriPeak CreateStoriSegments(FTPeak peak, StoriPlot stori, double durationThreshold)
    {
        var y = new float[stori.Data.Length];
        float max = 0;
        for (int i = 0; i < y.Length; i++)
        {
            y[i] = (float)stori.Data[i].Magnitude;
            if (y[i] > max)
                max = y[i];
        }

        var kinkLength = _parameters.GetParameter<int>(stori.WasFrequencyCorrectionPerformed
            ? StoriTransientProcessor.Parameters.FcKinkLength
            : StoriTransientProcessor.Parameters.KinkLength);
        var slopeCv = _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.SlopeCv);
        var maxStepdowns = _parameters.GetParameter<int>(StoriTransientProcessor.Parameters.SegmentsMaxStepdowns);

        var breaks = new List<int>();
        int stepdowns = 0;
        foreach (var (index, strength) in _kinker.GetKinks(y, max, kinkLength).OrderByDescending(k => Math.Abs(k.Item2)))
        {
            // strength is the change of slope per point over the plot maximum; times the plot
            // length it is the change relative to the mean slope.
            if (Math.Abs(strength) * y.Length < slopeCv)
                break;
            if (strength < 0)
            {
                if (stepdowns == maxStepdowns)
                    continue;
                stepdowns++;
            }
            if (breaks.All(b => Math.Abs(b - index) >= kinkLength))
                breaks.Add(index);
        }
        breaks.Sort();

        var segments = new List<LinearSegment>();
        int start = 0;
        foreach (var stop in breaks.Append(y.Length - 1))
        {
            var segment = LinearSegment.Fit(y, start, stop);
            if (segment.Length >= durationThreshold * y.Length)
                segments.Add(segment);
            start = stop;
        }

        return new StoriPeak(peak, stori, max, segments);
    }

    /// <summary>
    /// The longest rising segment that fits its line to RSquaredThreshold, lasts DurationThreshold
    /// of the acquisition and whose share of the plot maximum times the peak SNR reaches
    /// SignalToNoiseThreshold; null (counted) when none does.
    /// </summary>
    public LinearSegment? get_single_ion_segment(int storiGroupId, TransientInfo transientInfo, StoriPeak storiPeak,
        float durationUsed, float snr, float storiMax, float acquisitionTime, double pointTime)
    {
        var rSquaredThreshold = _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.RSquaredThreshold);
        var durationThreshold = _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.DurationThreshold);
        var snrThreshold = _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.SignalToNoiseThreshold);

        var segments = storiPeak.Segments;
        if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.UseStoriPlotClassifier))
        {
            var classifier = new StoriTransientProcessor.StoriPlotClassifier(
                _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.SlopeThreshold) * pointTime,
                storiPeak.StoriPlot.Data.Length);
            var shape = classifier.GetShape(segments, acquisitionTime);
            if (shape == StoriPlotShape.DecayProduct)
            {
                _aggregator?.Increment(ThresholdEvent.ClassifierDecayProduct);
                return null;
            }
            if (shape == StoriPlotShape.Unknown)
            {
                _aggregator?.Increment(ThresholdEvent.ClassifierUnknownShape);
                return null;
            }
        }

        var candidates = segments.Where(s => s.Slope > 0).ToList();
        if (candidates.Count == 0 || candidates.All(s => s.Length / durationUsed < durationThreshold * acquisitionTime))
        {
            _aggregator?.Increment(ThresholdEvent.FailedMinimumDuration);
            return null;
        }
        candidates = candidates.Where(s => s.Length / durationUsed >= durationThreshold * acquisitionTime).ToList();

        if (candidates.All(s => s.RSquared < rSquaredThreshold))
        {
            _aggregator?.Increment(ThresholdEvent.FailedRSquaredCutoff);
            return null;
        }
        candidates = candidates.Where(s => s.RSquared >= rSquaredThreshold).ToList();

        var best = candidates.OrderByDescending(s => s.Length).First();
        double share = storiMax > 0 ? best.Slope * best.Length / storiMax : 0;
        if (snr * share < snrThreshold)
        {
            _aggregator?.Increment(ThresholdEvent.FailedSegmentSignalToNoiseCutoff);
            return null;
        }

        return best;
    }
}
