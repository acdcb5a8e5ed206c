using Xunit;

namespace TopDown.Deconvolution.Tests;

public class AveragerTests
{
    [Fact]
    public void Average_OfProfiles_IsThePointwiseMeanWithTheNoiseAveraged()
    {
        var first = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 10));
        var second = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 30));

        var average = new Averager().Average(first, second);

        Assert.InRange(average.GetIntensity().Max(), 19.9, 20.1);
        // Noise of two spectra shrinks by the square root of two above the baseline.
        Assert.NotNull(average.SampledNoise);
        Assert.All(average.SampledNoise.GetIntensity(), n => Assert.Equal(1 + 3 / Math.Sqrt(2), n, 6));
    }

    [Fact]
    public void Average_OfProfiles_NoiseIsLeftOutUnlessEverySpectrumHasIt()
    {
        var first = Spectra.Profile(Spectra.FlatNoise(4, 1), (1000.0, 10));
        var second = Spectra.Profile(null, (1000.0, 30));

        Assert.Null(new Averager().Average(first, second).SampledNoise);
    }

    [Fact]
    public void Average_OfProfiles_KeepsOnlyTheTrimmingSizeOfZerosAroundSignal()
    {
        var first = Spectra.Profile(null, (999.5, 10), (1000.5, 10));
        var second = Spectra.Profile(null, (999.5, 10), (1000.5, 10));

        var average = new Averager(trimmingSize: 1).Average(first, second);

        // Each of the two peaks keeps one zero on either side; the zeros between are dropped.
        Assert.Equal(4, average.GetIntensity().Count(i => i == 0));
        Assert.True(average.Length < first.Length / 2);
    }

    [Fact]
    public void Average_OfCentroids_GroupsPeaksWithinResolutionAndDividesByTheScanCount()
    {
        var first = new CentroidSpectrum(new[] { 1000.000, 1200.0 }, new[] { 10.0, 8.0 }, new[] { 100000.0, 100000.0 });
        var second = new CentroidSpectrum(new[] { 1000.004 }, new[] { 30.0 }, new[] { 100000.0 });

        var average = new Averager().Average(first, second);

        Assert.Equal(2, average.Length);
        // Intensity-weighted m/z of the group, summed intensity over two scans.
        Assert.Equal((1000.000 * 10 + 1000.004 * 30) / 40, average.GetMz()[0], 9);
        Assert.Equal(20, average.GetIntensity()[0], 9);
        // The peak seen in one scan of two is halved.
        Assert.Equal(4, average.GetIntensity()[1], 9);
    }

    [Fact]
    public void Average_OfOneCentroidSpectrum_ReturnsItAsItIs()
    {
        var only = new CentroidSpectrum(new[] { 1000.0 }, new[] { 10.0 }, new[] { 100000.0 });

        Assert.Same(only, new Averager().Average(only));
    }
}
