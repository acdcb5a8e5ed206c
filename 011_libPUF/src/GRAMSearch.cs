using System;
using System.Xml.Serialization;
namespace libPUF
{
	/// <summary>
	/// This class provides simple a wrapper for XmlSerialization.
	/// </summary>
	public class GRAMSearch : Search
	{
		private GRAMSearchParameters _sp;

		public GRAMSearch()
		{
			// The type tag for this search kind; GRBMSearch uses "grbm" in the same place.
			Type = "gram";
		}

		public override System.Type getHitType()
		{
			return typeof(StandardHit);
		}

		public override object Clone()
		{
			// The search parameters are copied through their own Clone, so edits to the clone's
			// parameters leave this search's parameters unchanged.
			return new GRAMSearch()
			{
				ID = ID,
				Type = Type,
				Comment = Comment,
				SearchParameters = SearchParameters == null ? null : (GRAMSearchParameters) SearchParameters.Clone(),
				Results = Results
			};
		}

		public override ISearchParameters getSearchParameters()
		{
			return _sp;
		}

		[XmlElement("search_parameters", typeof(GRAMSearchParameters))]
		public GRAMSearchParameters SearchParameters
		{
			get { return _sp; }
			set { _sp = value; }
		}

		/// <summary>
		/// Two searches are equal when the shared Search fields match and their parameter objects
		/// compare equal by value through GRAMSearchParameters' own operator.
		/// </summary>
		public static bool operator==(GRAMSearch a, GRAMSearch b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// check base class equality
			if (!checkBaseEquality(a, b)) return false;

			// Now compare the values
			return a._sp == b._sp;
		}
		public static bool operator !=(GRAMSearch a, GRAMSearch b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (GRAMSearch)obj;
		}
		public override int GetHashCode()
		{
			// XOR makes the combining order irrelevant; a null parameter set adds nothing to the
			// base hash.
			int h = baseHashCode(this);
			if (_sp != null) h = h ^ _sp.GetHashCode();
			return h;
		}

		/// <summary>
		/// The parameter object is disposed only on a managed dispose. The reference is dropped on
		/// both paths before the base cleanup runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _sp != null) _sp.Dispose();
			_sp = null;

			base.Dispose(disposing);
		}
	}

}
