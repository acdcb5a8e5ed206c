/*
 * Checks the profile centroider and the single-peak centroid finders on small synthetic spectra.
 * Centroider turns runs of a profile into centroids, each with m/z, intensity and resolution. Two
 * tests require it and the TopDown.SpectralProcessing Centroider to produce identical arrays.
 * GaussianCentroider and TopPeakCentroider each reduce one peak's points to a single centroid, and
 * TopPeakPicker picks the tallest points and reports masses.
 */
using Xunit;

namespace TopDown.Deconvolution.Tests;

public class CentroiderTests
{
    // A Gaussian of sigma 0.005 at m/z 1000 has a full width at half maximum of 2.3548 * 0.005.
    private const double ExpectedResolution = 1000.0 / (2.3548 * 0.005);

    [Fact]
    public void CalculateCentroidData_GivesOneCentroidPerPeakAtItsApex()
    {
        var profile = Spectra.Profile(null, (1000.0, 100), (1000.5, 50));

        var centroids = new Centroider().CalculateCentroidData(profile);

        Assert.Equal(2, centroids.Length);
        Assert.Equal(1000.0, centroids.GetMz()[0], 3);
        Assert.Equal(1000.5, centroids.GetMz()[1], 3);
        Assert.InRange(centroids.GetIntensity()[0], 99, 101);
        Assert.InRange(centroids.GetIntensity()[1], 49.5, 50.5);
        // The ±5% allows for the 0.001 sampling around the half-height crossings.
        Assert.InRange(centroids.GetResolution()[0], 0.95 * ExpectedResolution, 1.05 * ExpectedResolution);
    }

    [Fact]
    public void CalculateCentroidData_ATolerance_SplitsARunAtAGapWiderThanIt()
    {
        // The climb goes on across the gap of almost 1 m/z unless a tolerance stops it.
        var profile = new ProfileSpectrum(new[] { 1000.0, 1000.001, 1001.0, 1001.001, 1001.002 }, new[] { 1.0, 2, 4, 5, 1 });

        var untolerant = new Centroider().CalculateCentroidData(profile);
        var tolerant = new Centroider().CalculateCentroidData(profile, Tolerance.Create(10));

        // Without a tolerance the climb to 5 forms one run; with one, the run splits at the gap
        // into two centroids.
        Assert.Equal(1, untolerant.Length);
        Assert.Equal(2, tolerant.Length);
    }

    [Fact]
    public void CalculateCentroidData_ARunWithoutAnInnerApexUsesItsHigherEnd()
    {
        // Only falling: the first point is the top, a zero point is assumed one step before it.
        var profile = new ProfileSpectrum(new[] { 1000.0, 1000.001, 1000.002 }, new[] { 9.0, 4, 1 });

        var centroids = new Centroider().CalculateCentroidData(profile);

        Assert.Equal(1, centroids.Length);
        Assert.InRange(centroids.GetMz()[0], 999.999, 1000.001);
        // The estimated apex is never below the tallest sample.
        Assert.True(centroids.GetIntensity()[0] >= 9.0);
    }

    [Fact]
    public void CalculateCentroidData_ARisingRunWhoseLastPointAloneIsAboveHalfHeight_HasAPositiveResolution()
    {
        // Half height is 5, and only the point at 10 lies above it.
        double[] mz = { 1000.000, 1000.001, 1000.002, 1000.003 }, intensity = { 1, 2, 10, 0 };

        var older = new Centroider().CalculateCentroidData(new ProfileSpectrum(mz, intensity));
        var newer = new TopDown.SpectralProcessing.Centroider().CalculateCentroidData(new TopDown.MassSpectrometry.ProfileSpectrum(mz, intensity));

        // The right edge lies between the last point and a zero one step on: a width of about 1.12 steps.
        Assert.InRange(older.GetResolution()[0], 891000, 892000);
        // The two implementations must match exactly, not just closely.
        Assert.Equal(older.GetResolution(), newer.GetResolution());
    }

    [Fact]
    public void TheCoreCentroider_AgreesWithThisOne()
    {
        // Three peaks at 1000.0, 1000.5 and 1000.7 on a 999 to 1001 grid, the last two close
        // enough to sit on each other's tails.
        var (mz, intensity) = Spectra.Gaussians(999.0, 1001.0, 0.001, 0.005, (1000.0, 100), (1000.5, 50), (1000.7, 20));

        var older = new Centroider().CalculateCentroidData(new ProfileSpectrum(mz, intensity));
        var newer = new TopDown.SpectralProcessing.Centroider().CalculateCentroidData(new TopDown.MassSpectrometry.ProfileSpectrum(mz, intensity));

        // Exact array equality, so any change in rounding or run splitting in either centroider
        // fails here.
        Assert.Equal(older.GetMz(), newer.GetMz());
        Assert.Equal(older.GetIntensity(), newer.GetIntensity());
        Assert.Equal(older.GetResolution(), newer.GetResolution());
    }

    [Fact]
    public void GaussianCentroider_FindCentroid_RecoversTheGaussianBetweenSamplePoints()
    {
        // A step of 0.002 from 999.98 puts samples at 1000.000 and 1000.002, so the true apex at
        // 1000.0007 falls between them.
        var (mz, intensity) = Spectra.Gaussians(999.98, 1000.02, 0.002, 0.005, (1000.0007, 80));

        var peak = new GaussianCentroider().FindCentroid(new MzSpectrum(mz, intensity));

        Assert.Equal(1000.0007, peak.Mz, 6);
        Assert.Equal(80, peak.Intensity, 3);
    }

    [Fact]
    public void GaussianCentroider_FindCentroid_AtAnApexBesideZeros_FitsTheRawIntensities()
    {
        var peak = new GaussianCentroider().FindCentroid(new MzSpectrum(new[] { 1000.000, 1000.001, 1000.002, 1000.003 }, new[] { 0.0, 10, 4, 0 }));

        // The parabola through (0, 10, 4) peaks an eighth of a step past the middle point.
        Assert.Equal(1000.001125, peak.Mz, 6);
        // The parabola through 0, 10, 4 evaluated an eighth of a step on: 10 + 2 × 0.125 − 8 ×
        // 0.125² = 10.125.
        Assert.Equal(10.125, peak.Intensity, 6);
    }

    [Fact]
    public void TopPeakCentroider_FindCentroid_TakesTheTallestSamplePoint()
    {
        var (mz, intensity) = Spectra.Gaussians(999.98, 1000.02, 0.002, 0.005, (1000.0007, 80));

        var peak = new TopPeakCentroider().FindCentroid(new MzSpectrum(mz, intensity));

        // The grid point nearest 1000.0007 is 1000.000 (0.0007 away, against 0.0013 for 1000.002),
        // so it is the tallest sample.
        Assert.Equal(1000.0, peak.Mz, 6);
        Assert.Equal(intensity.Max(), peak.Intensity);
    }

    [Fact]
    public void TopPeakPicker_TakesTheAskedNumberOfTallestPeaks()
    {
        var mz = Enumerable.Range(1, 10).Select(i => 100.0 * i).ToArray();
        // Each intensity equals its index, so the three tallest points are at m/z 1000, 900 and
        // 800.
        var spectrum = new ProfileSpectrum(mz, Enumerable.Range(1, 10).Select(i => (double)i).ToArray());

        var masses = new TopPeakPicker(3, 1).InferMass(spectrum).Select(m => Math.Round(m.Mass)).ToArray();

        // Masses come back in descending intensity, each one below its m/z after rounding; m/z
        // 1000, for example, gives 999.
        Assert.Equal(new[] { 999.0, 899.0, 799.0 }, masses);
    }
}
