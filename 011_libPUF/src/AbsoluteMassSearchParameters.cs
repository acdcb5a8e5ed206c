/*
 * Holds the settings of an absolute mass search as properties that XmlSerializer maps to fixed
 * element names. Mass types and the four flags are plain assignments, while the tolerances,
 * database, modification lists and hit criteria are reference members. The copy constructor and
 * Clone give a copy its own instances of those members through their copy constructors. ==
 * compares every field through its type's own operator, and GetHashCode XORs the same fields.
 * Dispose releases the owned members, and createSingleProteinSearchParameters derives the narrower
 * parameters for a follow-up search on one hit.
 */
using System;
using System.Xml.Serialization;
namespace libPUF
{
	/// <summary>
	/// Parameters of an absolute mass search: the gene-restricted absolute mass parameters
	/// with an intact tolerance in place of the gene list.
	/// </summary>
	public class AbsoluteMassSearchParameters : PufData,
		ISpAbsoluteMassInput,
		ISpDatabase,
		ISearchParameters,
		ISpAbsoluteMass,
		ISpFragment,
		ISpPtmList,
		ISpFilter,
		ISpDisulfide,
		ISpMultiplexing,
		ICloneable
	{
		/// <summary>
		/// The fields are protected, so == and GetHashCode read them directly and subclasses can
		/// reach them too.
		/// </summary>
		protected MassType _intact_mt;
		protected Tolerance _frag_tol;
		protected MassType _frag_mt;
		protected Warehouse _db;
		protected Tolerance _intact_tol;
		protected PTMList _ptms;
		protected FixedModificationList _fml;
		protected TerminalModificationList _tml;
		protected bool _delta_m;
		protected bool _multiplexingOn;
		protected bool _iTracOn;
		protected bool _disulfideOn;
		protected HitCriteria _hit_criteria;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor. Only the terminal modification list
		/// is created here; the other reference members stay null until they are set or
		/// deserialized.
		/// </summary>
		public AbsoluteMassSearchParameters()
		{
			TerminalModificationList = new TerminalModificationList();
		}
		/// <summary>
		/// sp must not be null, since each of its properties is read. The copy gets its own
		/// Tolerance, Warehouse, list and HitCriteria objects, while mass types and flags are
		/// assigned as they are.
		/// </summary>
		public AbsoluteMassSearchParameters(AbsoluteMassSearchParameters sp)
		{
			IntactMassType = sp.IntactMassType;
			FragmentTolerance = new Tolerance(sp.FragmentTolerance);
			FragmentMassType = sp.FragmentMassType;
			Database = new Warehouse(sp.Database);
			IntactTolerance = new Tolerance(sp.IntactTolerance);
			PTMList = new PTMList(sp.PTMList);
			FixedModificationList = new FixedModificationList(sp.FixedModificationList);
			TerminalModificationList = new TerminalModificationList(sp.TerminalModificationList);
			DeltaM = sp.DeltaM;
			Multiplexing = sp.Multiplexing;
			ITraq = sp.ITraq;
			Disulfide = sp.Disulfide;
			HitCriteria = new HitCriteria(sp.HitCriteria);
		}

		/// <summary>
		/// Builds parameters for a follow-up search on one hit. Only the mass types, fragment
		/// tolerance, fixed modifications and DeltaM carry over, plus the hit's matching sequence.
		/// The intact tolerance, database, PTMs, terminal modifications and hit criteria are not passed on.
		/// </summary>
		public SingleProteinSearchParameters createSingleProteinSearchParameters(IHit hit)
		{
			// Only the members named here are set, so any other member of the new object keeps
			// whatever SingleProteinSearchParameters' constructor gives it.
			return new SingleProteinSearchParameters()
			{
				IntactMassType = IntactMassType,
				FragmentTolerance = new Tolerance(FragmentTolerance),
				FragmentMassType = FragmentMassType,
				FixedModificationList = new FixedModificationList(FixedModificationList),
				DeltaM = DeltaM,
				Sequence = new Sequence(hit.MatchingSequence)
			};
		}

		/// <summary>
		/// These element names fix the XML format, so renaming one stops older files from reading
		/// back into that property.
		/// </summary>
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
		[XmlElement("fragment_tolerance", typeof(Tolerance))]
		public Tolerance FragmentTolerance
		{
			get { return _frag_tol; }
			set { _frag_tol = value; }
		}
		[XmlElement("fragment_mass_type")]
		public MassType FragmentMassType
		{
			get { return _frag_mt; }
			set { _frag_mt = value; }
		}
		[XmlElement("database", typeof(Warehouse))]
		public Warehouse Database
		{
			get { return _db; }
			set { _db = value; }
		}
		[XmlElement("intact_tolerance", typeof(Tolerance))]
		public Tolerance IntactTolerance
		{
			get { return _intact_tol; }
			set { _intact_tol = value; }
		}
		[XmlElement("ptm_list", typeof(PTMList))]
		public PTMList PTMList
		{
			get { return _ptms; }
			set { _ptms = value; }
		}
		[XmlElement("fixed_modification_list", typeof(FixedModificationList))]
		public FixedModificationList FixedModificationList
		{
			get { return _fml; }
			set { _fml = value; }
		}
		[XmlElement("terminal_modification_list", typeof(TerminalModificationList))]
		public TerminalModificationList TerminalModificationList
		{
			get { return _tml; }
			set { _tml = value; }
		}
		[XmlElement("delta_m")]
		public bool DeltaM
		{
			get { return _delta_m; }
			set { _delta_m = value; }
		}
		[XmlElement("multiplexing")]
		public bool Multiplexing
		{
			get { return _multiplexingOn; }
			set { _multiplexingOn = value; }
		}
		[XmlElement("iTraq")]
		public bool ITraq
		{
			get { return _iTracOn; }
			set { _iTracOn = value; }
		}
		[XmlElement("disulfide")]
		public bool Disulfide
		{
			get { return _disulfideOn; }
			set { _disulfideOn = value; }
		}
		[XmlElement("hit_criteria", typeof(HitCriteria))]
		public HitCriteria HitCriteria
		{
			get { return _hit_criteria; }
			set { _hit_criteria = value; }
		}

		/// <summary>
		/// When disposing is true, the database, PTM list, both modification lists and the hit
		/// criteria are disposed. The tolerances are only dropped.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_db != null) _db.Dispose();
				if (_ptms != null) _ptms.Dispose();
				if (_fml != null) _fml.Dispose();
				if (_tml != null) _tml.Dispose();
				if (_hit_criteria != null) _hit_criteria.Dispose();
			}

