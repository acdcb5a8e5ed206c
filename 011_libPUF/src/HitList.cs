/*
 * Holds the hits found for one intact mass, keyed by each hit's ID in a Hashtable, and maps them
 * to and from XML as a "hit_list" element with an "intact_id" attribute and one "hit" child per
 * hit. Besides wrapping the table's collection members, it gives value equality, a hash and an
 * ordering based on the intact ID and the key set. UpdateStatistics scans the hits once and caches
 * the best scores and ion counts for StandardHit and SequenceTagHit entries; the Best* properties
 * only read that cache, so they stay stale until it is called again after hits change.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;

namespace libPUF
{
	/// <summary>
	/// Summary description for HitList.
	/// </summary>
	public class HitList : PufData, IXmlSerializable, ICollection, IComparable
	{
		private int _intact_id;
		/// <summary>
		/// Keys are hit IDs as int and values are IHit. Because of this, enumeration order follows
		/// the Hashtable and not the order in which hits were added.
		/// </summary>
		private Hashtable _hits;
		public HitList() : this(0){}

		//Overall best scores
		private double _BestPScore = double.PositiveInfinity;
		/// <summary>
		/// These fields cache running extremes that updateStats fills in. Lower is kept for p_score
		/// and expected, and higher is kept for mcluckey_score, c_score, lambda and sequence tag
		/// score.
		/// </summary>
		private double _BestCScore = double.NegativeInfinity;
		private double _BestExpectation = double.PositiveInfinity;
		private double _BestPDE = double.NegativeInfinity;
		private double _BestPosterior = -1;
		private double _BestLambda = double.NegativeInfinity;
		private double _BestZScore = -1;
		//
		private int _MatchingForms;
		private int _HighestTotalIons;
		private int _BCIons;
		private int _YZIons;
		private double _BestSeqScore = double.NegativeInfinity;
		///////////////////////////////////////////////////////////////////////
		public HitList(int IntactID)
		{
			this._hits = new Hashtable();
			this._intact_id = IntactID;
		}
		public int IntactID
		{
			get{return _intact_id;}
			set{_intact_id = value;}
		}

		/////////////////////
		//Implement IXMLSerializable
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Each hit is written under a "hit" root with a serializer for its runtime type, while
			// ReadXml reads every hit back with the single type from HitTypeSingleton.
			writer.WriteAttributeString("intact_id", IntactID.ToString());
			XmlRootAttribute hit_root = new XmlRootAttribute("hit");
			foreach (IHit hit in Hits)
			{
				XmlSerialization.getSerializer(hit.GetType(),hit_root)
					.Serialize(writer, hit, XmlSerialization.Namespaces);
			}
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{return null;}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Convert.ToInt32 turns a missing attribute (null) into 0.
			IntactID = Convert.ToInt32(reader.GetAttribute("intact_id"));

			//an empty hit list node would otherwise make the deserialization fail
			if( reader.IsEmptyElement )
			{
				// An empty hit_list element has no end tag. It is consumed whole here and
				// ReadEndElement is skipped, because calling it would fail.
				reader.ReadStartElement("hit_list");
				{
					while( reader.NodeType == System.Xml.XmlNodeType.Whitespace )
						reader.Read();
				}
				return;
			}

			reader.ReadStartElement("hit_list");

			XmlRootAttribute hit_root = new XmlRootAttribute("hit");

			//Changed for ONLY one type of hit is to be serialized in a HitList
			XmlSerializer ser = XmlSerialization.getSerializer(HitTypeSingleton.HitType, hit_root);

			// The loop stops at the closing hit_list tag or at the end of input. Each "hit"
			// element is deserialized, which also moves the reader past it, and any other element
			// is skipped, so unknown children are ignored.
			while (reader.Name!="hit_list" && !reader.EOF)
			{
				while(reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();

				if (reader.Name == "hit")
					Add((IHit)ser.Deserialize(reader));
				else if (reader.Name != "hit_list" && !reader.EOF)
					reader.Skip();

				while(reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();
			}
			reader.ReadEndElement();
		}
		//////////////////////
		public void Add(IHit hit)
		{
			// The hit is keyed by its own ID. Hashtable.Add throws on a duplicate ID, but the
			// indexer setter replaces the hit instead.
			Add(hit.ID, hit);
		}
		public bool IsReadOnly
		{
			get{return _hits.IsReadOnly;}
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return _hits.GetEnumerator();
		}

		public IHit this[int id]
		{
			get
			{
				return (IHit) _hits[id];
			}
			set
			{
				_hits[id] = value;
			}
		}

		public void Remove(int id)
		{
			_hits.Remove(id);
		}

		public bool Contains(int id)
		{
			return _hits.Contains(id);
		}

		public void Clear()
		{
			_hits.Clear();
		}

		public void Add(int id, IHit hit)
		{
			_hits.Add(id, hit);
		}

		public ICollection Hits
		{
			get{return _hits.Values;}
		}

		public ICollection IDs
		{
			get{return _hits.Keys;}
		}

		public bool IsFixedSize
		{
			get{return _hits.IsFixedSize;}
		}

		public bool IsSynchronized
		{
			get{return _hits.IsSynchronized;}
		}

		public int Count
		{
			get{return _hits.Count;}
		}

		public void CopyTo(Array array, int index)
		{
			_hits.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get{return _hits.SyncRoot;}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _hits.GetEnumerator();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_hits != null)
				{
					// Every contained hit is disposed before the table is cleared. After this,
					// _hits is null, and HitCount then returns -1.
					foreach (IHit h in _hits.Values)
					{
						h.Dispose();
					}
					_hits.Clear();
				}
			}
			_hits=null;
			base.Dispose (disposing);
		}
		////////////////////////////////////////////////////////////////
		//https://msdn.microsoft.com/en-us/library/ms173147%28v=vs.80%29.aspx?ppud=4
		// Shows how to overload the == operator for equality
		// comparing and tests for null reference by casting
		// to object class.
		public static bool operator==(HitList h1, HitList h2)
		{
			if ((object)h1 == null && (object)h2 == null)
				return true;

			if ((object)h1 == null || (object)h2 == null)
				return false;

			// Two lists are equal when their intact IDs and counts match and every key of h1 is in
			// h2 with a hit that Equals it. Since the counts match, this also means the key sets
			// are the same.
			if (h1._intact_id != h2._intact_id)
				return false;
			if (h1._hits.Count != h2._hits.Count)
				return false;

			foreach (int key in  h1._hits.Keys)
				if (!h2.Contains(key) ||
					!h1._hits[key].Equals(h2._hits[key]))
					return false;

			return true;
		}
		public static bool operator!=(HitList h1, HitList h2)
		{
			return !(h1 == h2);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
				return false;
			return this == (HitList)obj;
		}

		public override int GetHashCode()
		{
			// Both the keys and the hits are XORed in, which makes the result independent of
			// Hashtable order, just as operator== is. For example, intact ID 3 with keys 1 and 2
			// and null hits gives 3^1^2 = 0.
			int retVal = 0;
			retVal ^= _intact_id;
			if (_hits != null)
				foreach (int i in _hits.Keys)
				{
					retVal ^= i;
					if (_hits[i] != null)
						retVal ^= _hits[i].GetHashCode();
				}
			return retVal;
		}


		/// <summary>
		/// Values that need to be updated by an update method.
		/// Any changes to the values in the HitList would need to happen and
		/// it should be synchronized, but this is left to the user to call
		/// _BestPScore, _BestCScore, _BestExpectation, _BestLambda, OR _BestPDE
		/// (as appropriate to the hit type) and _MatchingForms, _HighestTotalIons
		/// </summary>
		private void updateStats()
		{
			if (Hits != null)
			{
				try
				{
					// Every statistic is reset first, so the best values come only from the
					// current hits.
					clearStats();
					_MatchingForms = 0;

					foreach (IHit h in Hits)
					{
						_MatchingForms++;

						if (h is StandardHit)
						{
							StandardHit sh = (StandardHit)h;
							// Each StandardHit score is fetched by name from its Score object. A
							// new best replaces the cached value only when it strictly beats it.
							if (sh.getScore("mcluckey_score") > _BestPDE)
								_BestPDE = sh.getScore("mcluckey_score");
							if (sh.getScore("p_score") < _BestPScore)
								_BestPScore = sh.getScore("p_score");
							if (sh.getScore("c_score") > _BestCScore)
								_BestCScore = sh.getScore("c_score");
							if (sh.getScore("expected") < _BestExpectation)
								_BestExpectation = sh.getScore("expected");
							if (sh.getScore("lambda") != Double.NaN && sh.getScore("lambda") > _BestLambda)
								_BestLambda = sh.getScore("lambda");
							// Ion counts come from whichever hit has the most total ions so far.
							// Zdot-Ions and C-Ions, when present, override the Y-Ions and B-Ions
							// values read just before. For example, with Y-Ions 4 and Zdot-Ions 6,
							// YZIons becomes 6.
							if (sh.MatchingFragmentList != null && _HighestTotalIons < sh.MatchingFragmentList.TotalIons)
							{
								_HighestTotalIons = sh.MatchingFragmentList.TotalIons;
								if (sh.MatchingFragmentList.Attributes.ContainsKey("Y-Ions"))
									_YZIons = (int)sh.MatchingFragmentList.Attributes["Y-Ions"];
								if (sh.MatchingFragmentList.Attributes.ContainsKey("B-Ions"))
									_BCIons = (int)sh.MatchingFragmentList.Attributes["B-Ions"];

								//for newer compatibility
								if (sh.MatchingFragmentList.Attributes.ContainsKey("Zdot-Ions"))
									_YZIons = (int)sh.MatchingFragmentList.Attributes["Zdot-Ions"];
								if (sh.MatchingFragmentList.Attributes.ContainsKey("C-Ions"))
									_BCIons = (int)sh.MatchingFragmentList.Attributes["C-Ions"];
									}
									}
						else if (h is SequenceTagHit)
						{
							SequenceTagHit sth = (SequenceTagHit)h;
							if (sth.Score > _BestSeqScore)
								_BestSeqScore = sth.Score;
						}
					}
				}
				catch (Exception ex)
				{
					// The exception is reported in a message box and not rethrown, so the
					// statistics can be left partly updated.
					MessageBox.Show("Exception encountered in HitList::updateStats():" + ex.Message);
				}
			}
		}
		private void clearStats()
		{
			//Overall best scores
			_BestPScore = 1.0;
			// After a reset, p-score starts at 1.0 and c-score at 0. A hit therefore needs p_score
			// below 1.0 or c_score above 0 to change them. MatchingForms and HighestTotalIons
			// start at -1.
			_BestCScore = 0;
			_BestExpectation = double.PositiveInfinity;
			_BestPDE = -1;
			_BestPosterior = -1;
			_BestLambda = double.NegativeInfinity;
			_BestZScore = -1;
			_MatchingForms = -1;
			_HighestTotalIons = -1;
			_BCIons = 0;
			_YZIons = 0;
			_BestSeqScore = double.NegativeInfinity;
		}

		public void UpdateStatistics()
		{
			clearStats();
			updateStats();
		}

		public double BestExpectation
		{
			get { return _BestExpectation; }
		}
		public double BestPDE
		{
			get { return _BestPDE; }
		}
		public double BestPScore
		{
			get { return _BestPScore; }
		}
		public double BestCScore
		{
			get { return _BestCScore; }
		}
		public int MatchingForms
		{
			get { return _MatchingForms; }
		}
		public int HighestTotalIons
		{
			get { return _HighestTotalIons; }
		}
		public int BCIons
		{
			get { return _BCIons; }
		}
		public int YZIons
		{
			get { return _YZIons; }
		}
		public double BestLambda
		{
			get { return _BestLambda; }
		}
		public double HitCount
		{
			get { if (_hits != null) return _hits.Count; else return -1; }
		}
		public double BestSeqScore
		{
			get { return _BestSeqScore; }
		}

		//Implement the CompareTo method which is defined by the 
		//IComparable interface:
		public int CompareTo(Object obj)
		{
			if (obj == null)
				return -1;

			if (obj.GetType() != GetType())
				return -1;

			HitList hl = (HitList)obj;

			// Lists are ordered by intact ID first, then by hit count, and then by their keys
			// compared position by position. The keys are copied out in Hashtable enumeration
			// order. A null argument or an argument of another type returns -1.
			if (_intact_id != hl._intact_id)
				return _intact_id.CompareTo(hl._intact_id);
			if (_hits.Count != hl._hits.Count)
				return _hits.Count.CompareTo(hl._hits.Count);

			ArrayList h1_keys_cpy = new ArrayList(_hits.Keys);
			ArrayList h2_keys_cpy = new ArrayList(hl._hits.Keys);

			for (int i = 0; i < _hits.Count; ++i)
				if (!h1_keys_cpy[i].Equals(h2_keys_cpy[i]))
					return ((int)h1_keys_cpy[i]).CompareTo((int)h2_keys_cpy[i]);

			return 0;
		}
	}
}
