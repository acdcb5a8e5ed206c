/*
 * Models a search tree as a set of named predefined searches. Each search pairs an analysis with a
 * rule whose success and fail actions can name the next search to run. PredefinedSearchList keeps
 * the searches in order with a name-to-index table, reads and writes them as XML, and walks the
 * name links to find the root and the searches at each level. SearchTree joins that list with a
 * PufFilter and a version string, and loads or saves the whole as a file with either a search_tree
 * root or a bare predefined_search_list root. Read and write failures surface as
 * InvalidSTException, and a version check returning -1 raises OldSTException.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF.HT
{
    //Single predefined search
    public class PredefinedSearch : PufData, IXmlSerializable
    {
        /// <summary>
        /// This name is the key used by the list's name table and by other searches' success and
        /// fail links.
        /// </summary>
        private string _name;
        private Search _search;
        private Rule _rule;

        [XmlElement("name")]
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        
        [XmlElement("analysis", typeof (Search))]
        public Search Search
        {
            set { _search = value; }
            get { return _search; }
        }

        [XmlElement("rule", typeof (Rule))]
        public Rule Rule
        {
            set { _rule = value; }
            get { return _rule; }
        }

        #region Constructor
        public PredefinedSearch() :this(string.Empty)
        {
        }
        
        /// <summary>
        /// A default search has an empty name, a NullSearch and the default Rule.
        /// </summary>
        public PredefinedSearch(string name) :this(name, new NullSearch(), new Rule())
        {
        }

        public PredefinedSearch(string name, Search search, Rule rule)
        {
            _name = name;
            _search = search;
            _rule = rule;
        }

        /// <summary>
        /// Starts from the default, then replaces name, search and rule with copies taken from the
        /// source; a null source leaves the default.
        /// </summary>
        public PredefinedSearch(PredefinedSearch search) : this()
        {
            if (search!= null)
            {
                _name = search._name;
                _search = (Search)search._search.Clone();
                _rule = new Rule(search._rule);
            }
        }
        #endregion

        [XmlIgnore]
        public String SuccessName
        {
            get
            {
                // Example: a success action of type "run search" with destination "B" gives "B".
                // Any other action type gives "", which the topology functions treat as no link.
                Action s = Rule.Success;
                return (s.Type == "run search") ? s.Destination : "";
            }
        }

        [XmlIgnore]
        public String FailName
        {
            get
            {
                Action f = Rule.Fail;
                return (f.Type == "run search") ? f.Destination : "";
            }
        }

        #region IXmlSerializable
        /// <summary>
        /// Writes the name first, then the search under an analysis element using a serializer for
        /// its runtime type, then the rule. ReadXml accepts these children in any order.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            //Name for the search
            writer.WriteElementString("name", Name);
            
            //Actual search
            XmlSerializer ss = XmlSerialization.getSerializer(Search.GetType(), "analysis");
            ss.Serialize(writer, Search, XmlSerialization.Namespaces);
            
            //Rule for the search
            XmlSerializer rs = XmlSerialization.getSerializer(typeof (Rule), "rule");
            rs.Serialize(writer, Rule, XmlSerialization.Namespaces);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty predefined_search element is consumed and every property keeps its default.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                //Start of XML for the predefined search
                reader.ReadStartElement("predefined_search");

                // Reads child elements until the reader sits on the closing predefined_search tag;
                // each branch leaves the reader past the element it handled.
                while (reader.Name != "predefined_search")
                {
                    while (reader.NodeType == XmlNodeType.Whitespace)
                        reader.Read();

                    //Name of the search
                    if (reader.Name == "name")
                        Name = reader.ReadElementString();

                    //Search
                    else if (reader.Name == "analysis")
                    {
                        // The type attribute selects both the shared HitTypeSingleton hit type and
                        // the concrete Search class. The singleton is assigned before
                        // deserializing, so each analysis element read replaces the shared hit
                        // type.
                        string attr = reader.GetAttribute("type");
                        HitTypeSingleton.HitType = HitTypeSingleton.getHitType(attr);
                        XmlSerializer ss = XmlSerialization.getSerializer(Search.getSearchType(attr), new XmlRootAttribute("analysis"));
                        Search = (Search)ss.Deserialize(reader);
                    }

                    //Rule who's sucess and failure branches to execute
                    else if (reader.Name == "rule")
                    {
                        XmlSerializer rs = XmlSerialization.getSerializer(typeof(Rule), new XmlRootAttribute("rule"));
                        Rule = (Rule)rs.Deserialize(reader);
                    }
                    else if (reader.NodeType != XmlNodeType.EndElement)
                        reader.Skip();
                }

                //End of XML for the predefined search
                reader.ReadEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Any exception during disposal is shown in a message box and not rethrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_search != null) _search.Dispose();
                    if (_rule != null) _rule.Dispose();
                }
                
                _search = null;
                _rule = null;
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex);
            }
        }

        #region ==, !=, Equals() & GetHashCode()
        public static bool operator ==(PredefinedSearch s1, PredefinedSearch s2)
        {
            if ((object) s1 == null && (object) s2 == null) return true;
            if ((object) s1 == null || (object) s2 == null) return false;
            
            // Names compare by string value; search and rule use their types' == operators.
            return (s1._name == s2._name && s1._search == s2._search && s1._rule == s2._rule);
        }

        public static bool operator !=(PredefinedSearch s1, PredefinedSearch s2)
        {
            return !(s1 == s2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType()) return false;
            return (this == (PredefinedSearch) obj);
        }

        public override int GetHashCode()
        {
            // Parts are XORed and null parts skipped, so all-null parts hash to 0.
            int hashCode = 0;
            if (_name != null) hashCode = hashCode ^ _name.GetHashCode();
            if (_search != null) hashCode = hashCode ^ _search.GetHashCode();
            if (_rule != null) hashCode = hashCode ^ _rule.GetHashCode();
            return hashCode;
        }
        #endregion
    }

    
    
    //List of predefined searches
    public class PredefinedSearchList : PufData, IXmlSerializable
    {
        #region Constructors
        /// <summary>
        /// The default list is empty.
        /// </summary>
        public PredefinedSearchList() :this(new ArrayList())
        {
        }
        
        /// <summary>
        /// The given ArrayList is used as is, and the name table is not filled from it.
        /// </summary>
        public PredefinedSearchList(ArrayList searches)
        {
            _predefinedSearches = searches;
        }

        /// <summary>
        /// Each entry is deep-copied through AddPredefinedSearch, so the copy gets its own name
        /// table. Copying stops at the first null entry.
        /// </summary>
        public PredefinedSearchList(PredefinedSearchList psl) : this()
        {
            if (psl != null && psl._predefinedSearches != null)
            {
                foreach (PredefinedSearch ps in psl._predefinedSearches)
                {
                    if (ps == null)
                        break;
                    else AddPredefinedSearch(new PredefinedSearch(ps));
                }
            }
        }
        #endregion

        #region Data & Properties
        /// <summary>
        /// _searchHash maps each name to its index in _predefinedSearches. Only AddPredefinedSearch
        /// fills it; Open takes the one built while its file was read. Assigning
        /// PredefinedSearches or using the int indexer's setter leaves it unchanged, so name
        /// lookups then go by the old indices.
        /// </summary>
        private ArrayList _predefinedSearches = new ArrayList();
        private Hashtable _searchHash = new Hashtable();

        [XmlElement("predefined_search", typeof(PredefinedSearch))]
        public ArrayList PredefinedSearches
        {
            set { _predefinedSearches = value; }
            get { return _predefinedSearches; }
        }
        #endregion

        /// <summary>
        /// Returns the index the search got in the list, or -1 for null. Hashtable.Add throws
        /// ArgumentException on a name already present and ArgumentNullException on a null name; in
        /// both cases the search has already been appended to the list.
        /// </summary>
        public int AddPredefinedSearch(PredefinedSearch search)
        {
            if (search == null) return -1;
            int id = _predefinedSearches.Add(search);
            string name = search.Name;
            _searchHash.Add(name, id );
            return id;
        }

        /// <summary>
        /// Index access goes straight to the ArrayList, so an index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PredefinedSearch this[int ID]
        {
            get
            {
                if (PredefinedSearches == null)
                    return null;
                return (PredefinedSearch)PredefinedSearches[ID];
            }
            set { PredefinedSearches[ID] = value; }
        }

        public PredefinedSearch this[string name]
        {
            get
            {
                if (_searchHash == null)
                    return this[(int)_searchHash[name]];
                // An unknown name gives null. A known name is resolved through its stored index;
                // for example, name "B" stored at index 1 returns the entry at index 1.
                Object s = _searchHash[name];
                return (s == null ? null : this[(int)s]);
            }
        }

        private PositionStream readStream;
        private PositionStream writeStream;
        /// <summary>
        /// Loads a predefined_search_list file. Deserialization runs ReadXml on a fresh list, which
        /// fills that list's name table through AddPredefinedSearch.
        /// </summary>
        public void Open(string path)
        {
            PredefinedSearchList got;
            readStream = new PositionStream(path, FileMode.Open, FileAccess.Read);
            XmlTextReader xtr = new XmlTextReader(new StreamReader(readStream));
            // With no resolver, external references such as DTDs are not fetched while reading.
            xtr.XmlResolver = null;
            try
            {
                XmlSerializer xs = XmlSerialization.getSerializer(typeof(PredefinedSearchList), "predefined_search_list");
                got = (PredefinedSearchList)xs.Deserialize(xtr);
            }
            catch (InvalidOperationException iopex)
            {
                Exception ex = iopex;
                // The exception is unwrapped to the first XmlException in its chain, or to the
                // innermost exception if there is none. That exception's message becomes the
                // message of InvalidSTException.
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                if (ex is System.Threading.ThreadAbortException) throw ex; //catching normal thread abort
                throw new InvalidSTException(ex.Message, ex);
            }
            finally
            {
                if (xtr != null) xtr.Close();
            }
            // The name index built while the list was read is taken along with the list.
            PredefinedSearches = got.PredefinedSearches;
            _searchHash = got._searchHash;
        }

        /// <summary>
        /// As in SearchTree.SaveXML, a serialization failure is rethrown as InvalidSTException and a
        /// thread abort unchanged. FileMode.Create truncates an existing file before writing.
        /// </summary>
        public void save(string path)
        {
            writeStream = new PositionStream(path, FileMode.Create, FileAccess.Write);
            XmlTextWriter xtw = new XmlTextWriter(new StreamWriter(writeStream));
            xtw.Formatting = Formatting.Indented;
            try
            {
                XmlSerializer xs = XmlSerialization.getSerializer(typeof(PredefinedSearchList), "predefined_search_list");
                xs.Serialize(xtw, this, XmlSerialization.Namespaces);
            }
            catch (InvalidOperationException iopex)
            {
                Exception ex = iopex;
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                if (ex is System.Threading.ThreadAbortException) throw ex; //catching normal thread abort
                throw new InvalidSTException(ex.Message, ex);
            }
            finally
            {
                if (xtw != null) xtw.Close();
            }
        }

        #region Topology functions
        /// <summary>
        /// Keeps a current root candidate and replaces it with any name from which the candidate
        /// can be reached along success and fail links; the first name seen becomes the first
        /// candidate. Example: with A linking to B and B linking to C, visiting B, C, A in table
        /// order first takes B, keeps B for C, then takes A because A links to B.
        /// </summary>
        public String FindRoot() //assumes there is one and only one root
        {
            string root = "";
            ArrayList names = new ArrayList();
            foreach (string name in _searchHash.Keys)
            {
                // Names already visited by an earlier CheckRoot walk are skipped, because the
                // visited list is shared across all walks.
                if (names.Contains(name)) continue;

                if (CheckRoot(name, ref names, root))
                    root = name;
            }
            return root;
        }

        public PredefinedSearch FindRootSearch() //assumes there is one and only one root
        {
            string root = FindRoot();
            return this[root];
        }

        /// <summary>
        /// Depth-first walk from name along success links, then fail links, that returns true when
        /// it reaches root. An empty root returns true before name is recorded, which is how
        /// FindRoot adopts its first candidate. Each link must name a search in the list, because
        /// this[name] is dereferenced.
        /// </summary>
        public bool CheckRoot(string name, ref ArrayList checkedNodes, string root)
        {
            if (root == "") return true;
            if (name == "") return false;

            // Marking the node before following its links stops cycles from recursing forever.
            checkedNodes.Add(name);
            if (name == root) return true;

            PredefinedSearch ps = this[name];
            string success = ps.SuccessName;
            string fail = ps.FailName;
            if (success == root || fail == root) return true;
            
            if (success != "" && !checkedNodes.Contains(success))
                if (CheckRoot(success, ref checkedNodes, root))
                    return true;

            if (fail != "" && !checkedNodes.Contains(fail))
                if (CheckRoot(fail, ref checkedNodes, root))
                    return true;

            return false;
        }
        #endregion

        #region Topology Functions2
        /// <summary>
        /// Returns the name table's live key collection, in Hashtable order rather than list order.
        /// </summary>
        public ICollection getSearchNames()
        {
            return _searchHash.Keys;
        }

        /// <summary>
        /// Builds levels breadth-first from the root. Each entry of the result is an ArrayList of
        /// names: level 0 holds only the root, and each next level holds the distinct success and
        /// fail targets of the previous one. Names are deduplicated only within a level, so a cycle
        /// repeats names on deeper levels until the level limit.
        /// </summary>
        public ArrayList getOrderedSearchNames(int maxLevel)
        {
            ArrayList list = new ArrayList();
            ArrayList rootList = new ArrayList();
            string root = FindRoot();
            // No root means no levels, and the result is null.
            if (root == "") return null;

            rootList.Add(root);
            list.Add(rootList);
            
            int level = 1;
            do
            {
                ArrayList searches = (ArrayList) list[list.Count - 1];
                ArrayList nextsearches = new ArrayList();
                
                foreach (string pss in searches)
                {
                    PredefinedSearch ps = this[pss];
                    string success = ps.SuccessName;
                    if (success != "" && !nextsearches.Contains(success))
                        nextsearches.Add(success);

                    string fail = ps.FailName;
                    if (fail != "" && !nextsearches.Contains(fail))
                        nextsearches.Add(fail);
                }
                ++level;
                
                // Stops early when a level has no links. Example: maxLevel 3 yields at most three
                // levels, while maxLevel 1 or less still adds a second level when the root has
                // links, since the limit is checked after the first pass.
                if (nextsearches.Count <= 0) break;
                list.Add(nextsearches);
            } while (level < maxLevel);
            
            return list;
        }
        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Each entry is written as its own predefined_search element; the enclosing list element
        /// is written by the calling serializer.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (PredefinedSearches != null)
            {
                XmlRootAttribute xra = new XmlRootAttribute("predefined_search");
                XmlSerializer sXml = XmlSerialization.getSerializer(typeof(PredefinedSearch), xra); 
                foreach (PredefinedSearch ps in PredefinedSearches)
                {
                    sXml.Serialize(writer, ps, XmlSerialization.Namespaces); 
                }
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Every entry read goes through AddPredefinedSearch, which is how the name table gets
        /// built on load.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("predefined_search_list");

                while (reader.Name != "predefined_search_list")
                {
                    while (reader.NodeType == XmlNodeType.Whitespace)
                        reader.Read();

                    if (reader.Name == "predefined_search")
                    {
                        XmlSerializer psXml = XmlSerialization.getSerializer(typeof(PredefinedSearch), new XmlRootAttribute("predefined_search"));
                        PredefinedSearch ps = (PredefinedSearch)(psXml.Deserialize(reader));
                        if (ps != null)
                            AddPredefinedSearch(ps);
                        // Deserialize has already moved past the element, so the loop goes
                        // straight to the next node without the Skip check.
                        continue;
                    }
                    // Unknown elements are skipped whole; an end element is left for the loop
                    // test.
                    if (reader.NodeType != XmlNodeType.EndElement)
                        reader.Skip();
                }
                reader.ReadEndElement();
            }
            else
                reader.Read();
        }
        #endregion

        #region IList Members
        #region ICollection & Members
        public bool IsSynchronized
        {
            get { return PredefinedSearches.IsSynchronized; }
        }

        /// <summary>
        /// Count reads the field directly, while the other members go through the
        /// PredefinedSearches property, which returns the same list.
        /// </summary>
        public int Count
        {
            get { return _predefinedSearches.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            PredefinedSearches.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return PredefinedSearches.SyncRoot; }
        }
        #endregion

        public int Add(PredefinedSearch search)
        {
            return AddPredefinedSearch(search);
        }

        /// <summary>
        /// Checks the name table, not the list.
        /// </summary>
        public bool Contains(string name)
        {
            return _searchHash.ContainsKey(name);
        }

        public IEnumerator GetEnumerator()
        {
            return PredefinedSearches.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Each search is disposed before both collections are emptied and dropped; a failure is
        /// shown in a message box.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_predefinedSearches != null)
                    {
                        foreach (PredefinedSearch ps in _predefinedSearches)
                        {
                            ps.Dispose();
                        }
                        _predefinedSearches.Clear();
                    }

                    if (_searchHash != null)
                    {
                        _searchHash.Clear();
                    }
                }
                
                _predefinedSearches = null;
                _searchHash = null;
                
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex);
            }
        }
    }



    // Puf Filter
    public class PufFilter : PufData
    {
        #region Constructors
        /// <summary>
        /// The default filter sets both fragment counts to -1 and creates a fresh MinIntactMass.
        /// </summary>
        public PufFilter() : this(-1, -1, new MinIntactMass())
        {
        }

        public PufFilter(int maxFrags, int minFrags, MinIntactMass mim)
        {
            _maxFrags = maxFrags;
            _minFrags = minFrags;
            _minIntactMass = mim;            
        }

        /// <summary>
        /// Starts from the default; a non-null source supplies its counts and a copy of its
        /// MinIntactMass.
        /// </summary>
        public PufFilter(PufFilter pf) : this()
        {
            if (pf != null)
            {
                _maxFrags = pf._maxFrags;
                _minFrags = pf._minFrags;
                _minIntactMass = new MinIntactMass(pf._minIntactMass);
                
            }
        }
        #endregion
        
        #region Data & Properties
        private int _maxFrags;
        private int _minFrags;
        private MinIntactMass _minIntactMass;

        [XmlElement("max_frags")]
        public int MaxFrags
        {
            set { _maxFrags = value; }
            get { return _maxFrags; }
        }
                
        [XmlElement("min_frags")]
        public int MinFrags
        {
            set {  _minFrags = value; }
            get { return _minFrags; }
        }
                
        [XmlElement("min_intact_mass", typeof(MinIntactMass))]
        public MinIntactMass MinIntactMass
        {
            set { _minIntactMass = value; }
            get {   return _minIntactMass; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_minIntactMass != null) _minIntactMass.Dispose();
                }
                _minIntactMass = null;
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex);
            }
        }
    }



    //Search Tree class!!!
    public class SearchTree : PufData, IXmlSerializable
    {
        #region Constructors
        /// <summary>
        /// The default version joins the library's major and minor numbers with a dot; for example,
        /// 2 and 0 give "2.0".
        /// </summary>
        public SearchTree() : this("" + PufData.VERSION_MAJOR + "." + PufData.VERSION_MINOR)
        {
        }
        
        public SearchTree(string version) : this(version, new PufFilter(), new PredefinedSearchList())
        {
        }

        /// <summary>
        /// A null or empty version becomes "1", the same rule the Version setter applies.
        /// </summary>
        public SearchTree(string version, PufFilter pf, PredefinedSearchList psl)
        {
            if (version == null || version.Equals(""))
                _version = "1";
            else _version = version;
            _pufFilter = pf;
            _predefinedSearchList = psl;
        }

        /// <summary>
        /// Starts from defaults, then takes the source's version, filter and list. The filter and
        /// list are taken by reference, so both trees share those objects and disposing either tree
        /// disposes them.
        /// </summary>
        public SearchTree(SearchTree st) : this()
        {
            if (st != null)
            {
                _version = st._version;
                _pufFilter = st._pufFilter;
                _predefinedSearchList = st._predefinedSearchList;
            }
        }
        #endregion

        #region Data & Properties
        /// <summary>
        /// readStream and writeStream hold the last file streams opened, and they are disposed with
        /// the tree.
        /// </summary>
        private PositionStream readStream;
        private PositionStream writeStream;
        private PufFilter _pufFilter;
        private PredefinedSearchList _predefinedSearchList;

        //Search tree data
        [XmlAttribute("version")]
        public string Version
        {
            get { return _version; }
            set 
            {
                if (value == null || value.Equals(""))
                    _version = "1";
                else _version = value; 
            }
        }

        [XmlElement("puf_filter", typeof(PufFilter))]
        public PufFilter PufFilter
        {
            set { _pufFilter = value; }
            get { return _pufFilter; }
        }

        [XmlElement("predefined_search_list", typeof(PredefinedSearchList))]
        public PredefinedSearchList PredefinedSearchList
        {
            set { _predefinedSearchList = value; }
            get { return _predefinedSearchList; }
        }
        #endregion
        
        #region Read/Write Functions
        /// <summary>
        /// Peeks at the root element first, then reopens the file and deserializes according to
        /// that root. The new version, filter and list are copied into this tree only after the
        /// version check, so a rejected file leaves this tree unchanged.
        /// </summary>
        public void OpenXML(string path)//throws exception for invalid st and old st
        {
            SearchTree got = null;
            string version = "";
            string rootName = getRootName(path, ref version);

            readStream = new PositionStream(path, FileMode.Open, FileAccess.Read);
            XmlTextReader xtr = new XmlTextReader(new StreamReader(readStream));
            xtr.XmlResolver = null;

            try
            {
                XmlSerializer xs = null;
                if (rootName == "search_tree")
                {
                    xs = XmlSerialization.getSerializer(typeof(SearchTree), "search_tree");
                    got = (SearchTree)xs.Deserialize(xtr);
                }
                else if (rootName == "predefined_search_list")
                {
                    xs = XmlSerialization.getSerializer(typeof(PredefinedSearchList), "predefined_search_list");
                    // A bare list gets a default filter and takes its version from the list root.
                    // A missing attribute gives null, which the setter turns into "1".
                    got = new SearchTree();
                    got.PredefinedSearchList = (PredefinedSearchList)xs.Deserialize(xtr);
                    got.Version = version;
                }
                else throw new InvalidSTException("Invalid root.");
            }
            catch (InvalidOperationException iopex)
            {
                // Unwrapped and rethrown as in PredefinedSearchList.Open.
                Exception ex = iopex;
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                if (ex is System.Threading.ThreadAbortException) throw ex; //catching normal thread abort
                throw new InvalidSTException(ex.Message, ex);
            }
            catch (XmlException xmlex)
            {
                // An XmlException thrown directly by the reader is reported in a message box
                // instead of being rethrown.
                MessageBox.Show("Failed to load XML, error: " + xmlex.Message + ", line: " + xmlex.LineNumber + ", position: " + xmlex.LinePosition);
            }
            finally
            {
                if (xtr != null) xtr.Close();
            }

            // A CheckVersion result of -1 rejects the file with OldSTException carrying its
            // version.
            if (got.CheckVersion() == -1) throw new OldSTException("Old search tree file (Version " + got.Version + ") cannot be read.", null, got.Version);
            Version = got.Version;
            this.PufFilter = got.PufFilter;
            this.PredefinedSearchList = got.PredefinedSearchList;
        }

        public void SaveXML(string path)//throws exception for invalid st and old st
        {
            writeStream = new PositionStream(path, FileMode.Create, FileAccess.Write);
            XmlTextWriter xtw = new XmlTextWriter(new StreamWriter(writeStream));
            xtw.Formatting = Formatting.Indented;
            try
            {
                XmlSerializer xs = XmlSerialization.getSerializer(this.GetType(), "search_tree");
                xs.Serialize(xtw, this, XmlSerialization.Namespaces);
            }
            catch (InvalidOperationException iopex)
            {
                Exception ex = iopex;
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                if (ex is System.Threading.ThreadAbortException) throw ex; //catching normal thread abort
                throw new InvalidSTException(ex.Message, ex);
            }
            finally
            {
                if (xtw != null) xtw.Close();
            }
        }

        /// <summary>
        /// Opens its own reader on the file just to read the first element's name and version
        /// attribute, then closes it before OpenXML reopens the file.
        /// </summary>
        public string getRootName(string path, ref string version)
        {
            readStream = new PositionStream(path, FileMode.Open, FileAccess.Read);
            XmlTextReader xtr = new XmlTextReader(new StreamReader(readStream));
            xtr.XmlResolver = null;
            
            xtr.Read();
            // Skips the XML declaration, whose node name is "xml", and any non-element nodes such
            // as comments, stopping at the first start element.
            while (xtr.Name == "xml" || !xtr.IsStartElement())
                xtr.Read();

            string root = xtr.Name;
            version = xtr.GetAttribute("version");
            xtr.Close();
            return root;
        }
        #endregion

        #region CheckFileType
        /// <summary>
        /// Gets the root and version through GetFileType; only a search_tree root is checked by
        /// version, and any other root returns 2.
        /// </summary>
        public static int CheckXmlFileVersion(string searchXml)
        {
            string[] st = GetFileType(searchXml);
            if (st[0].Equals("search_tree"))
                return CheckVersion(st[1]);
            else return 2; 
        }
        #endregion


        #region IXmlSerializable

        public void WriteXml(XmlWriter writer)
        {
            // The version attribute must be written before any child element, since XmlWriter does
            // not accept attributes after element content.
            writer.WriteAttributeString("version", Version.ToString()); 

            //puf filter 
            if (PufFilter != null)
            {
                XmlRootAttribute pfxra = new XmlRootAttribute("puf_filter"); 
                XmlSerializer sPufFilterXml = XmlSerialization.getSerializer(typeof(PufFilter), pfxra); 
                sPufFilterXml.Serialize(writer, PufFilter, XmlSerialization.Namespaces); 
            }

            //predefined search list
            if (PredefinedSearchList != null)
            {
                XmlRootAttribute psrxra = new XmlRootAttribute("predefined_search_list");
                XmlSerializer sPredefSearchXml = XmlSerialization.getSerializer(typeof(PredefinedSearchList), psrxra);
                sPredefSearchXml.Serialize(writer, PredefinedSearchList, XmlSerialization.Namespaces); 
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The version attribute is read before ReadStartElement moves the reader past the
            // element's attributes.
            Version = reader.GetAttribute("version");
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("search_tree");

                // Reads puf_filter and predefined_search_list children in any order until the
                // closing search_tree tag, skipping any other element.
                while (reader.Name != "search_tree")
                {
                    while (reader.NodeType == XmlNodeType.Whitespace)
                        reader.Read();
                
                    //Puf Filter
                    if (reader.Name == "puf_filter")
                    {
                        XmlSerializer pfXml = XmlSerialization.getSerializer(typeof(PufFilter), new XmlRootAttribute("puf_filter"));
                        this.PufFilter = (PufFilter)(pfXml.Deserialize(reader));
                    }

                    //Predefined Search List
                    else if (reader.Name == "predefined_search_list")
                    {
                        XmlSerializer psXml = XmlSerialization.getSerializer(typeof(PredefinedSearchList), new XmlRootAttribute("predefined_search_list"));
                        this.PredefinedSearchList = (PredefinedSearchList)(psXml.Deserialize(reader));
                    }
                    else if (reader.NodeType != XmlNodeType.EndElement)
                        reader.Skip();
                }

                reader.ReadEndElement();
            }
            else
                reader.Read();
        }

        #endregion

        /// <summary>
        /// Disposes the filter, the list and both file streams, then nulls them; errors are shown
        /// in a message box.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_pufFilter != null) _pufFilter.Dispose();

                    if (_predefinedSearchList != null) _predefinedSearchList.Dispose();

                    if (readStream != null) readStream.Dispose();
                    if (writeStream != null) writeStream.Dispose();
                }
                _pufFilter = null;
                _predefinedSearchList = null;
                readStream = null;
                writeStream = null;
                
                base.Dispose (disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex);
            }
        }
    }

    /// <summary>
    /// Thrown when a search tree file cannot be read or written, or has an unknown root.
    /// </summary>
    public class InvalidSTException : Exception
    {
        public InvalidSTException(string message) : base(message) { }
        public InvalidSTException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class OldSTException : Exception
    {
        /// <summary>
        /// Version string of the rejected file, set only by the three-argument constructor.
        /// </summary>
        public string version;

        public OldSTException(string message) : base(message) { }
        public OldSTException(string message, Exception innerException) : base(message, innerException) { }
        public OldSTException(string message, Exception innerException, string version) : base(message, innerException) { this.version = version; }
    }
}
