/*
 * Holds the settings of one "gram" search as XML-serializable members, each property mapping to a
 * named child element. A new instance creates only an empty terminal modification list; the other
 * references stay null until they are assigned or filled by XmlSerializer. The copy constructor
 * and Clone give the copy its own child objects, which matters because Dispose disposes those
 * children. createSingleProteinSearchParameters derives a narrower parameter set for one hit, and
 * SetParentForGeneIds rewrites the gene ID list so that it names a single parent search.
 */
using System;
using System.Xml.Serialization;
namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for XmlSerializtion.
	/// </summary>
	public class GRAMSearchParameters : PufData,
		ISpGRInput,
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
		/// The database, gene list, PTM list, both modification lists and the hit criteria are
		/// disposed by this instance's Dispose, so handing the same object to two instances lets
		/// disposing either one affect both.
		/// </summary>
		protected MassType _intact_mt;
		protected Tolerance _frag_tol;
		protected MassType _frag_mt;
		protected Warehouse _db;
		protected GeneIDList _gil;
		protected PTMList _ptms;
		protected FixedModificationList _fml;
		protected TerminalModificationList _tml;
		protected bool _delta_m;
		protected bool _multiplexingOn;
		protected bool _iTracOn;
		protected bool _disulfideOn;
		protected HitCriteria _hit_criteria;

		public GRAMSearchParameters()
		{
			// Only the terminal modification list gets a default here; every other reference
			// member stays null until assigned or deserialized.
			TerminalModificationList = new TerminalModificationList();
		}
		/// <summary>
		/// Builds an independent copy: mass types and flags are assigned directly, while the
		/// tolerance, database, lists and hit criteria go through their copy constructors, so this
		/// instance owns new objects. It does not chain to the parameterless constructor, so the
		/// terminal list comes only from sp.
		/// </summary>
		public GRAMSearchParameters(GRAMSearchParameters sp)
		{
			IntactMassType = sp.IntactMassType;
			FragmentTolerance = new Tolerance(sp.FragmentTolerance);
			FragmentMassType = sp.FragmentMassType;
			Database = new Warehouse(sp.Database);
			GeneIDList = new GeneIDList(sp.GeneIDList);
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
		/// Carries over only the intact mass type, fragment tolerance and mass type, fixed
		/// modifications and DeltaM, plus a new Sequence built from hit.MatchingSequence. Database,
		/// gene IDs, PTMs, terminal modifications, the other flags and the hit criteria are not
		/// passed on. The tolerance and fixed list are copied, so the result shares neither with
		/// this instance.
		/// </summary>
		public SingleProteinSearchParameters createSingleProteinSearchParameters(IHit hit)
		{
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
		/// Makes the gene ID list name exactly one parent search: every entry matching the tag
		/// pattern is removed, then one "[search:&lt;parent&gt;]" entry is appended. Example: with
		/// IDs "P1" and "[search:7]", parent "12" leaves "P1" and "[search:12]". This edits the
		/// list object returned by GeneIDList.IDs and throws NullReferenceException when GeneIDList
		/// is null.
		/// </summary>
		public void SetParentForGeneIds(string parent)
		{
			string new_str = "[search:" + parent + "]";
			// The pattern is not anchored, so any ID that contains "[search:" followed later by
			// "]" anywhere within it counts as a tag and is removed.
			System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"\[search:(?:.*)\]");
			System.Collections.ArrayList list = GeneIDList.IDs;
			System.Collections.Generic.List<String> rem = new System.Collections.Generic.List<string>();

			// Matches are gathered first and removed in a second loop, because removing from an
			// ArrayList while a foreach enumerates it throws InvalidOperationException.
			foreach (string id in list)
			{
				if (rx.IsMatch(id)) rem.Add(id);
			}

			foreach (string r in rem)
			{
				// ArrayList.Remove drops the first equal entry; a duplicated tag appears in rem
				// once per occurrence, so every copy is removed.
				list.Remove(r);
			}

			list.Add(new_str);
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
		[XmlElement("gene_id_list", typeof(GeneIDList))]
		public GeneIDList GeneIDList
		{
			get { return _gil; }
			set { _gil = value; }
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
		/// Owned children are disposed only on the disposing path, but the references are cleared
		/// on both paths. The fragment tolerance is only released, not disposed, and the mass types
		/// and flags are left as they are. base.Dispose is called last, after this level's members
		/// are released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_db != null) _db.Dispose();
				if (_gil != null) _gil.Dispose();
				if (_ptms != null) _ptms.Dispose();
				if (_fml != null) _fml.Dispose();
				if (_tml != null) _tml.Dispose();
				if (_hit_criteria != null) _hit_criteria.Dispose();
			}

			_frag_tol = null;
			_db = null;
			_gil = null;
			_ptms = null;
			_fml = null;
			_tml = null;
			_hit_criteria = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Two instances are equal when every member is equal under its own type's == operator. For
		/// HitCriteria that is the value comparison defined in that class, and the booleans compare
		/// directly. Null operands are settled before any member is read.
		/// </summary>
		public static bool operator ==(GRAMSearchParameters a,
												GRAMSearchParameters b)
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
					a._gil == b._gil &&
					a._ptms == b._ptms &&
					a._fml == b._fml &&
					a._tml == b._tml &&
					a._delta_m == b._delta_m &&
					a._multiplexingOn == b._multiplexingOn &&
					a._iTracOn == b._iTracOn &&
					a._disulfideOn == b._disulfideOn &&
					a._hit_criteria == b._hit_criteria;
		}
		public static bool operator !=(GRAMSearchParameters a,
												GRAMSearchParameters b)
		{
			return !(a == b);
		}
		/// <summary>
		/// The exact runtime type must match, so an instance of a derived class never equals a
		/// plain GRAMSearchParameters, even when all members agree.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (GRAMSearchParameters) obj;
		}
		/// <summary>
		/// Member hashes are combined with XOR, so the order does not matter and equal
		/// contributions cancel. A false flag adds 0, and two true flags add 1 each and cancel out.
		/// Equal instances still get equal hashes as long as each member type hashes consistently
		/// with its ==.
		/// </summary>
		public override int GetHashCode()
		{
			int h = 0;
			if (_intact_mt != null) h = h ^ _intact_mt.GetHashCode();
			if (_frag_tol != null) h = h ^ _frag_tol.GetHashCode();
			if (_frag_mt != null) h = h ^ _frag_mt.GetHashCode();
			if (_db != null) h = h ^ _db.GetHashCode();
			if (_gil != null) h = h ^ _gil.GetHashCode();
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
		/// Makes the same deep copy as the copy constructor, but builds it through the
		/// parameterless constructor, whose default terminal list is then replaced by the copied
		/// one. The result is returned as object to satisfy ICloneable.
		/// </summary>
		public object Clone()
		{
			var newParm = new GRAMSearchParameters
			              	{
			              		IntactMassType = IntactMassType,
			              		FragmentTolerance = new Tolerance(FragmentTolerance),
			              		FragmentMassType = FragmentMassType,
			              		Database = new Warehouse(Database),
			              		PTMList = new PTMList(PTMList),
			              		GeneIDList = new GeneIDList(GeneIDList),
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
