/*
 * Tests the round trip of libPUF's data model through .puf XML files. A data set holding one
 * experiment, its intact and fragment masses, and an absolute mass search with one hit is saved
 * with SavePuf and read back with OpenPuf into a new DataSet. Other tests cover copying a data
 * set, keeping a search with id 0, refusing malformed and old-version files, reading an empty
 * comment element, CheckPufFileVersion's return codes, and reading a .pkl peak list. Each test
 * writes into its own temporary folder, created in the constructor and deleted with its contents
 * in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using libPUF;
using Xunit;

namespace libPUF.Tests
{
    public class PufFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "libpuf-" + Guid.NewGuid().ToString("N"));

        public PufFileTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The search's fields are all checked after the round trip: a Da intact tolerance, a ppm
        /// fragment tolerance, one PTM entry and one hit under id 7.
        /// </summary>
        private static AbsoluteMassSearch MakeSearch()
        {
            var sp = new AbsoluteMassSearchParameters
            {
                IntactMassType = MassType.monoisotopic,
                IntactTolerance = new Tolerance(2.5, MassUnit.Da),
                FragmentTolerance = new Tolerance(10, MassUnit.ppm),
                FragmentMassType = MassType.monoisotopic,
                Database = new Warehouse("yeast", "yeast_db"),
                FixedModificationList = new FixedModificationList(),
                PTMList = new PTMList { { "acetylation", "Acetylation" } },
                HitCriteria = new HitCriteria(1, 25) { Score = new HCScore { Score = "1", Good = "low", Type = "expected" } }
            };
            var search = new AbsoluteMassSearch { Comment = "test", SearchParameters = sp };
            var hits = new HitList(1);
            hits.Add(new StandardHit(7, "Protein X")
            {
                MatchingGeneID = 42,
                MatchingSequence = new Sequence { Resid = "PEPTIDEK", Format = "resid", Display = "PEPTIDEK" },
                SequenceLength = 8,
                TheoreticalMass = 927.45,
            });
            search.Results = new Results();
            search.Results.HitLists.Add(hits);
            return search;
        }

        [Fact]
        public void SavePufThenOpenPufGivesBackExperimentsSearchesAndHits()
        {
            var ds = new DataSet("me", "web_account");
            var exp = new Experiment(1, "sample.raw");
            // The third value, 926.99, is what MonoisotopicMass returns after reading back.
            exp.addIntact(464.0, 464.5, 926.99, 927.5, 1000);
            exp.addFragment(200.1, 200.2, 199.09, 199.2, 50);
            exp.Searches.Add(MakeSearch());
            ds.Experiments.Add(exp);
            string path = Path.Combine(_dir, "round.puf");

            ds.SavePuf(path);
            var back = new DataSet();
            // Reading into a new DataSet means every checked value comes from the file.
            back.OpenPuf(path);

            Assert.Equal("me", back.Owner);
            var e = back.Experiments.Cast<Experiment>().Single();
            Assert.Equal("sample.raw", e.Source);
            Assert.Equal(926.99, e.Intacts.Cast<MassNode>().Single().MonoisotopicMass, 3);
            Assert.Single(e.Fragments.Cast<MassNode>());
            var s = Assert.IsType<AbsoluteMassSearch>(e.Searches.Cast<Search>().Single());
            // The Tolerance is compared as a whole, so both its value and its unit must match.
            Assert.Equal(new Tolerance(2.5, MassUnit.Da), s.SearchParameters.IntactTolerance);
            Assert.Equal(MassUnit.ppm, s.SearchParameters.FragmentTolerance.Unit);
            Assert.Equal("Acetylation", s.SearchParameters.PTMList["acetylation"]);
            var hitList = (HitList)s.Results.HitLists[0];
            // The hit is looked up by the id 7 it was created with.
            var hit = Assert.IsType<StandardHit>(hitList[7]);
            Assert.Equal("Protein X", hit.Description);
            Assert.Equal("PEPTIDEK", hit.MatchingSequence.Resid);
        }

        [Fact]
        public void CopyOfADataSetSavesAndOpens()
        {
            var ds = new DataSet("me", "web_account");
            string path = Path.Combine(_dir, "copy.puf");

            // A copy made with the DataSet copy constructor keeps its owner and type through a
            // save and an open.
            new DataSet(ds).SavePuf(path);
            var back = new DataSet();
            back.OpenPuf(path);

            Assert.Equal("me", back.Owner);
            Assert.Equal("web_account", back.Type);
        }

        [Fact]
        public void ExperimentKeepsASearchWithIdZeroWhenAnotherIsAdded()
        {
            var exp = new Experiment(1, "sample.raw");
            exp.Searches.Add(new SequenceTagSearch { ID = 0 });
            // A search with ID 0 and a second one added after it are both kept, giving a count of
            // 2.
            exp.Searches.Add(new GRBMSearch());

            Assert.Equal(2, exp.Searches.Count);
        }

        [Fact]
        public void OpenPufOfNonPufXmlThrowsInvalidPuf()
        {
            string path = Path.Combine(_dir, "bad.puf");
            // The XML is cut off inside an unclosed experiment tag; OpenPuf reports this as
            // InvalidPufException.
            File.WriteAllText(path, "<data_set version=\"1.1\"><ms-ms_experiment id=\"x\"");
            Assert.Throws<InvalidPufException>(() => new DataSet().OpenPuf(path));
        }

        [Fact]
        public void OpenPufOfOldVersionThrowsOldPuf()
        {
            string path = Path.Combine(_dir, "old.puf");
            // A root version of 1.0 is refused with OldPufException.
            File.WriteAllText(path, "<data_set version=\"1.0\" owner=\"a\" type=\"b\"></data_set>");
            var ex = Assert.Throws<OldPufException>(() => new DataSet().OpenPuf(path));
        }

        [Fact]
        public void OpenPufReadsACommentWrittenWithStartAndEndTags()
        {
            string path = Path.Combine(_dir, "comment.puf");
            // An empty comment element written with both a start and an end tag does not stop the
            // experiment from being read.
            File.WriteAllText(path, "<data_set version=\"1.1\" owner=\"a\" type=\"b\"><ms-ms_experiment id=\"1\" source=\"s.raw\"><comment></comment></ms-ms_experiment></data_set>");
            var back = new DataSet();
            back.OpenPuf(path);
            Assert.Equal("s.raw", back.Experiments.Cast<Experiment>().Single().Source);
        }

        /// <summary>
        /// Return codes: 0 for version 1.1, -1 for the older 1.0, 1 for the newer 2, and 2 when the
        /// root element is not data_set.
        /// </summary>
        [Theory]
        [InlineData("<data_set version=\"1.1\"/>", 0)]
        [InlineData("<data_set version=\"1.0\"/>", -1)]
        [InlineData("<data_set version=\"2\"/>", 1)]
        [InlineData("<search_tree version=\"1.1\"/>", 2)]
        public void CheckPufFileVersionComparesTheRootVersion(string xml, int expected)
        {
            string path = Path.Combine(_dir, "v.puf");
            File.WriteAllText(path, xml);
            Assert.Equal(expected, DataSet.CheckPufFileVersion(path));
        }

        [Fact]
        public void PklReaderReadsOneMassNodePerLine()
        {
            string path = Path.Combine(_dir, "peaks.pkl");
            // Each line holds five numbers; the asserts show that the third becomes
            // MonoisotopicMass and the fifth becomes Intensity, so sorting by mass puts 498.19
            // first and 998.49 (intensity 1200) second.
            File.WriteAllText(path, "500.25 500.5 998.49 999.0 1200\n250.1 250.2 498.19 498.4 300\n");
            MassNodeList list;
            // The reader is disposed as soon as the list has been read.
            using (var r = new PKLReader(path))
                list = r.ReadMassNodeList();
            var nodes = list.Cast<MassNode>().OrderBy(n => n.MonoisotopicMass).ToList();
            Assert.Equal(2, nodes.Count);
            Assert.Equal(498.19, nodes[0].MonoisotopicMass, 3);
            Assert.Equal(1200, nodes[1].Intensity, 3);
        }
    }
}
