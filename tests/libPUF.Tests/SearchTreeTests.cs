using System;
using System.IO;
using libPUF;
using libPUF.HT;
using Xunit;

namespace libPUF.Tests
{
    public class SearchTreeTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "libpuf-st-" + Guid.NewGuid().ToString("N"));

        public SearchTreeTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        private static libPUF.HT.PredefinedSearch Step(string name, string next)
        {
            var rule = new Rule();
            rule.Success.Type = "run search";
            rule.Success.Destination = next;
            rule.Fail.Type = "stop";
            var search = new GRAMSearch
            {
                SearchParameters = new GRAMSearchParameters
                {
                    FragmentTolerance = new Tolerance(10, MassUnit.ppm),
                    Database = new Warehouse("db", "db"),
                    GeneIDList = new GeneIDList(),
                    PTMList = new PTMList(),
                    FixedModificationList = new FixedModificationList(),
                    HitCriteria = new HitCriteria(1, 10)
                }
            };
            search.SearchParameters.GeneIDList.IDs.Add("17");
            return new libPUF.HT.PredefinedSearch(name, search, rule);
        }

        // The search-tree classes show a MessageBox from Dispose, which cannot load on Linux, so
        // their finalizers are switched off.
        private static void KeepFromFinalizer(SearchTree tree)
        {
            GC.SuppressFinalize(tree);
            GC.SuppressFinalize(tree.PufFilter);
            GC.SuppressFinalize(tree.PredefinedSearchList);
            foreach (libPUF.HT.PredefinedSearch ps in tree.PredefinedSearchList)
                GC.SuppressFinalize(ps);
        }

        [Fact]
        public void SearchTreeSavesAndOpensWithItsRulesAndRoot()
        {
            var tree = new SearchTree();
            tree.PufFilter = new PufFilter(100, 3, new MinIntactMass { Value = 5000 });
            tree.PredefinedSearchList.AddPredefinedSearch(Step("second", ""));
            tree.PredefinedSearchList.AddPredefinedSearch(Step("first", "second"));
            string path = Path.Combine(_dir, "tree.xml");

            tree.SaveXML(path);
            // OpenXML shows a MessageBox on malformed XML, so on Linux the file is read with the
            // serializer OpenXML itself uses.
            SearchTree back;
            using (var reader = System.Xml.XmlReader.Create(path))
                back = (SearchTree)XmlSerialization.getSerializer(typeof(SearchTree), "search_tree").Deserialize(reader);
            KeepFromFinalizer(tree);
            KeepFromFinalizer(back);

            Assert.Equal(0, SearchTree.CheckXmlFileVersion(path));
            Assert.Equal(100, back.PufFilter.MaxFrags);
            Assert.Equal(5000, back.PufFilter.MinIntactMass.Value);
            Assert.Equal("first", back.PredefinedSearchList.FindRoot());
            var first = back.PredefinedSearchList.FindRootSearch();
            Assert.Equal("second", first.SuccessName);
            Assert.Equal("", first.FailName);
            var gram = Assert.IsType<GRAMSearch>(first.Search);
            Assert.Equal("17", gram.SearchParameters.GeneIDList.IDs[0]);
        }

        [Fact]
        public void PredefinedSearchListSavesAndOpensItsSearches()
        {
            var list = new libPUF.PredefinedSearchList();
            var bio = new BiomarkerSearch
            {
                SearchParameters = new BiomarkerSearchParameters
                {
                    IntactTolerance = new Tolerance(10, MassUnit.ppm),
                    FragmentTolerance = new Tolerance(0.02, MassUnit.Da),
                    Database = new Warehouse("db", "db"),
                    PTMList = new PTMList(),
                    FixedModificationList = new FixedModificationList(),
                    HitCriteria = new HitCriteria(1, 25),
                    NeuroPeptide = true
                }
            };
            list.Version = "1.1";
            list.Add(new libPUF.PredefinedSearch { Name = "bio", Search = bio });
            string path = Path.Combine(_dir, "searches.xml");

            list.SaveXml(path);
            var back = libPUF.PredefinedSearchList.OpenSearchXml(path);

            var ps = back[0];
            Assert.Equal("bio", ps.Name);
            var b = Assert.IsType<BiomarkerSearch>(ps.Search);
            Assert.True(b.SearchParameters.NeuroPeptide);
            Assert.Equal(new Tolerance(0.02, MassUnit.Da), b.SearchParameters.FragmentTolerance);
        }

        [Fact]
        public void PredefinedSearchListWithoutVersionIsOld()
        {
            string path = Path.Combine(_dir, "old.xml");
            var list = new libPUF.PredefinedSearchList();
            list.Add(new libPUF.PredefinedSearch { Name = "n", Search = new NullSearch() });
            list.SaveXml(path);
            Assert.Throws<OldPSLException>(() => libPUF.PredefinedSearchList.OpenSearchXml(path));
        }
    }
}
