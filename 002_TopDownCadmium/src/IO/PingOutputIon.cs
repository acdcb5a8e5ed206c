/*
 * Holds one ion row read from a ping output file and exposes its m/z and slope through the shared
 * ion interfaces; the inverse injection time is fixed at 1.
 */
using TopDown.Tools;
namespace TopDown.Cadmium.IO;

public class PingOutputIon: ISingleIon, IMzSlope, IHasMz
{
    public int StoriGroupId { get; set; }
    public int ScanNumber { get; set; }
    public int IonNumber { get; set; }
    public int SegmentNumber { get; set; }
    public double Mz { get; set; }
    public double Frequency { get; set; }
    public double Slope { get; set; }
    public double? TimeOfBirth { get; set; }
    public double? TimeOfDeath { get; set; }
    public double? RSquared { get; set; }
    public bool IsMultiIonProduct { get; set; }
    public double InverseInjectionTimeSeconds => 1.0;
    /// <summary>
    /// Null when the file has no frequency-correction columns or the high and low values are equal.
    /// </summary>
    public double? FrequencyCorrectionMzDistance { get; set; }
}
