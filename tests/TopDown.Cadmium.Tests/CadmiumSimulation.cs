/*
 * Builds synthetic single-ion transients for the Cadmium tests and turns them into the inputs the
 * tests consume: .stori files in a temp folder and a STORI processor. MzFor snaps each ion to an
 * exact FT bin. Simulate feeds the snapped m/z into TransientSimulator and stamps the scan number
 * on the result. WriteStoriFolder names and tags each file by that stamped number, so a scan must
 * come from Simulate before it is written. The tests compare measured slopes against
 * SlopePerCharge times the charge.
 */
using TopDown.Cadmium.Simulation;
using TopDown.Cadmium.Transients;

namespace TopDown.Cadmium.Tests;

/// <summary>
/// Simulated single-ion transients: each ion's frequency sits on an FT bin, its m/z follows from
/// calB, and its amplitude is its charge, so its STORI slope is SlopePerCharge times its charge.
/// </summary>
internal static class CadmiumSimulation
{
    public const double Proton = 1.007276466621;
    public const double CalB = 1e7;
    public const double SampleInterval = 1e-6;
    public const int Samples = 1 << 18;
    /// <summary>
    /// 0.5 / 1e-6 = 500000 per unit of charge, so a charge-10 ion is expected at a slope of 5e6.
    /// </summary>
    public static double SlopePerCharge => 0.5 / SampleInterval;

    public static double MzFor(double mass, int charge)
    {
        // The bin width is one over the transient length: 1 / (262144 × 1e-6 s) ≈ 3.815 Hz.
        var binWidth = 1 / (Samples * SampleInterval);
        // The frequency follows from m/z = CalB / (f / 1000)² and is then rounded to a whole bin.
        // For 12000 Da at charge 10, m/z ≈ 1201.007 gives about 91248.8 Hz, or about 23920.3 bins,
        // which rounds to 23920.
        var frequency = Math.Round(1000 * Math.Sqrt(CalB / ((mass + charge * Proton) / charge)) / binWidth) * binWidth;
        // The returned m/z belongs to the rounded frequency, so it differs slightly from (mass +
        // z·proton) / z. Tests compare against this value.
        return CalB / Math.Pow(frequency / 1000, 2);
    }

    public static TransientInfoWithTransient Simulate(int scanNumber, IEnumerable<(double Mass, int Charge, Func<double, double> Scaling)> ions)
    {
        var parameters = ions.Select(ion =>
        {
            var mz = MzFor(ion.Mass, ion.Charge);
            // Frequency is recomputed from the snapped m/z, which puts it back on the bin MzFor
            // chose. The amplitude is the charge, and each scan number gives a different starting
            // phase of 0.3 per scan.
            return new SimulatedIonParameters
            {
                SimulatedIon = new SimulatedIon
                {
                    Mz = mz,
                    Frequency = 1000 * Math.Sqrt(CalB / mz),
                    Intensity = ion.Charge,
                    PhaseShift = 0.3 * scanNumber,
                    ScalingFunction = ion.Scaling ?? (_ => 1.0),
                    SampleRate = SampleInterval
                }
            };
        }).ToList();
        // Runs on one thread over the whole transient length, 262144 samples × 1 µs = 0.262144 s.
        var simulated = new TransientSimulator(1.0).SimulateTransient(parameters, SampleInterval, Samples * SampleInterval, 128,
            CalB, 0, null, new ParallelOptions { MaxDegreeOfParallelism = 1 });
        // The scan number is set after simulation because WriteStoriFolder uses it both for the
        // file name and for the scan it records.
        simulated.TransientInfo.ScanNumber = scanNumber;
        return simulated;
    }

    /// <summary>
    /// The cast gives the null the Func type that the tuple overload expects. That overload then
    /// turns a null scaling into a constant 1.0.
    /// </summary>
    public static TransientInfoWithTransient Simulate(int scanNumber, params (double Mass, int Charge)[] ions)
        => Simulate(scanNumber, ions.Select(i => (i.Mass, i.Charge, (Func<double, double>)null)));

    /// <summary>
    /// Writes one .stori per scan into a new folder and returns the folder.
    /// </summary>
    public static DirectoryInfo WriteStoriFolder(params TransientInfoWithTransient[] scans)
    {
        // Each call makes its own new folder, so scans from different tests never mix.
        var folder = Directory.CreateTempSubdirectory("cadmium");
        foreach (var scan in scans)
        {
            // Files are named scan{N}.stori, so two scans with the same number share one file
            // name.
            new FlatBufferWriter().WriteTransientInfo(Path.Combine(folder.FullName, $"scan{scan.TransientInfo.ScanNumber}.stori"),
                scan.TransientInfo, "simulated.raw", scan.TransientInfo.ScanNumber);
        }
        return folder;
    }

    public static StoriTransientProcessor StoriProcessor(ThresholdAggregator aggregator = null, Action<StoriTransientProcessor.Parameters> set = null)
    {
        var parameters = new StoriTransientProcessor.Parameters();
        // The caller's changes are applied before BuildMatrix, so the matrix is built from the
        // changed parameters.
        set?.Invoke(parameters);
        return new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters), aggregator);
    }
}
