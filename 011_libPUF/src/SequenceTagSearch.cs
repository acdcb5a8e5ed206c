/*
 * Defines the default settings that seed a sequence-tag search, and the sequence-tag Search
 * subclass that carries its parameters and tag list. SequenceTagDefaultParams is XML-bound and
 * turns its range values into a new SequenceTagSearchParameters through getSequenceTagSearch.
 * SequenceTagSearch sets its type tag to "sequence_tag" and reports SequenceTagHit as its hit
 * type. It also adds its parameters to the base equality, hashing and disposal.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{    
    public class SequenceTagDefaultParams
    {
        private Warehouse _db;
        private FloatRange _compiler_tol;
        private FloatRange _min_tag_score;
        private IntRange _min_tag_size;
        private MassType _frag_mt;
        
        public SequenceTagDefaultParams()
        {
        }
        
        [XmlElement("database", typeof(Warehouse))]
        public Warehouse Database
        {
            get
            {
                return _db;
            }
            set
            {
                _db = value;
            }
        }
        
        [XmlElement("compiler_tolerance")]
        public FloatRange CompilerTolerance
        {
            get
            {
                return _compiler_tol;
            }
            set
            {
                _compiler_tol = value;
            }
        }
        
        [XmlElement("minimum_tag_score")]
        public FloatRange MinimumTagScore
        {
            get
            {
                return _min_tag_score;
            }
            set
            {
                _min_tag_score = value;
            }
        }
        
        [XmlElement("minimum_tag_size")]
        public IntRange MinimumTagSize
        {
            get
            {
                return _min_tag_size;
            }
            set
            {
                _min_tag_size = value;
            }
        }
        
        [XmlElement("fragment_mass_type")]
        public MassType FragmentMassType
        {
            get
            {
                return _frag_mt;
            }
            set
            {
                _frag_mt = value;
            }
        }

        /// <summary>
        /// Builds parameters with empty fixed and terminal modification lists. The database is this
        /// object's own Warehouse reference, and each range contributes only its Value, so an unset
        /// range property throws.
        /// </summary>
        public SequenceTagSearchParameters getSequenceTagSearch()
        {
            SequenceTagSearchParameters st = new SequenceTagSearchParameters();
            st.Database = new Warehouse();
            st.FixedModificationList = new FixedModificationList();
            st.TerminalModificationList = new TerminalModificationList();
            
            st.Database = this.Database;
            st.CompilerTolerance = this.CompilerTolerance.Value ;
            st.FragmentMassType = this.FragmentMassType;
            st.MinimumTagScore = this.MinimumTagScore.Value;
            st.MinimumTagSize = this.MinimumTagSize.Value;
            
            return st;
        }
    }
    
    public class SequenceTagSearch : Search
    {
        private SequenceTagSearchParameters _sp;
        /// <summary>
        /// The tag list is serialized as tag_list but left out of equality and hashing.
        /// </summary>
        private TagList _tl;

		/// <summary>
		/// The base constructor starts ID at 1; only the type tag is set here.
		/// </summary>
		public SequenceTagSearch()
		{
            this.Type = "sequence_tag";
		}

		public override Type getHitType()
		{
			return typeof(SequenceTagHit);
		}

		public override ISearchParameters getSearchParameters()
		{
			return _sp;
		}

		/// <summary>
		/// Parameters and tag list are copied through their copy constructors, while Results is
		/// shared by reference with the original; setting ID fires no event, since the fresh object
		/// has no subscribers.
		/// </summary>
		public override object Clone()
		{
            return new SequenceTagSearch()
                {
                    ID = this.ID,
                    Type = this.Type,
                    Comment = this.Comment,
                    SearchParameters = new SequenceTagSearchParameters(this.SearchParameters),
                    TagList = new TagList(this.TagList),
                    Results = this.Results
                };
		}


		[XmlElement("search_parameters", typeof(SequenceTagSearchParameters))]
        public SequenceTagSearchParameters SearchParameters
        {
            get
            {
                return _sp;
            }
            set
            {
                _sp = value;
            }
        }

        [XmlElement("tag_list")]
        public TagList TagList
        {
            get
            {
                return _tl;
            }
            set
            {
                _tl = value;
            }
        }


		#region Operator Overload
        public static bool operator==(SequenceTagSearch a, SequenceTagSearch b)
        {
			// Equal if they are both null, or both refer to the same object,
			// or if they have the same value
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
				return true;

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;

			if (!checkBaseEquality(a, b))
				return false;

			// Once the base fields match, the result rests on the == operator of
			// SequenceTagSearchParameters; TagList is never compared.
			return (a._sp == b._sp);
        }

        public static bool operator!=(SequenceTagSearch a, SequenceTagSearch b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so a subclass instance never equals this
            // one.
            if (obj == null || obj.GetType() != this.GetType())
                return false;

            return (this == ((SequenceTagSearch) obj));
        }

        /// <summary>
        /// XORs the parameters' hash into the base hash, which covers the same fields that ==
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
			int hash = baseHashCode(this);

			if (_sp != null)
				hash ^= _sp.GetHashCode();

			return hash;
        }
		#endregion
		
        /// <summary>
        /// Disposes the parameters and each tag in the list, then drops both references before the
        /// base disposes Results.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sp != null)
                    _sp.Dispose();
                if (_tl != null)
                    foreach (Tag tag in _tl)
                        tag.Dispose();
            }
            _sp = null;
            _tl = null;

            base.Dispose(disposing);
        }
    }
}
