/*
 * Holds the settings of one "grbm" search as XML-serializable members. Compared with the gram
 * parameters, it adds an intact tolerance and a neuro peptide flag and has no multiplexing or
 * iTraq flags. Copies made by the copy constructor or Clone own fresh child objects, which Dispose
 * later releases. createSingleProteinSearchParameters narrows these settings to a single hit's
 * sequence, and SetParentForGeneIds replaces any search tags in the gene ID list with one tag for
 * the given parent.
 */
using System;
using System.Xml.Serialization;
namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for XmlSerializtion.
	/// </summary>
	public class GRBMSearchParameters : PufData,
		ISpGRInput,
		ISpDatabase,
		ISearchParameters,
		ISpBiomarker,
		ISpAbsoluteMassInput,
		ISpDisulfide,
		ISpAbsoluteMass,
		ISpFragment,
		ISpPtmList,
		ISpFilter,
		ICloneable
	{
		/// <summary>
		/// Two tolerances are kept: _intact_tol for the whole mass and _frag_tol for fragments.
		/// Dispose clears both tolerance references but does not dispose them, unlike the database,
		/// lists and hit criteria.
		/// </summary>
		private Tolerance _intact_tol;
		private MassType _intact_mt;
		private Tolerance _frag_tol;
		private MassType _frag_mt;
		private Warehouse _db;
		private GeneIDList _gil;
		private FixedModificationList _fml;
		private TerminalModificationList _tml;
		private PTMList _ptms;
		private bool _delta_m;
		protected bool _disulfideOn;
		protected bool _neuroPeptideOn;
		protected HitCriteria _hit_criteria;

		public GRBMSearchParameters()
		{
			// Only the terminal modification list exists after construction; the intact and
			// fragment tolerances and all other reference members stay null until they are set or
			// deserialized.
			TerminalModificationList = new TerminalModificationList();
		}
		/// <summary>
		/// Each reference member is rebuilt with its copy constructor, so the two instances share
		/// no tolerance, list, database or criteria object. Mass types and the three flags are
		/// assigned as is. The parameterless constructor is not run, so the terminal list is taken
		/// only from sp.
		/// </summary>
		public GRBMSearchParameters(GRBMSearchParameters sp)
		{
			IntactTolerance = new Tolerance(sp.IntactTolerance);
			IntactMassType = sp.IntactMassType;
			FragmentTolerance = new Tolerance(sp.FragmentTolerance);
			FragmentMassType = sp.FragmentMassType;
			Database = new Warehouse(sp.Database);
			PTMList = new PTMList(sp.PTMList);
			GeneIDList = new GeneIDList(sp.GeneIDList);
			FixedModificationList = new FixedModificationList(sp.FixedModificationList);
			TerminalModificationList = new TerminalModificationList(sp.TerminalModificationList);
			DeltaM = sp.DeltaM;
			Disulfide = sp.Disulfide;
			NeuroPeptide = sp.NeuroPeptide;
			HitCriteria = new HitCriteria(sp.HitCriteria);
		}

		/// <summary>
		/// The intact tolerance is not carried over, and neither are the database, PTMs, gene IDs,
		/// terminal modifications, Disulfide, NeuroPeptide or the hit criteria. Only the mass
		/// types, fragment tolerance, fixed modifications, DeltaM and the hit's matching sequence
		/// reach the single-protein parameters.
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
		/// After this call, the gene ID list holds exactly one search tag. For example, IDs "G5",
		/// "[search:a]" and "[search:b]" with parent "x" become "G5" and "[search:x]". A null
		/// GeneIDList makes the IDs access throw NullReferenceException.
		/// </summary>
		public void SetParentForGeneIds(string parent)
		{
			string new_str = "[search:" + parent + "]";
			// The unanchored match means a tag embedded inside a longer ID also qualifies, and
			// that whole ID is removed.
			System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"\[search:(?:.*)\]");
			System.Collections.ArrayList list = GeneIDList.IDs;
			
			// The loop walks from the last index down, so a removal only shifts entries that have
			// already been visited and none is skipped.
			for(int i = list.Count -1; i >= 0; i--)
			{
				string id = (string)list[i];
				// Remove deletes the first equal string, which may lie below i when duplicates
				// exist; every matching entry is still removed by the end, because each visit
				// removes one match.
				if (rx.IsMatch(id)) list.Remove(id);
			}

			list.Add(new_str);
		}

		[XmlElement("intact_tolerance", typeof(Tolerance))]
		public Tolerance IntactTolerance
		{
			get { return _intact_tol; }
			set { _intact_tol = value; }
		}
		[XmlElement("intact_mass_type")]
		public MassType IntactMassType
		{
			get { return _intact_mt; }
			set { _intact_mt = value; }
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
		[XmlElement("disulfide")]
		public bool Disulfide
		{
			get { return _disulfideOn; }
			set { _disulfideOn = value; }
		}
		[XmlElement("neuro_peptide")]
		public bool NeuroPeptide
		{
			get { return _neuroPeptideOn; }
			set { _neuroPeptideOn = value; }
		}

		[XmlElement("hit_criteria", typeof(HitCriteria))]
		public HitCriteria HitCriteria
		{
			get { return _hit_criteria; }
			set { _hit_criteria = value; }
		}

		/// <summary>
		/// References are cleared even when disposing is false, but the contained objects are
		/// disposed only on the disposing path. Mass types and flags are untouched, and the base
		/// class is released last.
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

			_intact_tol = null;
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
		/// Null handling comes first, then all thirteen members are compared with their types' own
		/// == operators, including the intact tolerance and the neuro peptide flag.
		/// </summary>
		public static bool operator ==(GRBMSearchParameters a,
												GRBMSearchParameters b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// Now compare the values
			return a._intact_tol == b._intact_tol &&
					a._intact_mt == b._intact_mt &&
					a._frag_tol == b._frag_tol &&
					a._frag_mt == b._frag_mt &&
					a._db == b._db &&
					a._gil == b._gil &&
					a._ptms == b._ptms &&
					a._fml == b._fml &&
					a._tml == b._tml &&
					a._delta_m == b._delta_m &&
					a._disulfideOn == b._disulfideOn &&
					a._neuroPeptideOn == b._neuroPeptideOn &&
					a._hit_criteria == b._hit_criteria;
		}
		public static bool operator !=(GRBMSearchParameters a,
												GRBMSearchParameters b)
		{
			return !(a == b);
		}
		/// <summary>
		/// Differing runtime types are never equal, even when both objects are at least
		/// GRBMSearchParameters.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (GRBMSearchParameters)obj;
		}
		/// <summary>
		/// The intact tolerance is not mixed in, so instances that differ only there share a hash,
		/// while == still tells them apart. Because XOR lets equal contributions cancel, true
		/// Disulfide and true NeuroPeptide together add 0.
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
			if (_disulfideOn != null) h = h ^ _disulfideOn.GetHashCode();
			if (_neuroPeptideOn != null) h = h ^ _neuroPeptideOn.GetHashCode();
			if (_hit_criteria != null) h = h ^ _hit_criteria.GetHashCode();
			return h;
		}

		/// <summary>
		/// Produces the same deep copy as the copy constructor through an object initializer. The
		/// terminal list created by the parameterless constructor is overwritten by the copy.
		/// </summary>
		public object Clone()
		{
			var newParm = new GRBMSearchParameters
			              	{
			              		IntactTolerance = new Tolerance(IntactTolerance),
			              		IntactMassType = IntactMassType,
			              		FragmentTolerance = new Tolerance(FragmentTolerance),
			              		FragmentMassType = FragmentMassType,
			              		Database = new Warehouse(Database),
			              		PTMList = new PTMList(PTMList),
			              		GeneIDList = new GeneIDList(GeneIDList),
			              		FixedModificationList = new FixedModificationList(FixedModificationList),
			              		TerminalModificationList = new TerminalModificationList(TerminalModificationList),
			              		DeltaM = DeltaM,
			              		Disulfide = Disulfide,
			              		NeuroPeptide = NeuroPeptide,
			              		HitCriteria = new HitCriteria(HitCriteria)
			              	};
			return newParm;
		}
	}
}
