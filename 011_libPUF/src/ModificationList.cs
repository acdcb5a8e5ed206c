/*
 * Maps internal modification names to display names in a Hashtable and does its own XML
 * serialization: each entry is a child element named by its key and holding the display text,
 * inside an element named by the list name given at construction. ReadXml requires that wrapper
 * name, so the list name must match the XML being read. Count, key access and enumeration are
 * delegated straight to the table, and entries appear as DictionaryEntry.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Xml;
namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for XmlSerialization.
	/// It is deriving from PufData, which enforces the IDisposable
	/// interface.
	/// </summary>
	public class ModificationList : PufData,
		IXmlSerializable,
		ICollection
	{
		/// <summary>
		/// Hashtable order is unspecified, so enumeration and the written XML do not follow
		/// insertion order.
		/// </summary>
		private Hashtable _mods;
		private string _list_name;

		public ModificationList(string list_name)
		{
			_mods = new Hashtable();
			_list_name = list_name;
		}
		/// <summary>
		/// A null source gives an empty list with a null list name. Entries are copied pair by
		/// pair, so later edits to either table do not affect the other.
		/// </summary>
		public ModificationList(ModificationList ml)
		{
			_mods = new Hashtable();
			if (ml != null)
			{
				_list_name = ml._list_name;
				foreach (DictionaryEntry p in ml._mods)
				{
					_mods.Add(p.Key, p.Value);
				}
			}
		}

		/// <summary>
		/// A missing key reads as null. Assignment adds the key or replaces its value, so unlike
		/// Add it never throws on an existing key.
		/// </summary>
		public string this[string internal_name]
		{
			get
			{
				return (string)_mods[internal_name];
			}
			set
			{
				if (_mods.ContainsKey(internal_name))
				{
					_mods[internal_name] = value;
				}
				else
				{
					_mods.Add(internal_name, value);
				}
			}
		}

		public int Count
		{
			get
			{
				return _mods.Count;
			}
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException when the key already exists. Remove of an absent
		/// key does nothing.
		/// </summary>
		public void Add(string internal_name, string display_name)
		{
			_mods.Add(internal_name, display_name);
		}
		public void Remove(string internal_name)
		{
			_mods.Remove(internal_name);
		}
		public void Clear()
		{
			_mods.Clear();
		}

		/// <summary>
		/// Only the entries are written; the enclosing element comes from the serializer. Keys
		/// become element names, so each key must be a valid XML name: key "Oxidation" with value
		/// "Ox" becomes &lt;Oxidation&gt;Ox&lt;/Oxidation&gt;.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			string elementName;
			foreach (string key in _mods.Keys)
			{
				elementName = key;
				writer.WriteStartElement(elementName);
				writer.WriteString(_mods[key].ToString());
				writer.WriteEndElement();
			}
		}
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return (null);
		}
		/// <summary>
		/// An empty element is consumed and the table is left unchanged. Otherwise, entries are
		/// added to whatever the table already holds, and a repeated element name throws
		/// ArgumentException through Hashtable.Add.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			string elementName;
			reader.ReadStartElement(_list_name);
			// Each pass skips whitespace, reads one child element as a key and text pair, and
			// stops at the first end element. ReadEndElement then consumes the wrapper's closing
			// tag.
			while (reader.Name != _list_name)
			{
				while (reader.NodeType == XmlNodeType.Whitespace)
					reader.Read();
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				else
				{
					elementName = reader.Name;
					reader.ReadStartElement();
					_mods.Add(elementName, reader.ReadString());
					reader.ReadEndElement();
				}
				while (reader.NodeType == XmlNodeType.Whitespace)
					reader.Read();
			}
			reader.ReadEndElement();
		}
		public bool IsSynchronized
		{
			get { return _mods.IsSynchronized; }
		}
		public void CopyTo(Array array, int index)
		{
			_mods.CopyTo(array, index);
		}
		public object SyncRoot
		{
			get { return _mods.SyncRoot; }
		}
		public ICollection Keys
		{
			get
			{
				return _mods.Keys;
			}
		}
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _mods.GetEnumerator();
		}

		/// <summary>
		/// Once the table is set to null, Count, the indexer, Add and the XML methods throw
		/// NullReferenceException.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _mods != null) _mods.Clear();
			_mods = null;
			base.Dispose(disposing);
		}

		public static bool operator ==(ModificationList a, ModificationList b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;

			// If one is null, but not both, return false.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			// check base class equality
			if (a._list_name != b._list_name || a._mods.Count != b._mods.Count) return false;

			// With equal counts, finding every key of a in b with the same string proves that the
			// two key sets are identical.
			foreach (string akey in a._mods.Keys)
			{
				if (!b._mods.Contains(akey) || (string)a._mods[akey] != (string)b._mods[akey]) return false;
			}
			return true;
		}
		public static bool operator !=(ModificationList a, ModificationList b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (ModificationList)obj;
		}
		/// <summary>
		/// XOR makes the hash independent of the table's order, in line with an equality test that
		/// ignores order.
		/// </summary>
		public override int GetHashCode()
		{
			int h = 0;
			if (_list_name != null) h = h ^ _list_name.GetHashCode();
			if (_mods != null)
			{
				foreach (string key in _mods.Keys)
				{
					h = h ^ key.GetHashCode();
					if (_mods[key] != null) h = h ^ _mods[key].GetHashCode();
				}
			}
			return h;
		}
	}
}
