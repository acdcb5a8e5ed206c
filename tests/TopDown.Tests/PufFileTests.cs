/*
 * Round-trips experiments through the PUF XML writer, parser and locator. MakeExperiment builds
 * one experiment with an intact mass, two fragments and one analysis holding a single hit with one
 * matched fragment. The tests write experiments to a temp file, read them back with PufParser or
 * index them with PufLocator, and compare fields. Two tests switch the current culture to de-DE,
 * where the decimal separator is a comma, and restore it in finally. Another parses hand-written
 * XML with no whitespace between elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TopDown.IO;
using Xunit;

namespace TopDown.Tests
{
    public class PufFileTests : IDisposable
    {
        /// <summary>
        /// One unique .pufx path per test instance, which Dispose deletes if a test wrote it.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "puf-" + Guid.NewGuid().ToString("N") + ".pufx");

        public void Dispose()
        {
            if (File.Exists(_path)) File.Delete(_path);
        }

        private static PufExperiment MakeExperiment(int id, double intactMass)
        {
            var experiment = new PufExperiment { Id = id, Source = "run1.raw", Comment = "scan " + id, FragmentationMethod = "ECD", IonType = "C/Z" };
            // The m/z is derived from the mass: 8564.6 / 10 + 1.007 = 857.467.
            experiment.Intacts.Add(new PufMassNode { Id = 1, MonoisotopicMass = intactMass, MonoisotopicMz = intactMass / 10 + 1.007, Intensity = 1000 });
            experiment.Fragments.Add(new PufMassNode { Id = 2, MonoisotopicMass = 500.25, Intensity = 50 });
            experiment.Fragments.Add(new PufMassNode { Id = 3, MonoisotopicMass = 700.5, Intensity = 70 });

            var analysis = new PufAnalysis { Id = 1, Type = "absolute_mass", Comment = "search", Database = new PufDatabase { InternalName = "human", DisplayName = "Human" } };
            analysis.SearchParameters.Add(new PufSearchParameter("intact_mass_tolerance", "10"));
            analysis.HitCriteria = new PufHitCriteria { Max = 5 };

            // TheoreticalMass is intactMass - 0.01, so for 12000.1 the read-back check expects
            // 12000.09.
            var hit = new PufHit { Id = 7, MatchingGeneId = 11, ProteinForm = 12, Description = "Ubiquitin", SequenceLength = 76, TheoreticalMass = intactMass - 0.01, MassDifferenceDa = 0.01, MassDifferencePPM = 1.2 };
            hit.MatchingSequence = new PufSequence { Resid = "MQIF", Format = "resid", Display = "MQIF" };
            hit.Scores.Add(new PufNameValuePair("p_score", "1E-10"));
            // Total is 1, matching the single matching fragment added below.
            hit.MatchingFragmentList.Total = 1;
            var fragment = new PufMatchingFragment { Name = "c4", TheoreticalMass = 500.24 };
            // Match Id 2 equals the Id of the 500.25 fragment node.
            fragment.Matches.Add(new PufMatch { Id = 2, MassDifferenceDa = 0.01, MassDifferencePPM = 20 });
            hit.MatchingFragmentList.MatchingFragments.Add(fragment);

            // IntactId 1 refers to the intact node's Id.
            var hitList = new PufHitList { IntactId = 1 };
            hitList.Hits.Add(hit);
            analysis.Results = new PufResults();
            analysis.Results.HitLists.Add(hitList);
            experiment.Analyses.Add(analysis);
            return experiment;
        }

        [Fact]
        public void PufWriter_WritesExperimentsThatPufParserReadsBack()
        {
            new PufWriter().WriteExperiments(new[] { MakeExperiment(1, 8564.6), MakeExperiment(2, 12000.1) }, _path);

            var experiments = new PufParser().ParseFile(_path).ToList();

            // Experiments read back in the order they were written.
            Assert.Equal(new[] { 1, 2 }, experiments.Select(x => x.Id));
            var second = experiments[1];
            Assert.Equal("run1.raw", second.Source);
            Assert.Equal("ECD", second.FragmentationMethod);
            Assert.Equal(12000.1, second.Intacts.Single().MonoisotopicMass, 6);
            Assert.Equal(new[] { 500.25, 700.5 }, second.Fragments.Select(x => x.MonoisotopicMass));

            var analysis = second.Analyses.Single();
            Assert.Equal("absolute_mass", analysis.Type);
            Assert.Equal("human", analysis.Database.InternalName);
            var hit = analysis.Results.HitLists.Single().Hits.Single();
            Assert.Equal(7, hit.Id);
            Assert.Equal("Ubiquitin", hit.Description);
            Assert.Equal(12000.09, hit.TheoreticalMass, 6);
            // Scores keep their text form, so "1E-10" returns as the same string.
            Assert.Equal("1E-10", hit.Scores.Single(x => x.Name == "p_score").Value);
            Assert.Equal("c4", hit.MatchingFragmentList.MatchingFragments.Single().Name);
        }

        [Fact]
        public void PufParser_ReadsAFileWrittenWithoutWhitespace()
        {
            // One line of XML with no whitespace. The second hit holds only protein_form, so
            // elements it lacks must not stop parsing.
            var xml = "<data_set><ms-ms_experiment id=\"3\"><instrument_data><intact_list><intact id=\"1\">"
                + "<mz_monoisotopic>857.5</mz_monoisotopic><mz_average>858</mz_average><mass_monoisotopic>8564.6</mass_monoisotopic>"
                + "<mass_average>8570</mass_average><intensity>1000</intensity></intact></intact_list></instrument_data>"
                + "<analysis id=\"1\" type=\"absolute_mass\"><results><hit_list intact_id=\"1\"><hit id=\"7\">"
                + "<matching_gene_id>11</matching_gene_id><protein_form>12</protein_form><sequence_length>76</sequence_length>"
                + "<theoretical_mass>8564.59</theoretical_mass><mass_difference_da>0.01</mass_difference_da>"
                + "<matching_fragment_list total=\"1\"><matching_fragment><name>c4</name><theoretical_mass>500.24</theoretical_mass>"
                + "<match id=\"2\"><mass_difference_da>0.01</mass_difference_da><mass_difference_ppm>20</mass_difference_ppm></match>"
                + "</matching_fragment></matching_fragment_list></hit><hit id=\"8\"><protein_form>13</protein_form></hit>"
                + "</hit_list></results></analysis></ms-ms_experiment></data_set>";

            var experiment = new PufParser().ParseXml(xml).Single();

            var intact = experiment.Intacts.Single();
            // Each numeric child of the intact element maps to its own property.
            Assert.Equal(new[] { 857.5, 858, 8564.6, 8570, 1000 }, new[] { intact.MonoisotopicMz, intact.AverageMz, intact.MonoisotopicMass, intact.AverageMass, intact.Intensity });
            var hits = experiment.Analyses.Single().Results.HitLists.Single().Hits.ToList();
            Assert.Equal(new[] { 7, 8 }, hits.Select(x => x.Id));
            Assert.Equal(new[] { 11, 12, 76 }, new[] { hits[0].MatchingGeneId, hits[0].ProteinForm, hits[0].SequenceLength });
            Assert.Equal(new[] { 8564.59, 0.01 }, new[] { hits[0].TheoreticalMass, hits[0].MassDifferenceDa });
            var fragment = hits[0].MatchingFragmentList.MatchingFragments.Single();
            Assert.Equal(500.24, fragment.TheoreticalMass);
            Assert.Equal(20, fragment.Matches.Single().MassDifferencePPM);
        }

        [Fact]
        public void PufWriter_WritesNumbersThatReadBackUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE a double formats as 8564,6, yet the round trip must still give 8564.6.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new PufWriter().WriteExperiments(new[] { MakeExperiment(1, 8564.6) }, _path);
                var experiment = new PufParser().ParseFile(_path).Single();

                Assert.Equal(8564.6, experiment.Intacts.Single().MonoisotopicMass);
                var hit = experiment.Analyses.Single().Results.HitLists.Single().Hits.Single();
                Assert.Equal(1.2, hit.MassDifferencePPM);
                Assert.Equal(0.01, hit.MatchingFragmentList.MatchingFragments.Single().Matches.Single().MassDifferenceDa);
            }
            finally
            {
                // The culture is restored in finally, so a failed assert does not leave later code
                // on this thread running under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PufLocator_ReadsIntactMassesUnderACommaCulture()
        {
            // The file is written under the original culture, and only the locator runs under
            // de-DE.
            new PufWriter().WriteExperiments(new[] { MakeExperiment(5, 8564.6) }, _path);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(8564.6, new PufLocator(_path).GetExperimentIdsAndBuildIndex().Single().IntactMasses.Single());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PufLocator_FetchesEachExperimentAsSoonAsItsIdIsYielded()
        {
            new PufWriter().WriteExperiments(new[] { MakeExperiment(5, 8564.6), MakeExperiment(6, 9000.2) }, _path);

            var locator = new PufLocator(_path);
            // GetExperiment runs inside the loop while the enumeration is still going, so each id
            // must be fetchable as soon as it is yielded.
            foreach (var info in locator.GetExperimentIdsAndBuildIndex())
                Assert.Equal(info.IntactMasses.Single(), locator.GetExperiment(info.Id).Intacts.Single().MonoisotopicMass, 6);
        }

        [Fact]
        public void PufLocator_IndexesTheExperimentsAndFetchesOneById()
        {
            using (var writer = new PufWriter())
            {
                // The step-by-step write path: open, append, then close, with the using block
                // disposing the writer afterwards.
                writer.OpenForWriting(_path);
                writer.AppendExperiments(new[] { MakeExperiment(5, 8564.6), MakeExperiment(6, 9000.2), MakeExperiment(9, 12000.1) });
                writer.CloseFile();
            }

            var locator = new PufLocator(_path);
            var infos = locator.GetExperimentIdsAndBuildIndex().ToList();

            Assert.Equal(new[] { 5, 6, 9 }, infos.Select(x => x.Id));
            // Every experiment from MakeExperiment has an analysis with results, so each reports
            // HasSearchResults.
            Assert.All(infos, x => Assert.True(x.HasSearchResults));
            Assert.Equal(9000.2, infos[1].IntactMasses.Single(), 6);

            // Fetches the last entry, id 9, through the index built above.
            var experiment = locator.GetExperiment(9);
            Assert.Equal(9, experiment.Id);
            Assert.Equal(12000.1, experiment.Intacts.Single().MonoisotopicMass, 6);
        }
    }
}
