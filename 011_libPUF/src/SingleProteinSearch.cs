/*
 * Defines XML-bound default settings for a single-protein search and the single-protein Search
 * subclass. getSingleProteinSearch turns the defaults into a SingleProteinSearchParameters with an
 * empty sequence and an empty fixed modification list. SingleProteinSearch tags itself
 * "single_protein", reports StandardHit as its hit type, and adds its parameters to the base
 * equality, hashing and disposal.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{
    public class SingleProteinDefaultParams
    {
        private MassType _intact_mt;
        private ToleranceRange _frag_tol;
        private MassType _frag_mt;
        private bool _delta_m;
        
        public SingleProteinDefaultParams()
        {
        }
        
        [XmlElement("intact_mass_type")]
        public MassType IntactMassType
        {
            get
            {
                return _intact_mt;
            }
            set
            {
                _intact_mt = value;
            }
        }
        
        [XmlElement("fragment_tolerance", typeof(ToleranceRange))]
        public ToleranceRange FragmentTolerance
        {
            get
            {
                return _frag_tol;
            }
            set
            {
                _frag_tol = value;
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
        
        [XmlElement("delta_m")]
        public bool DeltaM
        {
            get
            {
                return _delta_m;
            }
            set
            {
                _delta_m = value;
            }
        }

        /// <summary>
        /// The tolerance is copied field by field from the ToleranceRange into a new Tolerance, so
        /// a null FragmentTolerance throws here.
        /// </summary>
        public SingleProteinSearchParameters getSingleProteinSearch()
        {
            SingleProteinSearchParameters sp = new SingleProteinSearchParameters();
            sp.Sequence = new Sequence();
            sp.FixedModificationList = new FixedModificationList();
            sp.FragmentTolerance = new Tolerance();
            
            sp.DeltaM = this.DeltaM;
            sp.FragmentMassType = this.FragmentMassType;
            // Unit and Value are the only tolerance fields carried over.
            sp.FragmentTolerance.Unit = this.FragmentTolerance.Unit;
            sp.FragmentTolerance.Value = this.FragmentTolerance.Value;
            sp.IntactMassType = this.IntactMassType;
            
            return sp;
        }
    }
    
    public class SingleProteinSearch : Search
    {
        private SingleProteinSearchParameters _sp;

		/// <summary>
		/// The base constructor starts ID at 1; only the type tag is set here.
		/// </summary>
		public SingleProteinSearch()
		{
            this.Type = "single_protein";
		}

		public override Type getHitType()
		{
			return typeof(StandardHit);
		}

		public override ISearchParameters getSearchParameters()
		{
			return _sp;
		}

		/// <summary>
		/// SearchParameters is cloned when set, while Results is assigned as is. Setting ID
		/// here fires no event, because the new search has no subscribers yet.
		/// </summary>
		public override object Clone()
		{
            return new SingleProteinSearch()
            {
                ID = this.ID,
                Type = this.Type,
                Comment = this.Comment,
                SearchParameters = this.SearchParameters == null ? null : (SingleProteinSearchParameters) this.SearchParameters.Clone(),
                Results = this.Results
            };
		}
		
		/// <summary>
		/// Serialized as the search_parameters element; getSearchParameters returns this same
		/// object.
		/// </summary>
		[XmlElement("search_parameters", typeof(SingleProteinSearchParameters))]
		public SingleProteinSearchParameters SearchParameters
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


		#region Operator Overload
		public static bool operator==(SingleProteinSearch a, SingleProteinSearch b)
		{
			// Equal if they are both null, or both refer to the same object,
			// or if they have the same value
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
				return true;

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;

			if (!checkBaseEquality(a, b))
				return false;

			// Parameters are compared through the == operator of SingleProteinSearchParameters,
			// which checks each of its fields.
			return (a._sp == b._sp);
		}

		public static bool operator!=(SingleProteinSearch a, SingleProteinSearch b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			// Requires the exact runtime type before handing over to ==.
			if (obj == null || obj.GetType() != this.GetType())
				return false;

			return (this == ((SingleProteinSearch) obj));
		}

		/// <summary>
		/// Combines the base hash with the parameters' hash by XOR; a null parameter object adds
		/// nothing.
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
		/// Disposes the parameters only on an explicit dispose; the reference is dropped either way
		/// before the base handles Results.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _sp != null)
				_sp.Dispose();
				
			_sp = null;
			
			base.Dispose(disposing);
		}
    }
}
