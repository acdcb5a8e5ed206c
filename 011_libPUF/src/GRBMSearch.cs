using System;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for XmlSerializtion.
	/// </summary>
	public class GRBMSearch : Search
	{
		private GRBMSearchParameters _sp;

		public GRBMSearch()
		{
			// The type tag for this search kind; GRAMSearch uses "gram" in the same place.
			Type = "grbm";
		}

		public override System.Type getHitType()
		{
			return typeof(StandardHit);
		}

		public override object Clone()
		{
			// The parameters are copied through their own Clone, so the new search can change or
			// dispose them without affecting this one.
			return new GRBMSearch()
			       	{
			       		ID = ID,
			       		Type = Type,
			       		Comment = Comment,
			       		SearchParameters = SearchParameters == null ? null : (GRBMSearchParameters) SearchParameters.Clone(),
			       		Results = Results
			       	};
		}
		public override ISearchParameters getSearchParameters()
		{
			return _sp;
		}

		[XmlElement("search_parameters", typeof(GRBMSearchParameters))]
		public GRBMSearchParameters SearchParameters
		{
			get { return _sp; }
			set { _sp = value; }
		}

		/// <summary>
		/// Two searches are equal when the shared Search fields match and their parameter objects
		/// compare equal through GRBMSearchParameters' value operator.
		/// </summary>
		public static bool operator ==(GRBMSearch a, GRBMSearch b)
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
		public static bool operator !=(GRBMSearch a, GRBMSearch b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (GRBMSearch)obj;
		}
		public override int GetHashCode()
		{
			// XOR with the base hash; a null parameter set contributes nothing.
			int h = baseHashCode(this);
			if (_sp != null) h = h ^ _sp.GetHashCode();
			return h;
		}

		/// <summary>
		/// The parameter object is disposed only on a managed dispose, and the reference is cleared
		/// on both paths before the base cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _sp != null) _sp.Dispose();
			_sp = null;

			base.Dispose(disposing);
		}
	}
}
