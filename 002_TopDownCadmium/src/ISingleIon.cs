/*
 * One detected ion from a scan: its group, scan and ion numbers, m/z and slope, optional birth and
 * death times, fit quality, and correction data.
 */
namespace TopDown.Cadmium;

public interface ISingleIon : IMzSlope, IHasMz
{
    int StoriGroupId { get; }
    int ScanNumber { get; }
    int IonNumber { get; }
    double Slope { get; }
    double? TimeOfBirth { get; }
    double? TimeOfDeath { get; }
    double? RSquared { get; }
    bool IsMultiIonProduct { get; }
    double InverseInjectionTimeSeconds { get; }
    double? FrequencyCorrectionMzDistance { get; }
}
