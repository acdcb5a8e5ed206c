/*
 * Round-trip tests for PufConverter between in-memory search results and PUF objects. The first
 * test converts a target and coverage from MakeTargetAndCoverage into a PUF experiment, writes it
 * with PufWriter to a temporary .pufx file, parses it back and compares. The second builds a
 * PufExperiment by hand and converts it into a target with one coverage per hit. Each test
 * instance gets its own file path, and Dispose deletes that file if it was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TopDown.InstrumentData;
using TopDown.IO;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.Search;
using Xunit;

namespace TopDown.Tests
{
    public class PufConverterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named path.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "pufconv-" + Guid.NewGuid().ToString("N") + ".pufx");

        public void Dispose()
        {
            if (File.Exists(_path)) File.Delete(_path);
        }

        // A target with one precursor (MS1) and two fragments (ETD MS2), and one coverage whose hit on
        // PEPTIDE matched b2 to the first fragment and y3 to the second.
        private static (Target, FragmentCoverage) MakeTargetAndCoverage()
        {
            // The mock supplies the b and y ion types for the matched fragments below.
            var core = new MockCoreInformationProvider();
            var target = new Target(800.4) { Id = 4, Comment = "scan 4" };
            var ms1 = new Spectrum(1);
            // Mass id 1 becomes the intact id that the hit list refers to (IntactId 1). The value
            // 799.36 is read back as the intact's monoisotopic mass.
            var precursor = new NeutralMass(1, 799.36, 799.8, 1e6);
            target.CreateAndAddMapping(ms1, precursor, precursor.CreateAndAddChargeStateObservation(ms1));
            // The MS2 spectrum's method id is what the experiment reports as its fragmentation
            // method, read back as "ETD".
            var ms2 = new Spectrum(2) { FragmentationMethodId = "ETD" };
            var b2 = new NeutralMass(2, 226.08, 226.2, 500);
            var y3 = new NeutralMass(3, 376.19, 376.4, 700);
            target.CreateAndAddMapping(ms2, b2, b2.CreateAndAddChargeStateObservation(ms2));
            target.CreateAndAddMapping(ms2, y3, y3.CreateAndAddChargeStateObservation(ms2));

            var coverage = new FragmentCoverage(target) { MatchingPrecursor = precursor };
            // The N-terminal ion type counts as a b ion and the C-terminal one as a y ion, giving
            // the BIons and YIons counts of 1 each.
            var bIon = new MatchedTheoreticalFragment("B2", core.GetIonType(IonPair.BY, Terminus.N)) { TheoreticalMass = 226.077 };
            bIon.CreateAndAddMatch(InferredMassFromSummary.Create(b2), 0.003, 13.3);
            var yIon = new MatchedTheoreticalFragment("Y3", core.GetIonType(IonPair.BY, Terminus.C)) { TheoreticalMass = 376.187 };
            yIon.CreateAndAddMatch(InferredMassFromSummary.Create(y3), 0.003, 8.0);
            coverage.AddMatchingTheoreticalFragments(new[] { bIon, yIon });

            // The CR/LF in the description reads back as two spaces, "Test peptide  precursor".
            var entry = new ProteinEntry("P99999", "PEP1", "Test peptide\r\nprecursor");
            // The converter takes the gene id 42 and protein form 7 for the hit out of this
            // description text.
            var isoform = new ProteinIsoform("P99999", entry, "GeneId: 42, ProteinFormId: 7, alt", "PEPTIDE");
            var chemical = new ChemicalProteoform("PEPTIDE");
            var candidate = CandidateProteoform.Create(new ResultChemicalProteoform(chemical, 799.36, 799.8,
                new BiologicalProteoform(isoform, chemical, null, 0, 6)), core);
            var hit = coverage.CreateAndAddNewHit(candidate);
            hit.MassDifferenceDaltons = 0.004;
            hit.MassDifferencePpm = 5.0;
            hit.ProbabilityScore = 1.5e-7;
            hit.ExpectedValueScore = 2e-5;
            return (target, coverage);
        }

        [Fact]
        public void PufConverter_BuildsExperimentsAndHitListsThatPufWriterAndPufParserReadBack()
        {
            var (target, coverage) = MakeTargetAndCoverage();
            var converter = new PufConverter();

            // The experiment is built directly from the target and its coverages; the null
            // arguments leave out the optional inputs.
            var experiment = converter.CreatePufExperiment(target, null, null, null, new[] { coverage });
            // The hit list is built on its own and compared with the parsed one at the end, so
            // both conversion paths must agree.
            var hitList = converter.CreatePufHitList(new[] { coverage }, null, null, 1, new StringBuilder(), new System.Collections.Generic.HashSet<TopDown.Database.MySql.PtmGroup>());
            new PufWriter().WriteExperiments(new[] { experiment }, _path);
            var read = new PufParser().ParseFile(_path).Single();

            Assert.Equal(4, read.Id);
            Assert.Equal("ETD", read.FragmentationMethod);
            Assert.Equal(799.36, read.Intacts.Single().MonoisotopicMass, 6);
            // The fragment ids are the NeutralMass ids 2 and 3 given above.
            Assert.Equal(new[] { 2, 3 }, read.Fragments.Select(x => x.Id));
            var analysis = read.Analyses.Single();
            // The writer writes the legend; the parser does not read it back.
            Assert.Equal("Cysteine|fc1:", experiment.Analyses.Single().Results.Legend);
            // Exactly one hit list, because there is one coverage with one hit.
            var readHitList = analysis.Results.HitLists.Single();
            Assert.Equal(1, readHitList.IntactId);
            var hit = readHitList.Hits.Single();
            Assert.Equal("Test peptide  precursor", hit.Description);
            Assert.Equal(42, hit.MatchingGeneId);
            Assert.Equal(7, hit.ProteinForm);
            // The length of PEPTIDE.
            Assert.Equal(7, hit.SequenceLength);
            Assert.Equal(799.36, hit.TheoreticalMass, 6);
            Assert.Equal(1.5e-7, double.Parse(hit.Scores.Single(x => x.Name == "p_score").Value), 9);
            Assert.Equal("PEPTIDE", hit.MatchingSequence.Resid);
            // b2 cuts after E, y3 before I.
            Assert.Equal("PE|PT~IDE", hit.MatchingSequence.Format);
            // One b ion plus one y ion.
            Assert.Equal(2, hit.MatchingFragmentList.Total);
            Assert.Equal(1, hit.MatchingFragmentList.BIons);
            Assert.Equal(1, hit.MatchingFragmentList.YIons);
            // Each matched fragment points back to the id of the observed fragment mass it
            // matched.
            Assert.Equal(new[] { 2, 3 }, hit.MatchingFragmentList.MatchingFragments.Select(f => f.Matches.Single().Id));

            var listed = hitList.Hits.Single();
            Assert.Equal(1, hitList.IntactId);
            Assert.Equal(hit.MatchingSequence.Format, listed.MatchingSequence.Format);
            Assert.Equal(hit.Description, listed.Description);
        }

        [Fact]
        public void PufConverter_CreateExperiment_BuildsTargetAndOneCoveragePerHit()
        {
            var experiment = new PufExperiment { Id = 9, Comment = "scan 9", FragmentationMethod = "CID" };
            // Intact id 1 matches the hit list's IntactId, which ties the hits to this precursor.
            experiment.Intacts.Add(new PufMassNode { Id = 1, MonoisotopicMass = 799.36, AverageMass = 799.8, Intensity = 1e6 });
            experiment.Fragments.Add(new PufMassNode { Id = 2, MonoisotopicMass = 226.08, Intensity = 500 });
            experiment.Fragments.Add(new PufMassNode { Id = 3, MonoisotopicMass = 376.19, Intensity = 700 });
            var hitList = new PufHitList { IntactId = 1 };
            // The UniProt form: accession (isoform suffix dropped) and the recommended name.
            var first = new PufHit { Id = 1, Description = "P99999-2 RecName: Full=Test protein; Flags: Precursor;", SequenceLength = 7, TheoreticalMass = 799.36, MassDifferenceDa = 0.004 };
            first.MatchingSequence.Resid = "PEPTIDE";
            first.Scores.Add(new PufNameValuePair("p_score", "1.5e-7"));
            first.Scores.Add(new PufNameValuePair("expected", "3e-5"));
            var b2 = new PufMatchingFragment { Name = "B2", TheoreticalMass = 226.077 };
            b2.Matches.Add(new PufMatch { Id = 2, MassDifferenceDa = 0.003 });
            var y3 = new PufMatchingFragment { Name = "Y3", TheoreticalMass = 376.187 };
            y3.Matches.Add(new PufMatch { Id = 3, MassDifferenceDa = 0.003 });
            first.MatchingFragmentList.BIons = 1;
            first.MatchingFragmentList.YIons = 1;
            first.MatchingFragmentList.MatchingFragments.Add(b2);
            first.MatchingFragmentList.MatchingFragments.Add(y3);
            // A description without an accession gives an UNKNOWN entry with the description as is.
            var second = new PufHit { Id = 2, Description = "unnamed", SequenceLength = 7, TheoreticalMass = 799.36 };
            second.MatchingSequence.Resid = "PEPTIDE";
            hitList.Hits.Add(first);
            hitList.Hits.Add(second);
            var analysis = new PufAnalysis { Results = new PufResults() };
            analysis.Results.HitLists.Add(hitList);
            experiment.Analyses.Add(analysis);

            // The result pairs the rebuilt target with its fragment coverages.
            var pair = new PufConverter().CreateExperiment(experiment, new MockCoreInformationProvider());

            Assert.Equal("scan 9", pair.Target.Comment);
            Assert.Equal(799.36, pair.Target.Precursors.Single().Mass, 6);
            Assert.Equal(new[] { 226.08, 376.19 }, pair.Target.Fragments.Select(f => f.Mass));
            // One coverage for each hit, numbered by the hit ids 1 and 2.
            Assert.Equal(new[] { 1, 2 }, pair.FragmentCoverages.Select(c => c.Id));
            var coverage = pair.FragmentCoverages.First();
            // Every coverage shares the target's single precursor object rather than a copy.
            Assert.Same(pair.Target.Precursors.Single(), coverage.MatchingPrecursor);
            Assert.Equal(1, coverage.NTerminalIons);
            Assert.Equal(1, coverage.CTerminalIons);
            // Cleavage sites are zero-based bonds: b2 after residue 2, y3 before the last three.
            Assert.Equal(new[] { 1, 4 }, coverage.MatchingFragments.Select(f => f.CleavageSiteIndex));
            Assert.Equal(new[] { 226.08, 376.19 }, coverage.MatchingFragments.Select(f => f.Matches.Single().Mass));
            var hit = coverage.Hits.Single();
            Assert.Same(coverage, hit.FragmentCoverage);
            Assert.Equal(1.5e-7, hit.ProbabilityScore, 12);
            Assert.Equal(1, hit.ParsimonyScore);
            Assert.Equal(1, hit.NTerminalIonsCount);
            var isoform = hit.Proteoform.Proteoform.BiologicalProteoform.Isoform;
            Assert.Equal("PEPTIDE", hit.Proteoform.Proteoform.Sequence);
            Assert.Equal("P99999", isoform.ProteinEntry.AccessionNumber);
            // Only the Full= value up to its semicolon is kept; the Flags part is dropped.
            Assert.Equal("Test protein", isoform.ProteinEntry.Description);

            var unknown = pair.FragmentCoverages.Last().Hits.Single().Proteoform.Proteoform.BiologicalProteoform.Isoform.ProteinEntry;
            // With no accession to parse, the entry falls back to UNKNOWN and keeps the whole
            // description.
            Assert.Equal("UNKNOWN", unknown.AccessionNumber);
            Assert.Equal("unnamed", unknown.Description);
        }
    }
}
