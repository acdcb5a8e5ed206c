/*
 * Holds the thresholds that decide which hits a search keeps: a minimum match count, a minimum
 * match percentage, an owned HCScore, and a maximum hit count written as the "max" attribute.
 * Copies receive their own HCScore, and Dispose releases the score.
 */
using System.Xml.Serialization;
using System.Xml;
namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for XmlSerialization.
	/// </summary>
	public class HitCriteria : PufData
	{
		protected int _min_matches;
		protected double _min_matches_percent;
		/// <summary>
		/// Each instance starts with its own HCScore, whose score text is "0", so Score is non-null
		/// unless it is assigned null or the instance is disposed.
		/// </summary>
		protected HCScore _score = new HCScore();
		/// <summary>
		/// -1 is the default when no maximum is given; the parameterless and single-argument
		/// constructors leave it there.
		/// </summary>
		protected int _max_hits = -1;

		public HitCriteria()
		{
		}
		public HitCriteria(int min_matches)
		{
			MinMatches = min_matches;
		}
		public HitCriteria(int min_matches, int max_hits)
		{
			MinMatches = min_matches;
			MaxHits = max_hits;
		}
		/// <summary>
		/// Score is copied through the HCScore copy constructor, so disposing either criteria
		/// object does not dispose the other's score. A null hc throws NullReferenceException.
		/// </summary>
		public HitCriteria(HitCriteria hc)
		{
			MinMatches = hc.MinMatches;
			MinMatchesPercent = hc.MinMatchesPercent;
			Score = new HCScore(hc.Score);
			MaxHits = hc.MaxHits;
		}

		[XmlElement("minimum_matches_num")]
		public int MinMatches
		{
			get { return _min_matches; }
			set { _min_matches = value; }
		}
		[XmlElement("minimum_matches_percent")]
		public double MinMatchesPercent
		{
			get { return _min_matches_percent; }
			set { _min_matches_percent = value; }
		}
		[XmlElement("score", typeof(HCScore))]
		public HCScore Score
		{
			get { return _score; }
			set { _score = value; }
		}
		[XmlAttribute("max")]
		public int MaxHits
		{
			get { return _max_hits; }
			set { _max_hits = value; }
		}

		/// <summary>
		/// The percentage is compared as an exact double, so 0.5 and 0.5000001 differ. Score uses
		/// HCScore's == operator, which compares the score, good and type strings.
		/// </summary>
		public static bool operator ==(HitCriteria a, HitCriteria b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// Now compare the values
			return a._min_matches == b._min_matches &&
					a._min_matches_percent == b._min_matches_percent &&
					a._score == b._score &&
					a._max_hits == b._max_hits;
		}
		public static bool operator !=(HitCriteria a, HitCriteria b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (HitCriteria)obj;
		}
		public override int GetHashCode()
		{
			int h = 0;
			if (_min_matches != null) h = h ^ _min_matches.GetHashCode();
			if (_min_matches_percent != null) h = h ^ _min_matches_percent.GetHashCode();
			if (_score != null) h = h ^ _score.GetHashCode();
			if (_max_hits != null) h = h ^ _max_hits.GetHashCode();
			return h;
		}

		/// <summary>
		/// After disposal, Score returns null, and the copy constructor or == given this instance
		/// would read a null score.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _score != null) _score.Dispose();
			_score = null;
			base.Dispose(disposing);
		}
	}
}
