/*
 * Raw extras for one scan, including injection time and a list of centroid m/z–intensity peaks.
 */
namespace TopDown.Cadmium.Transients;

public interface IStoriRawAdditionalData
{
    int ScanNumber { get; }
    double InjectionTimeSeconds { get; }
    double B { get; }
    double C { get; }
    IList<(double Mz, float Intensity)> CentroidPeaks { get; }
}
