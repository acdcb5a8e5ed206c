/*
 * Carries one scan's transient settings, calibration constants and kept peaks, with timing derived
 * from the transient size and digitization rate.
 */
using System.Numerics;

namespace TopDown.Cadmium.Transients;

public class TransientInfo
{
    public int ScanNumber { get; set; }
    public double? InjectionTimeInSeconds { get; set; }
    public int TransientSize { get; set; }
    public int PaddedTransientSize { get; set; }
    public double DigitizationRate { get; set; }
    public double DeltaFrequencyKhz { get; set; }
    public double CalB { get; set; }
    public double CalC { get; set; }
    public int UnfilteredPeakCount { get; set; }
    public bool ContainsCorrectedMzValues { get; set; }
    public IReadOnlyList<FTPeak> Peaks { get; set; }
    public double AcquisitionTime => TransientSize / DigitizationRate;

    /// <summary>
    /// Spreads the acquisition time across the gaps between plot points. For example, 3000 points
    /// at 2,048,000 Hz over a 5-point plot give about 0.00037 s per step.
    /// </summary>
    public double GetPtTime(int storiPlotLength)
        => AcquisitionTime / (storiPlotLength - 1);
}
