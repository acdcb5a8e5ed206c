/*
 * Builds centroid spectra from Mercury7 isotope envelopes laid over a flat noise of 1. The tests
 * check that IsotopicDistributionQualityValidator accepts an envelope that is present and rejects
 * one that is absent, both at a single charge and across a charge range. ProteoformValidator must
 * report fragments of a theoretical fragmentation at exactly the charges at which they were
 * simulated. The provider, isotope generator and validation parameters are static and shared by
 * every test.
 */
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using Xunit;

namespace TopDown.Deconvolution.Tests;

public class ValidatorTests
{
    private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
    private static readonly Mercury7 Isotopes = new(1e-3);
    private static readonly IsotopicValidationParameters Parameters = new(10, 10, 5);

    /// <summary>
    /// A centroid spectrum of the given charged envelopes (tallest peak of each at its height) over
    /// a flat noise of 1.
    /// </summary>
    private static CentroidSpectrum Centroids(params (IChargedIsotopicDistribution Distribution, double Height)[] envelopes)
    {
        // Each envelope is scaled so its tallest peak equals the requested height. For example,
        // relative intensities 0.4, 1.0 and 0.8 with height 1000 become 400, 1000 and 800.
        var peaks = envelopes.SelectMany(e =>
        {
            var mz = e.Distribution.GetMz();
            var intensity = e.Distribution.GetIntensity();
            var max = intensity.Max();
            return mz.Select((m, i) => (Mz: m, Intensity: e.Height * intensity[i] / max));
        }).OrderBy(p => p.Mz).ToList();
        var noise = new SampledNoise(new[] { 100.0, 3000.0 }, new[] { 1.0, 1.0 }, new[] { 0.0, 0.0 });
        // The third array is all zeros, one per peak.
        return new CentroidSpectrum(peaks.Select(p => p.Mz).ToArray(), peaks.Select(p => p.Intensity).ToArray(), new double[peaks.Count], noise);
    }

    [Fact]
    public void IsotopicDistributionQualityValidator_Validate_FindsASimulatedEnvelopeOfTheFormula()
    {
        var formula = ChemicalFormula.ParseString("C60H98N16O20S", Provider);
        var spectrum = Centroids((Isotopes.GenerateChargedIsotopicDistribution(formula, 2), 1000));

        var result = new IsotopicDistributionQualityValidator().Validate(spectrum.GetFullCentroidData(), formula, 2, Parameters);

        Assert.True(result.IsFragment);
        Assert.True(result.FitScore > 0.9);
        // The tallest peak is 1000 over a noise of 1, so a ratio well above 100 is expected.
        Assert.True(result.SignaltoNoise > 100);
    }

    [Fact]
    public void IsotopicDistributionQualityValidator_Validate_AnEnvelopeThatIsNotThereIsNoFragment()
    {
        var formula = ChemicalFormula.ParseString("C60H98N16O20S", Provider);
        var other = ChemicalFormula.ParseString("C50H80N14O18", Provider);
        // The spectrum holds only the other formula's envelope, so nothing matches the formula
        // being validated.
        var spectrum = Centroids((Isotopes.GenerateChargedIsotopicDistribution(other, 2), 1000));

        var result = new IsotopicDistributionQualityValidator().Validate(spectrum.GetFullCentroidData(), formula, 2, Parameters);

        Assert.False(result.IsFragment);
    }

    [Fact]
    public void IsotopicDistributionQualityValidator_Validate_ANeutralMassFindsItsEnvelopeAtEachCharge()
    {
        var formula = ChemicalFormula.ParseString("C60H98N16O20S", Provider);
        var spectrum = Centroids((Isotopes.GenerateChargedIsotopicDistribution(formula, 1), 1000), (Isotopes.GenerateChargedIsotopicDistribution(formula, 2), 1000));

        // This overload takes the uncharged distribution and validates every charge from 1 to 2;
        // both charges were placed in the spectrum at equal height.
        var result = new IsotopicDistributionQualityValidator().Validate(spectrum.GetFullCentroidData(), Isotopes.GenerateIsotopicDistribution(formula), Parameters, 1, 2);

        Assert.All(result.ChargeStateResults, r => Assert.True(r.IsFragment));
        Assert.True(result.Score > 0.9);
    }

    [Fact]
    public void ProteoformValidator_Validate_FindsTheFragmentsInTheSpectrumAtTheirCharges()
    {
        var fragmentation = TheoreticalFragmentation.CreateFromProteoform(new ChemicalProteoform("PEPTIDEKLMNQ"),
            Provider.GetIonTypesByFragmentationMethodId("HCD"), Provider, includeInternalFragments: false);
        // ToDictionary throws on a repeated name, so each named fragment must be unique within the
        // fragmentation.
        var named = fragmentation.TheoreticalChemicalFragments.SelectMany(f => f.NamedFragments).ToDictionary(n => n.Name);
        var b5 = named["b5"].TheoreticalChemicalFragment;
        var y7 = named["y7"].TheoreticalChemicalFragment;
        // b5 is placed only at charge 1 and y7 only at charge 2.
        var spectrum = Centroids(
            (Isotopes.GenerateChargedIsotopicDistribution(b5.ChemicalFormula, 1), 800),
            (Isotopes.GenerateChargedIsotopicDistribution(y7.ChemicalFormula, 2), 600));

        // The validator searches charges 1 to 3, so finding just one charge per fragment shows it
        // rejects charges that were not simulated.
        var results = new ProteoformValidator(new IsotopicDistributionQualityValidator(), Parameters)
            .Validate(spectrum, fragmentation, Isotopes, 1, 3);

        var found = results.ToDictionary(r => r.TheoreticalIon, r => r.IsotopicValidationResults.Select(c => c.Charge).ToList());
        Assert.Equal(new[] { 1 }, found[b5]);
        Assert.Equal(new[] { 2 }, found[y7]);
        // b3 was never placed in the spectrum and must not appear among the results at all.
        Assert.DoesNotContain(named["b3"].TheoreticalChemicalFragment, found.Keys);
    }
}
