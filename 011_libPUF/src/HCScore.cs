using System;
using System.Xml.Serialization;
namespace libPUF
{
	/// <summary>
	/// This class provides a simple wrapper for HCScore data
	/// </summary>
	public class HCScore : PufData
	{
		/// <summary>
		/// The default constructor replaces the score with "0". Good and Type stay empty strings
		/// and are never null unless they are set.
		/// </summary>
		protected string _score = "";
		protected string _good = "";
		protected string _type = "";

		public HCScore()
		{
			_score = "0";
			_good = "";
			_type = "";
		}
		/// <summary>
		/// Copies the three strings. Strings are immutable, so nothing shared between the copies
		/// can change.
		/// </summary>
		public HCScore(HCScore hcs)
		{
			Score = hcs.Score;
			Good = hcs.Good;
			Type = hcs.Type;
		}

		/// <summary>
		/// Score is the element's text, while Good and Type are attributes on the same element. All
		/// three are strings, so == is an ordinal text comparison: "1.0" and "1" are unequal.
		/// </summary>
		[XmlText()]
		public string Score
		{
			get { return _score; }
			set { _score = value; }
		}
		[XmlAttribute("good")]
		public string Good
		{
			get { return _good; }
			set { _good = value; }
		}
		[XmlAttribute("type")]
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public static bool operator ==(HCScore a, HCScore b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// Now compare the values
			return a._score == b._score &&
				   a._good == b._good &&
				   a._type == b._type;
		}
		public static bool operator !=(HCScore a, HCScore b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (HCScore)obj;
		}
		public override int GetHashCode()
		{
			int h = 0;
			if (_score != null) h = h ^ _score.GetHashCode();
			if (_good != null) h = h ^ _good.GetHashCode();
			if (_type != null) h = h ^ _type.GetHashCode();
			return h;
		}
	}
}
