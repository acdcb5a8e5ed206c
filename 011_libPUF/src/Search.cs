using System;
using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{
    /// <summary>
    /// Lets a serializer built for Search read and write these subclasses.
    /// </summary>
    [XmlInclude(typeof(AbsoluteMassSearch))]
    [XmlInclude(typeof(BiomarkerSearch))]
    [XmlInclude(typeof(SequenceTagSearch))]
    [XmlInclude(typeof(SingleProteinSearch))]
    [XmlInclude(typeof(GRAMSearch))]
    [XmlInclude(typeof(GRBMSearch))]
    public abstract class Search : PufData, ICloneable
    {
        public delegate void IDChangeHandler(Search sender, int oldID, int newID);

        public event IDChangeHandler IDChanged;

        private int _id;
        private string _type;
        private string _comment;
        private Results _results;

        // XML Schema
        [XmlAnyElement]
        public XmlElement[] any_element;

        /// <summary>
        /// New searches default to ID 1.
        /// </summary>
        public Search()
            : this(1)
        {}

        public Search(int id)
        {
            this._id = id;
        }

        [XmlAttribute("id")]
        public int ID
        {
            get { return _id; }
            // IDChanged fires before the new value is stored, so during the event ID still returns
            // oldID. SearchList relies on this to re-key its entry.
            set
            {
                if (IDChanged != null)
                    IDChanged(this, _id, value);
                _id = value;
            }
        }

        [XmlAttribute("type")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlElement("comment")]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        [XmlElement("results", typeof(Results))]
        public Results Results
        {
            get { return _results; }
            set { _results = value; }
        }

        /// <summary>
        /// True only when Results exists and its hit lists hold at least one hit in total; two
        /// empty hit lists give false.
        /// </summary>
        public bool hasResults
        {
            get
            {
                if (this.Results != null) // we have a finished search
                {
                    // count the total number of hits associated with this search
                    int numHits = 0;
                    foreach (HitList hitList in this.Results.HitLists)
                        numHits += hitList.Count;

                    // if we have non-zero hits, we have results
                    return (numHits != 0);
                }

                // otherwise, if we don't even have a results object, we don't have results!
                return false;
            }
        }

        /// <summary>
        /// A search with Results but no hits is neither Pending nor hasResults.
        /// </summary>
        public bool Pending
        {
            get
            {
                return (this.Results == null);
            }
        }

        /// <summary>
        /// Create a search based on <param name="search"></param>
        /// <returns></returns>
        public static Search createFromXml(XmlElement search)
        {
            // The element must carry a "type" attribute, whose value picks the concrete class.
            XmlSerializer s = XmlSerialization.getSerializer(getSearchType(search.Attributes["type"].Value),
                                                             new XmlRootAttribute("analysis"));
            return (Search) s.Deserialize(new XmlNodeReader(search));
        }

        public static Type getSearchType(string search_type)
        {
            if (search_type == "absolute_mass")
                return typeof(AbsoluteMassSearch);
            if (search_type == "biomarker")
                return typeof(BiomarkerSearch);
            if (search_type == "sequence_tag")
                return typeof(SequenceTagSearch);
            if (search_type == "single_protein")
                return typeof(SingleProteinSearch);
            if (search_type == "gram")
                return typeof(GRAMSearch);
            if (search_type == "grbm")
                return typeof(GRBMSearch);
            if (search_type == "null")
                return typeof(NullSearch);

            // Unrecognised or null type strings fall back to the abstract Search.
            return typeof(Search);
        }

        /// <summary>
        /// Get the type of hit associated with this search
        /// </summary>
        /// <returns></returns>
        public abstract Type getHitType();

        public abstract ISearchParameters getSearchParameters();

        public void removeResults()
        {
            this.Results = null;
        }

        /// <summary>
        /// Do a deep clone over this Search
        /// </summary>
        /// <returns>A deep clone of this object</returns>
        public abstract object Clone();

        /// <summary>
        /// SingleProteinSearch and SequenceTagSearch clones are given this same Results object, so
        /// it is shared with them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _results != null)
                _results.Dispose();
                
            _results = null;

            base.Dispose(disposing);
        }

        #region Operator Overload

		public static bool operator ==(Search a, Search b)
		{
			// Equal if they are both null, or both refer to the same object,
			// or if they have the same value
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
				return true;

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;

			// Dispatches to the runtime type's Equals, so subclasses decide value equality.
			return a.Equals(b);
		}

		public static bool operator !=(Search s1, Search s2)
		{
			return !(s1 == s2);
		}

        /// <summary>
        /// Check if the base components of s1 and s2 are equal
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns>True if s1 and s2 are base components of each other</returns>
        protected static bool checkBaseEquality(Search s1, Search s2)
        {
            // Equal if they are both null, or both refer to the same object,
            // or if they have the same value
            if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null))
                return true;

            if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null))
                return false;

            // Results are compared with the Results type's own == operator.
            return s1._id == s2._id &&
                   s1._comment == s2._comment &&
                   s1._type == s2._type &&
                   s1._results == s2._results;
        }

        /// <summary>
        /// XOR of the fields checkBaseEquality compares, skipping null ones. With only ID 3 set,
        /// the hash is 3.
        /// </summary>
        protected static int baseHashCode(Search s)
        {
            int hash = 0;

            hash ^= s._id.GetHashCode();
            if (s._comment != null)
                hash ^= s._comment.GetHashCode();
            if (s._type != null)
                hash ^= s._type.GetHashCode();
            if (s._results != null)
                hash ^= s._results.GetHashCode();

            return hash;
        }
		#endregion
	}
}
