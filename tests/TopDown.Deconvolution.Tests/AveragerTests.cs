/*
 * Checks how Averager combines profile and centroid spectra and how GraphBasedAverager joins
 * points across scans. Profile inputs come from Spectra: Gaussian peaks of sigma 0.005 on a 0.001
 * m/z grid from 999 to 1001. Results can therefore be checked against simple means of the peak
 * heights. The cases cover noise handling, trimming of zero runs, input with no signal, and
 * grouping by resolution or ppm.
 */
using Xunit;

namespace TopDown.Deconvolution.Tests;

public class AveragerTests
{
    [Fact]
    public void Average_OfProfiles_IsThePointwiseMeanWithTheNoiseAveraged()
    {
        // Both spectra share the grid and the noise and differ only in peak height.
        var first = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 10));
        var second = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 30));

        var average = new Averager().Average(first, second);

        // The mean of 10 and 30 is 20; the range allows for sampling error at the apex.
        Assert.InRange(average.GetIntensity().Max(), 19.9, 20.1);
        // Noise of two spectra shrinks by the square root of two above the baseline.
        Assert.NotNull(average.SampledNoise);
        // Level 4 minus baseline 1 leaves 3; 3 / √2 ≈ 2.1213, plus the baseline gives ≈ 3.1213.
        Assert.All(average.SampledNoise.GetIntensity(), n => Assert.Equal(1 + 3 / Math.Sqrt(2), n, 6));
    }

    [Fact]
    public void Average_OfProfiles_NoiseIsLeftOutUnlessEverySpectrumHasIt()
    {
        var first = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 10));
        // Only the second spectrum lacks noise, and that alone drops it from the average.
        var second = Spectra.Profile(null, (1000.0, 30));

        Assert.Null(new Averager().Average(first, second).SampledNoise);
    }

    [Fact]
    public void Average_OfProfiles_KeepsOnlyTheTrimmingSizeOfZerosAroundSignal()
    {
        // The peaks sit a full m/z apart, so a long run of zeros lies between them.
        var first = Spectra.Profile(null, (999.5, 10), (1000.5, 10));
        var second = Spectra.Profile(null, (999.5, 10), (1000.5, 10));

        var average = new Averager(trimmingSize: 1).Average(first, second);

        // Each of the two peaks keeps one zero on either side; the zeros between are dropped.
        Assert.Equal(4, average.GetIntensity().Count(i => i == 0));
        // The grid starts with 2001 points, and fewer than 1000 remain.
        Assert.True(average.Length < first.Length / 2);
    }

    [Fact]
    public void Average_OfProfilesWithoutSignal_GivesAnEmptySpectrum()
    {
        // Every intensity is zero, so nothing counts as signal.
        var baseline = new ProfileSpectrum(new[] { 1000.0, 1000.001, 1000.002 }, new[] { 0.0, 0, 0 });

        Assert.Equal(0, new Averager().Average(baseline, baseline).Length);
    }

    [Fact]
    public void Average_OfCentroids_GroupsPeaksWithinResolutionAndDividesByTheScanCount()
    {
        // 1000.000 and 1000.004 are 4 ppm apart. At resolution 100000 a peak at 1000 is 0.01 m/z
        // wide, so the two fall in one group while 1200 stays apart.
        var first = new CentroidSpectrum(new[] { 1000.000, 1200.0 }, new[] { 10.0, 8.0 }, new[] { 100000.0, 100000.0 });
        var second = new CentroidSpectrum(new[] { 1000.004 }, new[] { 30.0 }, new[] { 100000.0 });

        var average = new Averager().Average(first, second);

        Assert.Equal(2, average.Length);
        // Intensity-weighted m/z of the group, summed intensity over two scans.
        Assert.Equal((1000.000 * 10 + 1000.004 * 30) / 40, average.GetMz()[0], 9);
        // The summed 40 divided by 2 scans gives 20.
        Assert.Equal(20, average.GetIntensity()[0], 9);
        // The peak seen in one scan of two is halved.
        Assert.Equal(4, average.GetIntensity()[1], 9);
    }

    [Fact]
    public void Average_OfOneCentroidSpectrum_ReturnsItAsItIs()
    {
        var only = new CentroidSpectrum(new[] { 1000.0 }, new[] { 10.0 }, new[] { 100000.0 });

        // A single spectrum comes back as the same instance, not as a copy.
        Assert.Same(only, new Averager().Average(only));
    }

    [Fact]
    public void GraphBasedAverager_Average_JoinsPointsOfDifferentScansWithin5Ppm()
    {
        var first = new MzSpectrum(new[] { 1000.000, 1200.0 }, new[] { 10.0, 8.0 });
        // 1000.000 and 1000.002 are 2 ppm apart, inside 5 ppm. Points at 1200 and 1300 each appear
        // in one scan only.
        var second = new MzSpectrum(new[] { 1000.002, 1300.0 }, new[] { 30.0, 6.0 });

        var average = new GraphBasedAverager(new IMzSpectrum[] { first, second }).Average();

        var peaks = average.GetMz().Zip(average.GetIntensity()).OrderBy(p => p.First).ToList();
        Assert.Equal(3, peaks.Count);
        Assert.Equal((1000.000 * 10 + 1000.002 * 30) / 40, peaks[0].First, 9);
        // Intensities are divided by the number of scans, so a point seen in one scan is halved.
        Assert.Equal(new[] { 20.0, 4.0, 3.0 }, peaks.Select(p => p.Second));
    }

    [Fact]
    public void GraphBasedAverager_Average_PassesOverAnEmptyScan()
    {
        var first = new MzSpectrum(new[] { 1000.0 }, new[] { 10.0 });
        var empty = new MzSpectrum(new double[0], new double[0]);

        var average = new GraphBasedAverager(new IMzSpectrum[] { first, empty }).Average();

        // The empty scan still counts in the divisor: 10 / 2 = 5.
        Assert.Equal(new[] { 5.0 }, average.GetIntensity());
    }
}
