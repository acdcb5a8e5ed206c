/*
 * Collects the theoretical fragments that had matching peaks, keyed by fragment name, together
 * with a count of matched ions and a table of integer counts per ion type. Fragments enter through
 * Add, the indexer or ReadXml. Add with an ion type name also raises that type's count and the
 * total, and InitIonsTypeHash can seed zero counts for ion type pairs beforehand. The + operator
 * merges a second list into the first. WriteXml and ReadXml map the counts to attributes and the
 * fragments to matching_fragment children.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// A list of fragment ions that contained mass matched instrument peaks. This list is returned after comparison between the single hypothesis spectrum and mass spec data.
	/// </summary>
	public class MatchingMassList:libPUF.PufData, System.Xml.Serialization.IXmlSerializable, System.Collections.ICollection,System.Collections.IEnumerable, System.IComparable
	{
		/// <summary>
		/// Count of matched ions; besides its setter, only Add with an ion type, ReadXml and the +
		/// operator change it.
		/// </summary>
		private int _total_ions;
		/// <summary>
		/// Fragment name to MatchingMass. Names must be unique, because Add uses Hashtable.Add,
		/// which throws on a duplicate key.
		/// </summary>
		private System.Collections.Hashtable _hash;
		/// <summary>
		/// Attribute name to boxed int count, such as B-Ions; WriteXml and the + operator cast
		/// every value to int.
		/// </summary>
		private Hashtable _attr;

		/// <summary>
		/// Empty constructor that initializes the list of fragment ions that were matched and the hash for attibutes.
		/// </summary>
		public MatchingMassList()
		{
			_hash=new Hashtable();
			_attr=new Hashtable();
		}

		/// <summary>
		/// Addition operator that takes advantage of the dictionary of matching fragments and the dictionary of hit attributes. The method should update the dictionaries accordingly.
		/// </summary>
		/// <param name="a">The first <see cref="libPUF.MatchingMassList"/>.</param>
		/// <param name="b">The second <see cref="libPUF.MatchingMassList"/>.</param>
		/// <returns>Returns the resulting addition of the two MatchingMassLists.</returns>
		public static libPUF.MatchingMassList operator +(libPUF.MatchingMassList a,libPUF.MatchingMassList b)
		{
			// The left operand is changed in place and returned; no new list is created, and
			// fragments taken from b are shared, not copied.
			a.TotalIons+=b.TotalIons;
			// Keys are copied to a new list first, because assigning into a Hashtable while
			// enumerating its keys invalidates the enumerator. Example: a has B-Ions 2 and b has
			// B-Ions 3 and Y-Ions 1, giving B-Ions 5 and Y-Ions 1.
			foreach(object key in new ArrayList(a.Attributes.Keys))
			{
				if(b.Attributes.ContainsKey(key))
				{
					a.Attributes[key]=(int)a.Attributes[key]+(int)b.Attributes[key];
				}
			}
			foreach(DictionaryEntry kv in b.Attributes)
			{
				if(!a.Attributes.ContainsKey(kv.Key))
				{
					a.Attributes.Add(kv.Key,kv.Value);
				}
			}
			foreach(libPUF.MatchingMass mm in b)
			{
				// When a name already exists in a, b's match objects are appended to that
				// fragment's list, so the same peak can appear twice. When the name is new, b's
				// MatchingMass object itself is added.
				if(a.Contains(mm.Name))
				{
					a[mm.Name].Matches.AddRange(mm.Matches);
				}
				else
				{
					a.Add(mm);
				}
			}
			return a;
		}

		/// <summary>
		/// Returns a collection of <see cref="libPUF.MatchingMass"/>
		/// </summary>
		/// <returns>A collection <see cref="MatchingMass"/> object.</returns>
		public System.Collections.ICollection GetMatchingMasses()
		{
			return this._hash.Values;
		}

		/// <summary>
		/// The number of instrument peaks that matched during the comparison between the single hypothesis spectrum and the mass spec data.
		/// </summary>
		[XmlAttribute("total")]
		public int TotalIons
		{
			get
			{
				return this._total_ions;
			}
			set
			{
				this._total_ions=value;
			}
		}

		/// <summary>
		/// This dictionary houses the attributes of the <seealso cref="MatchingMassList"/> <seealso cref="Hit"/>.
		/// </summary>
		public Hashtable Attributes
		{
			get
			{
				return this._attr;
			}
			set
			{
				_attr=value;
			}
		}

		#region IXmlSerializable Members


		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// The total is written first, then one attribute per count. Attribute names are the
			// hashtable keys as they stand, so each key must be a valid XML name.
			writer.WriteAttributeString("total",this.TotalIons.ToString());
			foreach(DictionaryEntry kv in this._attr)
			{
				writer.WriteAttributeString((string)kv.Key,((int)kv.Value).ToString());
			}
			foreach(libPUF.MatchingMass mm in this._hash.Values)
			{
				// Fragments are written in hashtable order, which is not sorted.
				libPUF.XmlSerialization.getSerializer(typeof(MatchingMass)).Serialize(writer,mm,XmlSerialization.Namespaces);
			}
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// An empty list element can still carry the total and count attributes, so those are
			// read before the reader moves on.
			if(reader.IsEmptyElement)
			{
				while(reader.MoveToNextAttribute())
				{
					if(reader.Name=="total")
					{
						this._total_ions=Convert.ToInt32(reader.Value);
					}
					else
					{
						// Hashtable.Add throws if an attribute name is already in the table, for
						// example when ReadXml runs on a list that already holds counts.
						this._attr.Add(reader.Name,Convert.ToInt32(reader.Value));
					}
				}
				reader.Read();
			}
			else
			{
				while(reader.MoveToNextAttribute())
				{
					if(reader.Name=="total")
					{
						this._total_ions=Convert.ToInt32(reader.Value);
					}
					else
					{
						this._attr.Add(reader.Name,Convert.ToInt32(reader.Value));
					}
				}
				// The element must be named matching_fragment_list. Each child is then
				// deserialized with a serializer rooted at matching_fragment until the reader
				// returns to the list's closing tag.
				reader.ReadStartElement("matching_fragment_list");
				XmlSerializer s=XmlSerialization.getSerializer(typeof(libPUF.MatchingMass),"matching_fragment");
				while(reader.Name!="matching_fragment_list")
				{
					while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
					libPUF.MatchingMass mms=(libPUF.MatchingMass)s.Deserialize(reader);
					// A fragment name repeated in the XML makes this Add throw.
					this.Add(mms);
					while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
				}
				reader.ReadEndElement();
			}
		}

		#endregion

		#region ICollection Members
		public bool IsReadOnly
		{
			get
			{
				return this._hash.IsReadOnly;
			}
		}
	
		public libPUF.MatchingMass this[string name]
		{
			get
			{
				return (libPUF.MatchingMass)this._hash[name];
			}
			// Unlike Add, the setter replaces an existing entry. The key is the index argument,
			// not value.Name, so the two can differ.
			set
			{
				if(this._hash.ContainsKey(name))
				{
					this._hash[name]=value;
				}
				else
				{
					_hash.Add(name,value);
				}
			}
		}

		/// <summary>
		/// Removal is by the fragment's Name; Hashtable.Remove ignores a name that is not present.
		/// </summary>
		public void Remove(libPUF.MatchingMass value)
		{
			this._hash.Remove(value.Name);
		}
	
		public bool Contains(string name)
		{
			return this._hash.Contains(name);
		}

		public void Clear()
		{
			_hash.Clear();
		}

		/// <summary>
		/// Adds the fragment without changing TotalIons or the ion-type counts.
		/// </summary>
		public void Add(libPUF.MatchingMass value)
		{
			_hash.Add(value.Name,value);
		}

		/// <summary>
		/// Example: adding two fragments with ion type name B raises B-Ions from 0 to 2 and
		/// TotalIons by 2; a type not yet in the table starts at 1.
		/// </summary>
		public void Add(libPUF.MatchingMass value,string ion_type_name)
		{
			_hash.Add(value.Name,value);
			string key=ion_type_name+"-Ions";
			if(_attr.ContainsKey(key))
			{
				_attr[key]=(int)_attr[key]+1;
			}
			else
			{
				_attr.Add(key,1);
			}
			_total_ions++;

		}

		public bool IsFixedSize
		{
			get
			{
				return this._hash.IsFixedSize;
			}
		}
	
		public bool IsSynchronized
		{
			get
			{
				return this._hash.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return this._hash.Count;
			}
		}

		/// <summary>
		/// Hashtable.CopyTo writes DictionaryEntry items, while enumeration yields the MatchingMass
		/// values themselves.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			this._hash.CopyTo(array,index);
		}

		public object SyncRoot
		{
			get
			{
				return this._hash.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this._hash.Values.GetEnumerator();
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			// Each fragment is disposed before the table is cleared. Both fields are set to null
			// in every case, so the list cannot be used afterwards.
			if(disposing)
			{
				if(_hash!=null)
				{
					foreach(object o in this._hash.Values)
					{
						((libPUF.MatchingMass)o).Dispose();
					}
					this._hash.Clear();
				}
				if(_attr!=null)
					this._attr.Clear();
			}
			_hash=null;
			_attr=null;
			base.Dispose (disposing);
		}

		/// <summary>
		/// When setType is false, this seeds zero counts for both members of an ion pair. A type
		/// starting with C or Zdot adds C-Ions and Zdot-Ions, and one starting with Y or B adds
		/// Y-Ions and B-Ions. Existing counts are kept, and any other type adds nothing.
		/// </summary>
		public void InitIonsTypeHash(string type,bool setType)
		{
			if(!setType)
			{
					setType=true;
					if(type.StartsWith("C") || type.StartsWith("Zdot"))
					{
						if(!this._attr.ContainsKey("C-Ions"))
							this._attr.Add("C-Ions",0);
						if(!this._attr.ContainsKey("Zdot-Ions"))
							this._attr.Add("Zdot-Ions",0);
					}
					else if(type.StartsWith("Y") || type.StartsWith("B"))
					{
						if(!this._attr.ContainsKey("Y-Ions"))
							this._attr.Add("Y-Ions",0);
						if(!this._attr.ContainsKey("B-Ions"))
							this._attr.Add("B-Ions",0);
					}

			}
		}

		public static bool operator ==(libPUF.MatchingMassList a,libPUF.MatchingMassList b)
		{
			if((object) a == null && (object) b == null) return true;
			else if((object) a == null || (object) b == null) return false;
			else
			{
				// TotalIons is not compared; only the fragment table and the counts are. Fragments
				// are compared through MatchingMass.Equals, which sorts each fragment's match list
				// in place.
				if(a._hash.Count!=b._hash.Count) return false;
				if(a._attr.Count!=b._attr.Count) return false;
				foreach(string n in a._hash.Keys)
				{
					if(!b._hash.Contains(n) || !a._hash[n].Equals(b._hash[n]))
						return false;
				}
				foreach(string n in a._attr.Keys)
				{
					if(!b._attr.Contains(n) || !a._attr[n].Equals(b._attr[n]))
						return false;
				}

			}
			return true;
		}

		public static bool operator !=(libPUF.MatchingMassList a,libPUF.MatchingMassList b)
		{
			return !(a==b);
		}

		public override bool Equals(object obj)
		{
			if(obj==null || obj.GetType()!=this.GetType()) return false;
			return this==(libPUF.MatchingMassList) obj;
		}

		public override int GetHashCode()
		{
			// XOR over the keys and values of both tables, independent of enumeration order.
			// TotalIons is left out, as it is in ==.
			int hc=0;
			if(_hash!=null)
			{
				foreach(string n in _hash.Keys)
				{
					hc^=n.GetHashCode();
					if(_hash[n]!=null) hc^=_hash[n].GetHashCode();
				}
			}
			if(_attr!=null)
			{
				foreach(string n in _attr.Keys)
				{
					hc^=n.GetHashCode();
					if(_attr[n]!=null) hc^=_attr[n].GetHashCode();
				}
			}
			return hc;
		}

		public int CompareTo(object obj)
		{
			if(obj==null) return -1;
			if(obj.GetType()!=this.GetType()) return -1;
			libPUF.MatchingMassList mml2=(libPUF.MatchingMassList) obj;
			// Ordering uses TotalIons first, then the number of count keys, the sorted key names
			// and the counts in key order. It then uses the number of fragments, the sorted
			// fragment names, and finally each fragment's own CompareTo.
			if(this._total_ions!=mml2._total_ions) return this._total_ions.CompareTo(mml2._total_ions);

			ArrayList a1=new ArrayList(this._attr.Keys);
			ArrayList a2=new ArrayList(mml2._attr.Keys);
			if(a1.Count!=a2.Count) return a1.Count.CompareTo(a2.Count);
			else
			{
				a1.Sort();
				a2.Sort();
				for(int i=0;i<a1.Count;i++)
				{
					if(!a1[i].Equals(a2[i])) return ((string) a1[i]).CompareTo(a2[i]);
				}
				for(int i=0;i<a1.Count;i++)
				{
					if(!this._attr[a1[i]].Equals(mml2._attr[a2[i]])) return ((int) this._attr[a1[i]]).CompareTo(mml2._attr[a2[i]]);
				}
			}
			a1.Clear();
			a2.Clear();
			a1=new ArrayList(this._hash.Keys);
			a2=new ArrayList(mml2._hash.Keys);
			if(a1.Count!=a2.Count) return a1.Count.CompareTo(a2.Count);
			a1.Sort();
			a2.Sort();
			for(int i=0;i<a1.Count;i++)
			{
				if(!a1[i].Equals(a2[i])) return ((string) a1[i]).CompareTo(a2[i]);
			}
			for(int i=0;i<a1.Count;i++)
			{
				// The != here compares object references, so a fragment shared by both lists is
				// skipped without calling CompareTo.
				if(this._hash[a1[i]]!=mml2._hash[a2[i]] && ((libPUF.MatchingMass)this._hash[a1[i]]).CompareTo(mml2._hash[a2[i]])!=0) return ((libPUF.MatchingMass)this._hash[a1[i]]).CompareTo(mml2._hash[a2[i]]);
			}
			return 0;
		}

	}
}