			// The references are cleared whether or not disposing is true, so any later read of
			// these properties returns null.
			_frag_tol = null;
			_db = null;
			_intact_tol = null;
			_ptms = null;
			_fml = null;
			_tml = null;
			_hit_criteria = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Two nulls are equal and one null is not; otherwise all thirteen fields must match
		/// through their own types' == operators.
		/// </summary>
		public static bool operator ==(AbsoluteMassSearchParameters a,
												AbsoluteMassSearchParameters b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// Now compare the values
			return a._intact_mt == b._intact_mt &&
					a._frag_tol == b._frag_tol &&
					a._frag_mt == b._frag_mt &&
					a._db == b._db &&
					a._intact_tol == b._intact_tol &&
					a._ptms == b._ptms &&
					a._fml == b._fml &&
					a._tml == b._tml &&
					a._delta_m == b._delta_m &&
					a._multiplexingOn == b._multiplexingOn &&
					a._iTracOn == b._iTracOn &&
					a._disulfideOn == b._disulfideOn &&
					a._hit_criteria == b._hit_criteria;
		}
		public static bool operator !=(AbsoluteMassSearchParameters a,
												AbsoluteMassSearchParameters b)
		{
			return !(a == b);
		}
		/// <summary>
		/// The runtime types must match exactly, so an instance of a subclass never equals one of
		/// this class here.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (AbsoluteMassSearchParameters) obj;
		}
		/// <summary>
		/// The field hashes are combined with XOR, so the order of the lines does not matter, and
		/// null reference members add nothing.
		/// </summary>
		public override int GetHashCode()
		{
			int h = 0;
			if (_intact_mt != null) h = h ^ _intact_mt.GetHashCode();
			if (_frag_tol != null) h = h ^ _frag_tol.GetHashCode();
			if (_frag_mt != null) h = h ^ _frag_mt.GetHashCode();
			if (_db != null) h = h ^ _db.GetHashCode();
			if (_intact_tol != null) h = h ^ _intact_tol.GetHashCode();
			if (_ptms != null) h = h ^ _ptms.GetHashCode();
			if (_fml != null) h = h ^ _fml.GetHashCode();
			if (_tml != null) h = h ^ _tml.GetHashCode();
			if (_delta_m != null) h = h ^ _delta_m.GetHashCode();
			if (_multiplexingOn != null) h = h ^ _multiplexingOn.GetHashCode();
			if (_iTracOn != null) h = h ^ _iTracOn.GetHashCode();
			if (_disulfideOn != null) h = h ^ _disulfideOn.GetHashCode();
			if (_hit_criteria != null) h = h ^ _hit_criteria.GetHashCode();
			return h;
		}

		/// <summary>
		/// This returns object to satisfy ICloneable, and AbsoluteMassSearch.Clone casts the result
		/// back.
		/// </summary>
		public object Clone()
		{
			// The initializer replaces the empty terminal list made by the default constructor
			// with a copy of this one.
			var newParm = new AbsoluteMassSearchParameters
			              	{
			              		IntactMassType = IntactMassType,
			              		FragmentTolerance = new Tolerance(FragmentTolerance),
			              		FragmentMassType = FragmentMassType,
			              		Database = new Warehouse(Database),
			              		PTMList = new PTMList(PTMList),
			              		IntactTolerance = new Tolerance(IntactTolerance),
			              		FixedModificationList = new FixedModificationList(FixedModificationList),
			              		TerminalModificationList = new TerminalModificationList(TerminalModificationList),
			              		DeltaM = DeltaM,
			              		Multiplexing = Multiplexing,
			              		ITraq = ITraq,
			              		Disulfide = Disulfide,
			              		HitCriteria = new HitCriteria(HitCriteria)
			              	};

			return newParm;
		}
	}
}
