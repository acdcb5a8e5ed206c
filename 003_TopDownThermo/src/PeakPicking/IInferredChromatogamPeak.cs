namespace TopDown.SpectralProcessing.PeakPicking
{
    /// <summary>
    /// A peak found in a chromatogram: its bounds in retention time, the slice of the trace
    /// between them, and its area, height and signal to noise.
    /// </summary>
    public interface IInferredChromatogamPeak
    {
        ITimeScanIntensityData PeakChromatogram { get; }

        double RetentionTimeStart { get; }

        double RetentionTimeEnd { get; }

        double Area { get; }

        double Height { get; }

        double SignalToNoise { get; }
    }
}
