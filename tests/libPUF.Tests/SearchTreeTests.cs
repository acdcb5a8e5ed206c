/*
 * Round-trips libPUF search definitions through XML. A SearchTree's filter and chained searches
 * are saved and read back. The HT predefined-search list is tested through save and Open, and
 * again with an XML comment inserted. The plain PredefinedSearchList is saved and opened,
 * including its version check. Step builds nodes whose success rule runs the named next search,
 * and FindRoot and FindRootSearch resolve those links into a starting search. Every kept instance
 * has its finalizer suppressed.
 */
using System;
using System.IO;
using libPUF;
using libPUF.HT;
using Xunit;

namespace libPUF.Tests
{
    public class SearchTreeTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes this folder without a try, so a failed delete fails the test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "libpuf-st-" + Guid.NewGuid().ToString("N"));

        public SearchTreeTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Each step is a GRAMSearch at 10 ppm fragment tolerance, carrying gene ID "17" and empty
        /// PTM and fixed-modification lists. Only the name and success destination differ; an empty
        /// next leaves no success target.
        /// </summary>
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

        // The search-tree classes (PufFilter, HT.PredefinedSearch(List), SearchTree) show a MessageBox from
        // Dispose, and Windows Forms does not load here: a finalizer running one of them ends the test
        // process. So the test makes none of them garbage (it changes the tree's own filter instead of
        // replacing it, and reads the parts back without a SearchTree shell) and switches off the
        // finalizers of those it keeps.
        private static void KeepFromFinalizer(libPUF.HT.PredefinedSearchList list)
        {
            // Covers the list and each search in it, the objects this helper knows of.
            GC.SuppressFinalize(list);
            foreach (libPUF.HT.PredefinedSearch ps in list)
                GC.SuppressFinalize(ps);
        }

        [Fact]
        public void SearchTreeSavesItsFilterAndRulesAndReadsBackWithItsRoot()
        {
            var tree = new SearchTree();
            tree.PufFilter.MaxFrags = 100;
            tree.PufFilter.MinFrags = 3;
            tree.PufFilter.MinIntactMass.Value = 5000;
            // "second" is added before "first", so the expected root is not simply the first
            // search added.
            tree.PredefinedSearchList.AddPredefinedSearch(Step("second", ""));
            tree.PredefinedSearchList.AddPredefinedSearch(Step("first", "second"));
            GC.SuppressFinalize(tree);
            GC.SuppressFinalize(tree.PufFilter);
            KeepFromFinalizer(tree.PredefinedSearchList);
            string path = Path.Combine(_dir, "tree.xml");

            tree.SaveXML(path);

            // A file written by SaveXML reports 0 from CheckXmlFileVersion.
            Assert.Equal(0, SearchTree.CheckXmlFileVersion(path));
            // Read back part by part with the serializers and roots SearchTree.ReadXml uses (OpenXML
            // itself holds a MessageBox call and cannot be compiled here).
            var doc = new System.Xml.XmlDocument();
            doc.Load(path);
            // Each part is deserialized from its own child of the root, puf_filter or
            // predefined_search_list, with the matching XmlRootAttribute.
            var filter = (PufFilter)XmlSerialization.getSerializer(typeof(PufFilter), new System.Xml.Serialization.XmlRootAttribute("puf_filter"))
                .Deserialize(new System.Xml.XmlNodeReader(doc.DocumentElement["puf_filter"]));
            GC.SuppressFinalize(filter);
            var list = (libPUF.HT.PredefinedSearchList)XmlSerialization.getSerializer(typeof(libPUF.HT.PredefinedSearchList), new System.Xml.Serialization.XmlRootAttribute("predefined_search_list"))
                .Deserialize(new System.Xml.XmlNodeReader(doc.DocumentElement["predefined_search_list"]));
            KeepFromFinalizer(list);

            Assert.Equal(100, filter.MaxFrags);
            Assert.Equal(5000, filter.MinIntactMass.Value);
            Assert.Equal("first", list.FindRoot());
            var first = list.FindRootSearch();
            // FailName is empty, as Step sets only the fail type "stop" and no destination.
            Assert.Equal("second", first.SuccessName);
            Assert.Equal("", first.FailName);
            var gram = Assert.IsType<GRAMSearch>(first.Search);
            Assert.Equal("17", gram.SearchParameters.GeneIDList.IDs[0]);
        }

        [Fact]
        public void PredefinedSearchListReadsPastACommentBetweenItsSearches()
        {
            var list = new libPUF.HT.PredefinedSearchList();
            list.AddPredefinedSearch(Step("only", ""));
            KeepFromFinalizer(list);
            string path = Path.Combine(_dir, "list.xml");
            list.save(path);
            // Replace puts the comment before every predefined_search element; this list has one.
            string xml = File.ReadAllText(path).Replace("<predefined_search>", "<!-- note --><predefined_search>");
            var serializer = XmlSerialization.getSerializer(typeof(libPUF.HT.PredefinedSearchList), "predefined_search_list");

            // Deserialization runs on a worker task. A reader stuck on the comment then shows up
            // as a 10-second timeout instead of a hung test run.
            var read = System.Threading.Tasks.Task.Run(() => (libPUF.HT.PredefinedSearchList)serializer.Deserialize(new StringReader(xml)));

            Assert.True(read.Wait(10000), "the reader did not get past the comment");
            KeepFromFinalizer(read.Result);
            Assert.Equal("only", read.Result.FindRoot());
        }

        [Fact]
        public void PredefinedSearchListOpenFindsItsSearchesByNameAndItsRoot()
        {
            var list = new libPUF.HT.PredefinedSearchList();
            list.AddPredefinedSearch(Step("second", ""));
            list.AddPredefinedSearch(Step("first", "second"));
            KeepFromFinalizer(list);
            string path = Path.Combine(_dir, "open.xml");
            list.save(path);
            // Open fills an existing list from the file, and the indexer then finds searches by
            // name.
            var opened = new libPUF.HT.PredefinedSearchList();
            GC.SuppressFinalize(opened);

            // Open leaves the list it deserialized to the finalizer; this suite allocates too little
            // for a collection to reach it.
            opened.Open(path);

            KeepFromFinalizer(opened);
            Assert.Equal("first", opened.FindRoot());
            Assert.Equal("second", opened["first"].SuccessName);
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
            // With Version set to "1.1" the list opens. The last test leaves Version unset and
            // gets OldPSLException.
            list.Version = "1.1";
            list.Add(new libPUF.PredefinedSearch { Name = "bio", Search = bio });
            string path = Path.Combine(_dir, "searches.xml");

            list.SaveXml(path);
            var back = libPUF.PredefinedSearchList.OpenSearchXml(path);

            var ps = back[0];
            Assert.Equal("bio", ps.Name);
            var b = Assert.IsType<BiomarkerSearch>(ps.Search);
            Assert.True(b.SearchParameters.NeuroPeptide);
            // Assert.Equal compares the read-back tolerance with a new 0.02 Da Tolerance through
            // Equals.
            Assert.Equal(new Tolerance(0.02, MassUnit.Da), b.SearchParameters.FragmentTolerance);
        }

        [Fact]
        public void PredefinedSearchListWithoutVersionIsOld()
        {
            string path = Path.Combine(_dir, "old.xml");
            var list = new libPUF.PredefinedSearchList();
            // A NullSearch is enough, as only the missing version is under test.
            list.Add(new libPUF.PredefinedSearch { Name = "n", Search = new NullSearch() });
            list.SaveXml(path);
            Assert.Throws<OldPSLException>(() => libPUF.PredefinedSearchList.OpenSearchXml(path));
        }
    }
}
