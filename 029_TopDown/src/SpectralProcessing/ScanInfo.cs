/*
 * Holds one scan's metadata. Scan number and retention time are fixed at construction, while
 * level, m/z bounds, resolution, detection and peak data types, precursors, mode and polarity are
 * set afterward.
 */
namespace TopDown.SpectralProcessing;

public class ScanInfo : IScanInfo
{
    public ScanInfo(
        int number,
        double? retentionTime
    )
    {
        this.ScanNumber = number;
        this.RetentionTime = retentionTime;
    }

    public int ScanNumber { get; }

    public double? RetentionTime { get; }

    /// <summary>
    /// Stays 0 unless a caller sets it, as the single-spectrum reader does with its default of 1.
    /// </summary>
    public int Level { get; set; }

    public double? StartMz { get; set; }

    public double? EndMz { get; set; }

    public ICollection<Range>? MzRanges { get; set; }

    public double Resolution { get; set; }

    public DetectionType DetectionType { get; set; }

    public ICollection<IScanPrecursor>? Precursors { get; set; }

    public ScanMode ScanMode { get; set; }

    public PeakDataType PeakDataType { get; set; }

    public double CompensationVoltage { get; set; }

    public double? SourceFragmentationEnergy { get; set; }

    public bool IsNegativeMode { get; set; }
}
