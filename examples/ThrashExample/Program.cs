/*
 * Builds a noise-free Gaussian profile spectrum for one formula at several charges, averages the
 * scan with itself, centroids it, and runs THRASH on the averaged profile. The isotope
 * distribution from Mercury7 feeds both the peak list and the printed monoisotopic mass. Each
 * stage's point count is printed so the reduction from profile to centroids can be seen.
 */
using System.Globalization;
using TopDown;
using TopDown.Deconvolution;
using TopDown.Thrash;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

// Simulates a profile spectrum of one molecule (formula, first argument) at a few charges (the
// other arguments), centroids and averages it with TopDown.Deconvolution, and infers its mass
// with THRASH (TopDown.Thrash over the native libmidas stand-in).
var formulaText = args.Length > 0 ? args[0] : "C444H700N122O132S4";
// Charges are read from the second argument onward, and int.Parse throws on any that is not an
// integer.
var charges = args.Length > 1 ? args.Skip(1).Select(int.Parse).ToArray() : new[] { 9, 10, 11 };

var elements = InMemoryCoreInformationProvider.CreateFromEmbedded();
var distribution = new Mercury7(0.001).GenerateIsotopicDistribution(ChemicalFormula.ParseString(formulaText, elements));
Console.WriteLine($"{formulaText}: monoisotopic mass {distribution.MonoisotopicMass:F4} Da");

// Each isotope becomes an m/z of (M + z·1.007276466)/z, and its height is scaled so the tallest
// isotope is 1000; for example, M = 10000 at z = 10 gives 1001.0073.
var peaks = charges.SelectMany(z => distribution.Masses.Select((m, k) => (Mz: (m + z * 1.007276466) / z, Height: 1000 * distribution.Intensities[k] / distribution.Intensities.Max()))).ToList();
double low = peaks.Min(p => p.Mz) - 1, high = peaks.Max(p => p.Mz) + 1;
var mz = new List<double>();
var intensity = new List<double>();
// With a 0.002 step, each unit of m/z gets 500 points, and the 1 m/z padding on each side keeps
// the outer peaks' tails inside the scan.
for (var x = low; x <= high; x += 0.002)
{
    mz.Add(x);
    // The Gaussian width is a full width of m/z/50000 divided by 2.355, so at m/z 1000 the width
    // is 0.02 and sigma is about 0.0085.
    intensity.Add(peaks.Sum(p => p.Height * Math.Exp(-0.5 * Math.Pow((x - p.Mz) / (p.Mz / 50000 / 2.355), 2))));
}
var noise = new SampledNoise(new[] { low, (low + high) / 2, high }, new[] { 1.0, 1.0, 1.0 }, new[] { 0.0, 0.0, 0.0 });
var scan = new ProfileSpectrum(mz.ToArray(), intensity.ToArray(), noise);

var averaged = new Averager().Average(scan, scan);
var centroids = new Centroider().CalculateCentroidData(averaged);
Console.WriteLine($"profile: {scan.Length} points; averaged with itself: {averaged.Length} points; centroids: {centroids.Length}");

var thrash = new ThrashDirectAim();
// First() throws if an inferred mass has no charge states.
foreach (var mass in thrash.InferMass(averaged).OrderBy(m => m.ChargeStates.First().Charge))
{
    var chargeState = mass.ChargeStates.First();
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "THRASH: {0:F4} Da at charge {1} (m/z {2:F4}), abundance {3:F0}", mass.Mass, chargeState.Charge, chargeState.Mz, mass.Intensity));
}
