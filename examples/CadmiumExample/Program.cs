/*
 * Top-level program that either writes three simulated .stori files into a new temp folder or uses
 * the folder of the first named file, then runs that folder through the transient processor. The
 * same ParallelOptions, capped at two threads, drive simulation, directory processing and spectrum
 * creation. All results go to the console.
 */
using TopDown.Cadmium;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Kernel;
using TopDown.Cadmium.Simulation;
using TopDown.Cadmium.SpectrumCreation;
using TopDown.Cadmium.Transients;

// Individual-ion (I2MS) processing: simulated transients (or the .stori files named on the command
// line) -> STORI single ions -> charges from the slopes -> KDE mass spectrum -> masses found.
const double proton = 1.007276466621;
const double calB = 1e7;            // m/z = calB / f^2 (f in kHz)
const double sampleInterval = 1e-6; // 1 MHz digitization
// 2^18 = 262144 samples at 1 µs make a 0.262144 s transient, so FT bins are about 3.815 Hz wide.
const int samples = 1 << 18;
var po = new ParallelOptions { MaxDegreeOfParallelism = 2 };

// Only arguments ending in .stori count, in any letter case; any other argument is ignored.
var storiFiles = args.Where(a => a.EndsWith(".stori", StringComparison.OrdinalIgnoreCase)).ToList();
string folder;
if (storiFiles.Count == 0)
{
    // A 12 kDa proteoform at charges 10, 12 and 15, one ion of each per scan, in three scans, over
    // Gaussian noise.
    folder = Path.Combine(Path.GetTempPath(), "CadmiumExample_" + Environment.ProcessId);
    // The process id in the folder name keeps separate runs from writing into the same folder.
    Directory.CreateDirectory(folder);
    var simulator = new TransientSimulator(1.0);
    var writer = new FlatBufferWriter();
    for (int scan = 1; scan <= 3; scan++)
    {
        var ions = new[] { 10, 12, 15 }.Select(z =>
        {
            // The ion's frequency is put on the nearest FT bin, and its m/z follows from it.
            var binWidth = 1 / (samples * sampleInterval);
            // For z = 10: m/z = (12000 + 10 × 1.00728) / 10 ≈ 1201.0, so f ≈ sqrt(1e7 / 1201.0) ≈
            // 91.25 kHz, or about 23920 bins after rounding.
            var frequency = Math.Round(1000 * Math.Sqrt(calB / ((12000.0 + z * proton) / z)) / binWidth) * binWidth;
            return new SimulatedIonParameters
            {
                SimulatedIon = new SimulatedIon
                {
                    Mz = calB / Math.Pow(frequency / 1000, 2),
                    Frequency = frequency,
                    Intensity = z,
                    PhaseShift = scan,
                    ScalingFunction = _ => 1.0,
                    SampleRate = sampleInterval
                }
            };
        }).ToList();
        // Noise is normal with mean 0 and standard deviation 2, over a duration of samples ×
        // sampleInterval.
        var simulated = simulator.SimulateTransient(ions, sampleInterval, samples * sampleInterval, 128, calB, 0, new MathNet.Numerics.Distributions.Normal(0, 2), po);
        // The scan number is set before writing, so the file carries it.
        simulated.TransientInfo.ScanNumber = scan;
        writer.WriteTransientInfo(Path.Combine(folder, $"scan{scan}.stori"), simulated.TransientInfo, "simulated", scan);
        if (scan == 1)
            Console.WriteLine($"Simulated slope per unit of charge: {simulated.IntensitySlope:F0}");
    }
    Console.WriteLine($"Wrote 3 simulated .stori files to {folder}");
}
else
{
    // Only this folder is read, and the name filter below then keeps just the files whose names
    // match those given.
    folder = Path.GetDirectoryName(Path.GetFullPath(storiFiles[0]));
}

var parameters = new StoriTransientProcessor.Parameters();
parameters.EnsureDefaultValues();
// Defaults are filled in first, then Vectorize is turned off on top of them.
parameters.SetParameter(StoriTransientProcessor.Parameters.Vectorize, false);
var processor = new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters));
var provider = FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(folder));
var names = new HashSet<string>(storiFiles.Select(Path.GetFileName));
// With no named files the filter is null, so every file in the fresh temp folder is processed.
var singleIons = new TransientDirectoryProcessor()
    .ProcessDirectory(provider, new StoriBytesReader(), processor, po: po,
        shouldInclude: storiFiles.Count == 0 ? null : name => names.Contains(Path.GetFileName(name)))
    .ToList();
Console.WriteLine($"Single ions: {singleIons.Count}");
foreach (var ion in singleIons.OrderBy(i => i.ScanNumber).ThenBy(i => i.Mz))
    Console.WriteLine($"  scan {ion.ScanNumber} m/z {ion.Mz:F3} slope {ion.Slope:F0} r2 {ion.RSquared:F4}");

// Charge from slope: 500000 slope units per charge, spread 5%.
var chargeData = EmpiricalChargeData.CreateFromDictionary(Enumerable.Range(1, 40)
    .ToDictionary(z => z, z => (IList<double>)new List<double> { z * 500000.0 * 0.95, z * 500000.0, z * 500000.0 * 1.05 }));
// Each charge from 1 to 40 gets three expected slopes, e.g. charge 12 gives 5.7e6, 6e6 and 6.3e6.
var assigner = new SingleIonChargeAssigner(new BayesianChargeFinder(chargeData));
// ToArray runs the assignment once, so the spectrum and the listing below share the same result.
var charged = assigner.Assign(singleIons).ToArray();

var kdeParameters = new KdeMassSpectrumCreator.Parameters();
kdeParameters.EnsureDefaultValues();
var creator = new KdeMassSpectrumCreator(kdeParameters, new NormalDistFactory(0.5),
    new BinnerFactory((min, max, sigma) => new FixedSampleRateBinner(0.05, min, max, sigma)), po);
var spectrum = creator.Create(charged);
var masses = spectrum.GetMz();
var intensities = spectrum.GetIntensity();
// A peak must rise strictly from its left neighbour, be at least its right one and exceed 20% of
// the maximum. For 0, 5, 5, 1, only the first 5 is taken.
var found = Enumerable.Range(1, masses.Length - 2)
    .Where(i => intensities[i] > intensities[i - 1] && intensities[i] >= intensities[i + 1] && intensities[i] > 0.2 * intensities.Max())
    .ToList();
foreach (var ion in charged.OrderBy(c => c.Mz))
    Console.WriteLine($"  m/z {ion.Mz:F3} -> charge {ion.Charge}");
Console.WriteLine("Masses found:");
foreach (var i in found)
    Console.WriteLine($"  {masses[i]:F2} Da");
