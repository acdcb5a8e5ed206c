using System.IO;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using Xunit;

namespace TopDown.Thrash.Tests;

public class ThrashTests
{
    private const double Proton = 1.007276466;

    private static readonly TopDownProteomics.Chemistry.IElementProvider Elements = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>
    /// A protein-like formula of about 10 kDa, and one of about 8 kDa.
    /// </summary>
    internal const string Formula10k = "C444H700N122O132S4";
    internal const string Formula8k = "C356H560N98O105S3";

    /// <summary>
    /// A profile spectrum of one or more charge states of a molecule, its isotope peaks taken from
    /// the isotopic distribution of the formula, as Gaussian peaks at resolution 50,000 over a flat
    /// noise of 1. Returns the monoisotopic mass as well.
    /// </summary>
    internal static ProfileSpectrum Simulate(string formula, double height, out double monoMass, params int[] charges)
    {
        var chemicalFormula = TopDownProteomics.Chemistry.ChemicalFormula.ParseString(formula, Elements);
        var distribution = new TopDownProteomics.MassSpectrometry.Mercury7(0.001).GenerateIsotopicDistribution(chemicalFormula);
        monoMass = distribution.MonoisotopicMass;
        var max = distribution.Intensities.Max();

        var peaks = charges.SelectMany(z => distribution.Masses.Select((m, k) => (Mz: (m + z * Proton) / z, Height: height * distribution.Intensities[k] / max))).ToList();
        double low = peaks.Min(p => p.Mz) - 0.5, high = peaks.Max(p => p.Mz) + 0.5;

        var mz = new List<double>();
        var intensity = new List<double>();
        for (var x = low; x <= high; x += 0.002)
        {
            mz.Add(x);
            intensity.Add(peaks.Sum(p =>
            {
                var sigma = p.Mz / 50000 / 2.355;
                return p.Height * Math.Exp(-0.5 * Math.Pow((x - p.Mz) / sigma, 2));
            }));
        }

        var noise = new SampledNoise(new[] { low, high }, new[] { 1.0, 1.0 }, new[] { 0.0, 0.0 });
        return new ProfileSpectrum(mz.ToArray(), intensity.ToArray(), noise);
    }

    [Fact]
    public void ThrashDirectAim_InferMass_FindsTheMassAndChargeOfASimulatedEnvelope()
    {
        var aim = new ThrashDirectAim();

        var masses = aim.InferMass(Simulate(Formula10k, 1000, out var monoMass, 10));

        var mass = Assert.Single(masses);
        Assert.InRange(mass.Mass, monoMass - 0.05, monoMass + 0.05);
        var chargeState = Assert.Single(mass.ChargeStates);
        Assert.Equal(10, chargeState.Charge);
        Assert.True(mass.Intensity > 1000);
    }

    [Fact]
    public void ThrashDirectAim_InferMass_EachChargeStateIsAMassOfItsOwn()
    {
        var masses = new ThrashDirectAim().InferMass(Simulate(Formula8k, 1000, out var monoMass, 8, 11));

        Assert.Equal(new[] { 8, 11 }, masses.Select(m => m.ChargeStates.Single().Charge).OrderBy(z => z));
        Assert.All(masses, m => Assert.InRange(m.Mass, monoMass - 0.05, monoMass + 0.05));
    }

    [Fact]
    public void ThrashDirectAim_InferMass_PeaksBelowTheSignalToNoiseCutoffGiveNoMass()
    {
        // The tallest peak is 2.5 times the noise, under the cutoff of 3.
        var masses = new ThrashDirectAim().InferMass(Simulate(Formula10k, 2.5, out _, 10));

        Assert.Empty(masses);
    }

    [Fact]
    public void ThrashDirectAim_InferMass_KeepsToTheMzRangeAsked()
    {
        var spectrum = Simulate(Formula8k, 1000, out _, 8, 11);

        // Charge 11 lies near m/z 728, charge 8 near m/z 1001.
        var masses = new ThrashDirectAim().InferMass(spectrum, 900, 1100);

        Assert.Equal(8, Assert.Single(masses).ChargeStates.Single().Charge);
    }

    [Fact]
    public void ThrashDirectAim_InferMass_ReportsProgress()
    {
        var aim = new ThrashDirectAim();
        var reports = new List<ProgressUpdatedEventArgs>();
        aim.ProgressUpdated += (s, e) => reports.Add(e);

        aim.InferMass(Simulate(Formula10k, 1000, out _, 10));

        Assert.NotEmpty(reports);
        Assert.Equal(reports.Last().Total, reports.Last().Progress);
    }

    [Fact]
    public void ThrashDirectAim_SetParameters_ReadsTheKeysAndAddsTheMissingOnesWithDefaults()
    {
        var aim = new ThrashDirectAim();
        var parameterSet = new ParameterSet();
        parameterSet.Parameters.Add(new ParameterSetEntry { Key = "MaximumCharge", Value = "12" });
        parameterSet.Parameters.Add(new ParameterSetEntry { Key = "MinimumRL", Value = "0.75" });

        aim.SetParameters(parameterSet);

        Assert.Equal(12, aim.Parameters.MaximumCharge);
        Assert.Equal(0.75, aim.Parameters.MinimumRL);
        Assert.Equal(3, aim.Parameters.SignalToNoiseCutoff);
        Assert.Equal(new[] { "MaximumCharge", "MaximumMass", "MinimumRL", "SignalToNoiseCutoff" },
            parameterSet.Parameters.Select(p => p.Key).OrderBy(k => k));
    }

    private static ThrashWrapperAim Wrapper()
    {
        var dir = AppContext.BaseDirectory;
        var program = Path.Combine(dir, OperatingSystem.IsWindows() ? "ThrashWrapper.exe" : "ThrashWrapper");
        return new ThrashWrapperAim(new ThrashParameters(), program, dir);
    }

    [Fact]
    public void ThrashWrapperAim_InferMass_RunsTheHelperProgramAndGetsTheMassBack()
    {
        var masses = Wrapper().InferMass(Simulate(Formula10k, 1000, out var monoMass, 10));

        var mass = Assert.Single(masses);
        Assert.InRange(mass.Mass, monoMass - 0.05, monoMass + 0.05);
        Assert.Equal(10, mass.ChargeStates.Single().Charge);
    }

    [Fact]
    public void ThrashWrapperAim_InferMass_AnErrorInTheHelperComesBackAsItsException()
    {
        var spectrum = Simulate(Formula10k, 1000, out _, 10);
        // Without sampled noise the helper's THRASH call fails.
        var noNoise = new ProfileSpectrum(spectrum.GetMz(), spectrum.GetIntensity());

        var e = Assert.Throws<InvalidOperationException>(() => Wrapper().InferMass(noNoise));
        Assert.Equal("ThrashWrapper Exception", e.Message);
    }

    [Fact]
    public void ThrashWrapperAim_InferMass_RefusesCentroidData()
    {
        var centroids = new CentroidSpectrum(new[] { 1000.0, 1000.1 }, new[] { 5.0, 6.0 }, null);

        Assert.Throws<InvalidDataException>(() => Wrapper().InferMass(centroids));
    }
}
