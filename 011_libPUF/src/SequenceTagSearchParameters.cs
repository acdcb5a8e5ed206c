/*
 * Holds the settings of a sequence-tag search as XML child elements and supplies a follow-up
 * single-protein search built from one hit. The copy constructor gives a copy with its own
 * database and lists, equality compares every field, and Dispose releases the database and lists
 * this object holds.
 */
using System;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// Parameters of a sequence-tag search: the database, the modification lists, and how tags
	/// are compiled from fragment masses (tolerance, minimum score and size).
	/// </summary>
	public class SequenceTagSearchParameters : PufData, ISpDatabase, ISearchParameters
	{
		private Warehouse _db;
		private FixedModificationList _fml;
		private TerminalModificationList _tml;
		private double _compiler_tol;
		private double _min_tag_score;
		private int _min_tag_size;
		private MassType _frag_mt;

		public SequenceTagSearchParameters()
		{
		}

		/// <summary>
		/// The database and lists are rebuilt through their copy constructors, so the copy and the
		/// source can be disposed separately.
		/// </summary>
		public SequenceTagSearchParameters(SequenceTagSearchParameters sp)
		{
			// A null source leaves every field at its default: no database, no lists, zero numbers
			// and the default mass type.
			if (sp != null)
			{
				// A null database stays null rather than going through the Warehouse copy
				// constructor.
				Database = sp.Database == null ? null : new Warehouse(sp.Database);
				FixedModificationList = new FixedModificationList(sp.FixedModificationList);
				// A null source list still yields a new, empty terminal list, because its copy
				// constructor substitutes one.
				TerminalModificationList = new TerminalModificationList(sp.TerminalModificationList);
				CompilerTolerance = sp.CompilerTolerance;
				MinimumTagScore = sp.MinimumTagScore;
				MinimumTagSize = sp.MinimumTagSize;
				FragmentMassType = sp.FragmentMassType;
			}
		}

		/// <summary>
		/// A follow-up single-protein search takes the fragment mass type and fixed modifications
		/// from here and the sequence from the hit.
		/// </summary>
		public SingleProteinSearchParameters createSingleProteinSearchParameters(IHit hit)
		{
			// Only these three properties are set here. The hit must not be null, since its
			// MatchingSequence is read. The fixed modifications go through their copy constructor
			// rather than being shared.
			return new SingleProteinSearchParameters()
			{
				FragmentMassType = FragmentMassType,
				FixedModificationList = new FixedModificationList(FixedModificationList),
				Sequence = new Sequence(hit.MatchingSequence)
			};
		}

		[XmlElement("database", typeof(Warehouse))]
		public Warehouse Database
		{
			get { return _db; }
			set { _db = value; }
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

		[XmlElement("compiler_tolerance")]
		public double CompilerTolerance
		{
			get { return _compiler_tol; }
			set { _compiler_tol = value; }
		}

		[XmlElement("minimum_tag_score")]
		public double MinimumTagScore
		{
			get { return _min_tag_score; }
			set { _min_tag_score = value; }
		}

		[XmlElement("minimum_tag_size")]
		public int MinimumTagSize
		{
			get { return _min_tag_size; }
			set { _min_tag_size = value; }
		}

		[XmlElement("fragment_mass_type")]
		public MassType FragmentMassType
		{
			get { return _frag_mt; }
			set { _frag_mt = value; }
		}

		public static bool operator ==(SequenceTagSearchParameters a, SequenceTagSearchParameters b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a._db == b._db &&
				a._fml == b._fml &&
				a._tml == b._tml &&
				a._compiler_tol == b._compiler_tol &&
				a._min_tag_score == b._min_tag_score &&
				a._min_tag_size == b._min_tag_size &&
				a._frag_mt == b._frag_mt;
		}
		public static bool operator !=(SequenceTagSearchParameters a, SequenceTagSearchParameters b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			// The exact-type check means a subclass instance never equals a plain one, even when
			// their fields match.
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (SequenceTagSearchParameters)obj;
		}
		public override int GetHashCode()
		{
			// The database is left out of the hash, so parameters that differ only in database
			// share a hash, which still agrees with equality.
			int h = 0;
			if (_fml != null) h ^= _fml.GetHashCode();
			if (_tml != null) h ^= _tml.GetHashCode();
			h ^= _compiler_tol.GetHashCode();
			h ^= _min_tag_score.GetHashCode();
			h ^= _min_tag_size.GetHashCode();
			h ^= _frag_mt.GetHashCode();
			return h;
		}

		/// <summary>
		/// Children are disposed only on explicit disposal, but the references are cleared on both
		/// paths, so a second call finds nulls and disposes nothing twice. The base class is
		/// disposed last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_db != null) _db.Dispose();
				if (_fml != null) _fml.Dispose();
				if (_tml != null) _tml.Dispose();
			}
			_db = null;
			_fml = null;
			_tml = null;

			base.Dispose(disposing);
		}
	}
}
