/*
 * Groups four small test classes. Candidate expansion is tested against a one-isoform database
 * with one modification feature, both unfiltered and filtered by a precursor mass. A profile
 * spectrum is round-tripped through each binary compression mode within mode-dependent tolerances.
 * The proton-shifted centroid spectrum is checked to keep its shifted m/z in its full data. The
 * slider is checked to find the one residue range whose mass matches a given mass.
 */
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.Tests;

public class CandidateExpansionTests
{
    private static (CandidateIsoformSequenceGenerator, ICoreInformationProvider) OnePhosphoSite()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var entry = new ProteinEntry("P00001", "GENE", "test protein");
        var isoform = new ProteinIsoform("P00001-1", entry, "test isoform", "PEPSIDEK");
        // This feature is what makes the generator produce a second, modified form, as the two
        // expected masses below show.
        isoform.AddFeature(3, "PSI-MOD", 46);
        var generator = new CandidateIsoformSequenceGenerator(provider, new[] { isoform }, new CandidateIsoformSequenceGenerator.Parameters());
        return (generator, provider);
    }

    [Fact]
    public void IsoformWithOnePhosphoSite_ExpandsToUnmodifiedAndPhosphorylated()
    {
        var (generator, provider) = OnePhosphoSite();
        var expander = new CandidateProteoformExpander(generator, provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(10)));

        // A null target list asks for every candidate without any precursor filter.
        var masses = expander.GetCandidates(null).Select(c => Math.Round(c.GetMass(MassType.Monoisotopic), 4)).OrderBy(m => m).ToList();

        // The unmodified mass is the sum of the residue masses plus one water.
        double unmodified = "PEPSIDEK".Sum(r => provider.GetResidue(r).GetMass(MassType.Monoisotopic)) + provider.GetWaterMass(MassType.Monoisotopic);
        // Masses are rounded to four decimals before comparing. The modified form lies 79.966331
        // above the unmodified one.
        Assert.Equal(new[] { Math.Round(unmodified, 4), Math.Round(unmodified + 79.966331, 4) }, masses);
    }

    [Fact]
    public void PrecursorOutsideTheIsoformsMassRange_GivesNoCandidates()
    {
        var (generator, provider) = OnePhosphoSite();
        var expander = new CandidateProteoformExpander(generator, provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(10)));

        var far = new Target(new NeutralMass(5000.0));
        // 5000 lies far from both candidates, so the filter leaves nothing.
        Assert.Empty(expander.GetCandidates(new[] { far }));

        var near = new Target(new NeutralMass(expander.GetCandidates(null).Max(c => c.GetMass(MassType.Monoisotopic))));
        // A precursor at the heavier candidate's mass keeps both candidates, not just the one it
        // matches.
        Assert.Equal(2, expander.GetCandidates(new[] { near }).Count());
    }

    /// <summary>
    /// This minimal ITarget holds one precursor and no fragment sets.
    /// </summary>
    private class Target : ITarget
    {
        public Target(IInferredNeutralMass precursor) => Precursors = new List<IInferredNeutralMass> { precursor };
        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSet> FragmentSets { get; } = new List<IFragmentSet>();
        public bool HasPrecursor() => Precursors.Count > 0;
    }

    /// <summary>
    /// Intensity, score and summed intensity are fixed at 1 with no charge states, so only Mass
    /// varies between instances.
    /// </summary>
    private class NeutralMass : IInferredNeutralMass
    {
        public NeutralMass(double mass) => Mass = mass;
        public double Mass { get; }
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }
}

public class BinarySpectrumTests
{
    [Theory]
    [InlineData(mzMLCompressionModes.Gzip)]
    [InlineData(mzMLCompressionModes.MsNumpress)]
    [InlineData(mzMLCompressionModes.MsNumpressZlib)]
    public void ProfileSpectrum_RoundTripsThroughBinaryArrays(mzMLCompressionModes mode)
    {
        double[] mz = { 400.1234567, 400.1334567, 400.1434567, 400.15345, 512.987654 };
        double[] intensity = { 0, 1250.5, 98000.25, 3.75, 12 };
        var spectrum = new ProfileSpectrum(mz, intensity);

        var binary = spectrum.CreateBinarySpectrum(mode);
        var back = binary.GetSpectrum();

        Assert.IsType<ProfileSpectrum>(back);
        for (int i = 0; i < mz.Length; i++)
        {
            // numpress linear keeps m/z to well under a ppm, slof keeps intensities to a few parts in 10^4
            Assert.Equal(mz[i], back.GetMz()[i], mode == mzMLCompressionModes.Gzip ? 9 : 5);
            // Gzip must be exact to 1e-12. Numpress allows 5e-4 of the value plus 1e-9; for
            // example, 98000.25 may drift by about 49, while the zero intensity must come back
            // within 1e-9.
            double tolerance = mode == mzMLCompressionModes.Gzip ? 1e-12 : intensity[i] * 5e-4 + 1e-9;
            Assert.Equal(intensity[i], back.GetIntensity()[i], tolerance);
        }
    }
}

public class PlusProtonSpectrumTests
{
    [Fact]
    public void ShiftedCentroidSpectrum_FullDataCarriesTheShiftedMz()
    {
        var original = new CentroidSpectrum(new[] { 500.0, 600.0 }, new[] { 10.0, 20.0 }, new[] { 1e5, 1e5 });

        var shifted = PlusProtonSpectrum.Create(original);

        // Both sides come from the shifted spectrum, so full data still carrying the original 500
        // and 600 would fail whenever the shift is nonzero.
        Assert.Equal(shifted.GetMz(), shifted.GetFullCentroidData().Mz);
    }
}

public class SlidingTests
{
    [Fact]
    public void Slide_FindsTheSubsequenceThatWeighsThePrecursorMass()
    {
        ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
        var candidate = CandidateProteoform.CreateWithoutBiologicalInfo(new ChemicalProteoform("GASPVTKLMW"), provider);
        // The target mass is the PVTK residues plus one water, the mass of that stretch as a free
        // peptide.
        double sub = "PVTK".Sum(r => provider.GetResidue(r).GetMass(MassType.Monoisotopic)) + provider.GetWaterMass(MassType.Monoisotopic);

        var ranges = new ProteoformSlider().Slide(candidate, sub, Tolerance.Create(5), MassType.Monoisotopic, provider).ToList();

        var range = Assert.Single(ranges);
        // Min and Max are inclusive zero-based indices. PVTK spans indices 3 to 6, giving a length
        // of 6 - 3 + 1 = 4.
        Assert.Equal("PVTK", "GASPVTKLMW".Substring(range.Min, range.Max - range.Min + 1));
    }
}
