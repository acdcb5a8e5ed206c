// Element example: a composition search for a mass and an isotope-pattern simulation, printed.
// Usage: dotnet run --project examples/ElementExample [mass] [formula]
using System.Globalization;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Element;

// Arguments are parsed with the invariant culture, so the mass is written with a dot whatever the
// system's locale.
double mass = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 180.0634;
string formula = args.Length > 1 ? args[1] : "C6H12O6";
var table = new RepresentativeElements();

var composition = new Composition { MassTolerance = new MassTolerance(5, ToleranceMode.Ppm), Charge = 0, KeepBest = 10 };
composition.AddIsotope(Isotope.FromSymbol(table, "C", 0, 0, 40));
composition.AddIsotope(Isotope.FromSymbol(table, "H", 0, 0, 80));
composition.AddIsotope(Isotope.FromSymbol(table, "N", 0, 0, 10));
composition.AddIsotope(Isotope.FromSymbol(table, "O", 0, 0, 20));
composition.AddIsotope(Isotope.FromSymbol(table, "S", 0, 0, 2));
composition.CalculateComposition(mass);
Console.WriteLine($"Compositions for {mass.ToString(CultureInfo.InvariantCulture)} within 5 ppm:");
foreach (CompositionResult r in composition.ResultList)
{
    Console.WriteLine($"  {r.Formula,-14} {r.Mass,12:F5}  {r.MassDeviation(ToleranceMode.Ppm),6:F2} ppm  RDB {r.RDBEquivalents}");
}

var simulation = new Simulation { FormulaToSimulate = formula, Charge = 0, Style = Simulation.OutputStyle.Centroid, ResolvingPower = 60000 };
// A null result becomes an empty array, so the code below prints no peaks instead of failing.
SimulationResult[] peaks = simulation.Simulate() ?? Array.Empty<SimulationResult>();
// With no peaks the divisor is 1, because Max throws on an empty sequence.
double largest = peaks.Length == 0 ? 1 : peaks.Max(p => p.Abundance);
Console.WriteLine($"Isotope pattern of {formula} (R 60000, centroids, % of base peak):");
// Peaks under 1e-4 of the base peak, that is 0.01 %, are not printed.
foreach (SimulationResult p in peaks.Where(p => p.Abundance >= largest * 1e-4))
{
    // Abundance is shown as a percentage of the largest peak, so the base peak prints 100.000.
    Console.WriteLine($"  {p.Mass,12:F5}  {100 * p.Abundance / largest,8:F3}");
}
