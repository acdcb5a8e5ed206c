/*
 * Stores named double scores in a hashtable and writes them as one child element per score name
 * inside a score element. getScoreList returns a fresh instance of each of the three IScore
 * classes shown. Equality, hashing and ordering consider every name and value, and ordering walks
 * the names in sorted order.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace libPUF
{
	/// <summary>
	/// A scoring object that encapsulates different score implementations. This object implements the <seealso cref="IComparable"/> interface and a number of other operators including the == and != operators for comparing two score objects.
	/// </summary>
	public class Score : libPUF.PufData, System.Xml.Serialization.IXmlSerializable,System.Collections.ICollection,System.IComparable	{
		private System.Collections.Hashtable _scores;

		/// <summary>
		/// The empty constructor that initializes the hashtable.
		/// </summary>
		public Score()
		{
			_scores=new Hashtable();
		}

		/// <summary>
		/// Use this indexer to add a score or edit a score.
		/// </summary>
		public double this[string score_name]
		{
			get
			{
				// A missing name reads as NaN rather than throwing. Because NaN never equals
				// itself, callers must test the result with double.IsNaN.
				if(this._scores.ContainsKey(score_name))
					return (double) this._scores[score_name];
				else return Double.NaN;

			}
			set
			{
				if(this._scores.ContainsKey(score_name))
				{
					this._scores[score_name]=value;
				}
				else
				{
					this._scores.Add(score_name,value);
				}
			}
		}


		#region IXmlSerializable Members

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			foreach(string n in _scores.Keys)
			{
				writer.WriteStartElement(n);
				double score=(double) this._scores[n];
				// c_score is written with format n0, a whole number with current-culture group
				// separators such as 12,345. Every other score uses g2, two significant digits, so
				// 0.012345 becomes 0.012 and that precision is lost when the value is read back.
				if(n=="c_score")
				{
					writer.WriteString(score.ToString("n0"));
				}
				else 
				{
					writer.WriteString(score.ToString("g2"));
				}
				writer.WriteEndElement();
			}
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// The reader must be on the score start tag; the loop reads children until it returns
			// to the closing score tag.
			reader.ReadStartElement("score");
			while(reader.Name!="score")
			{
				while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
				string name=reader.Name;
				reader.ReadStartElement();
				string _score=reader.ReadString();
				// The text Infinity is checked before parsing. Any value that TryParse rejects is
				// skipped silently, and a repeated element name makes Hashtable.Add throw.
				if(_score == "Infinity")
				{
					_scores.Add(name,double.PositiveInfinity);
				}
				else
				{
					double val;
					if(double.TryParse(_score,out val))
					{
						this._scores.Add(name,val);
					}
				}
				reader.ReadEndElement();
				while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
			}
			reader.ReadEndElement();
		}

		#endregion

		public static System.Collections.ArrayList getScoreList()
		{
			// Creates new scorer objects on every call.
			return new System.Collections.ArrayList(new libPUF.IScore[]{new PScore(),new ExpectScore(), new McLuckeyScore()});
		}


		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return this._scores.IsSynchronized;
			}
		}

		/// <summary>
		/// Count is implemented explicitly, so it is visible only through an ICollection reference.
		/// </summary>
		int System.Collections.ICollection.Count
		{
			get
			{
				return this._scores.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this._scores.CopyTo(array,index);
		}

		public object SyncRoot
		{
			get
			{
				return this._scores.SyncRoot;
			}
		}


		#endregion

		#region IEnumerable Members

		public System.Collections.ICollection Keys
		{
			get
			{
				return _scores.Keys;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			// Enumeration yields DictionaryEntry pairs of name and boxed double, not the doubles
			// alone.
			return _scores.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Are they the same?
		/// </summary>
		/// <param name="s1">The First Score</param>
		/// <param name="s2">The Second Score</param>
		public static bool operator ==(libPUF.Score s1,libPUF.Score s2)
		{
			if((object) s1 == null && (object) s2 == null) return true;
			else if((object) s1 == null || (object) s2 == null) return false;
			if(s1._scores.Count!=s2._scores.Count) return false;
			foreach(string n in s1._scores.Keys)
			{
				if(!s2._scores.Contains(n))
					return false;
				// Values are compared as boxed doubles with Equals, so two NaN scores count as
				// equal here even though NaN == NaN is false.
				if(!s1._scores[n].Equals(s2._scores[n]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Are they different?
		/// </summary>
		public static bool operator !=(libPUF.Score s1,libPUF.Score s2)
		{
			return !(s1==s2);
		}

		public override bool Equals(object obj)
		{
			if(obj==null || obj.GetType()!=this.GetType()) return false;
			return this==(libPUF.Score) obj;
		}

		public override int GetHashCode()
		{
			int hc=0;
			if(_scores!=null)
			{
				foreach(string n in _scores.Keys)
				{
					hc^=n.GetHashCode();
					if(_scores[n]!=null) hc^=_scores[n].GetHashCode();
				}
			}
			return hc;
		}

		public int CompareTo(object obj)
		{
			if(obj==null) return -1;
			if(obj.GetType()!=this.GetType()) return -1;
			libPUF.Score s2=(libPUF.Score) obj;
			ArrayList a1=new ArrayList(this._scores.Keys);
			ArrayList a2=new ArrayList(s2._scores.Keys);
			// Fewer scores sort first, then the first differing name in sorted order, then the
			// first differing value in that order. For example, {a:1, b:2} sorts before {a:1,
			// b:3}.
			if(a1.Count!=a2.Count) return a1.Count.CompareTo(a2.Count);
			else
			{
				a1.Sort();
				a2.Sort();
				for(int i=0;i<a1.Count;i++)
				{
					if(!a1[i].Equals(a2[i])) return ((string) a1[i]).CompareTo((string)a2[i]);
				}
				for(int i=0;i<a1.Count;i++)
				{
					if(!this._scores[a1[i]].Equals(s2._scores[a2[i]])) return ((double) this._scores[a1[i]]).CompareTo((double)s2._scores[a2[i]]);
				}
			}
			return 0;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(_scores!=null) _scores.Clear();
			}
			// The table is set to null after disposal, so any later use of the indexer throws.
			_scores=null;
			base.Dispose (disposing);
		}

	}
}
