using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Search.Fastp;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// Fastp candidates over a ProForma FASTA as the annotator's ProformaFastaWriter writes it: one record per
/// proteoform, header "pd|accession|description [OX=taxon] Proforma=n", the ProForma sequence on the next line.
/// </summary>
public class FastpTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("fastp").FullName;
    readonly ICoreInformationProvider _provider = InMemoryCoreInformationProvider.CreateFromEmbedded();

    public void Dispose() => Directory.Delete(_dir, true);

    class Target : ITarget
    {
        public Target(double mass) => Precursors = new List<IInferredNeutralMass> { new NeutralMass(mass) };
        public IList<IInferredNeutralMass> Precursors { get; }
        public ICollection<IFragmentSet> FragmentSets { get; } = new List<IFragmentSet>();
    }

    class NeutralMass : IInferredNeutralMass
    {
        public NeutralMass(double mass) => Mass = mass;
        public double Mass { get; }
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }

    double Mass(string sequence) => new ChemicalProteoform(sequence).GetProteoformMass(_provider).GetMass(MassType.Monoisotopic);

    [Fact]
    public void FastpProvider_GivesTheProteoformsOfTheFileWithinToleranceOfATargetMass()
    {
        var path = Path.Combine(_dir, "candidates.fastp");
        File.WriteAllText(path,
            ">pd|P00001|first protein OX=9606 Proforma=1\nPEPTIDEK\n" +
            ">pd|P00001|first protein OX=9606 Proforma=2\nPEPT[+79.966331]IDEK\n" +
            ">pd|P00002|second protein Proforma=1\nACDEFGHIK\n");
        var parameters = new FastpCandidateProvider.Parameters(Tolerance.Create(10));
        parameters.EnsureDefaultValues();
        var fastp = new FastpCandidateProvider(path, _provider, parameters);

        var candidate = Assert.Single(fastp.GetCandidates(new[] { new Target(Mass("PEPTIDEK") + 79.966331) }, null));
        Assert.Equal("PEPTIDEK", candidate.Proteoform.Sequence);
        Assert.Single(candidate.Proteoform.Modifications);
        Assert.Equal("P00001", candidate.Proteoform.BiologicalProteoform.Isoform.AccessionNumber);
        Assert.Equal(Mass("PEPTIDEK") + 79.966331, candidate.GetMass(MassType.Monoisotopic), 4);

        Assert.Equal("ACDEFGHIK", Assert.Single(fastp.GetCandidates(new[] { new Target(Mass("ACDEFGHIK")) }, null)).Proteoform.Sequence);
        Assert.Equal(3, fastp.GetCandidates(null, null).Count());
    }
}
