/*
 * Keeps an ordered list of PredefinedSearch items with a version string, and loads or saves it as
 * an XML file. OpenSearchXml and SaveXml run an XmlSerializer for the whole list under a
 * predefined_search_list root, and that serializer calls ReadXml and WriteXml here. Those methods
 * in turn serialize each item under a predefined_search element, and PredefinedSearch handles its
 * own fields. After loading, a version check rejects lists that can't be read. The collection
 * members pass straight through to the inner ArrayList.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	public class PredefinedSearchList : PufData, System.Collections.ICollection, System.Collections.IEnumerable, IXmlSerializable
	{
		/// <summary>
		/// Storage is untyped, so anything added through List itself is only checked when a typed
		/// member casts it.
		/// </summary>
		private ArrayList _list;

		public PredefinedSearchList()
		{
			_list = new ArrayList();
		}
		
		[XmlElement("predefined_search", typeof(PredefinedSearch))]
		public ArrayList List
		{
			get
			{
				return _list;
			}
			set
			{
				_list = value;
			}
		}
		
		[XmlAttribute("version")]
		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				// A missing or empty version attribute becomes "1".
				if (value == null || value.Equals(""))
					_version = "1";
				else
					_version = value;
			}
		}
		
		#region ICollection & IList Members

		public bool IsReadOnly
		{
			get
			{
				return _list.IsReadOnly;
			}
		}

		public PredefinedSearch this[int index]
		{
			get
			{
				return (PredefinedSearch) _list[index];
			}
			set
			{
				_list[index] = value;
			}
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public void Insert(int index, PredefinedSearch search)
		{
			_list.Insert(index, search);
		}

		public void Remove(PredefinedSearch search)
		{
			_list.Remove(search);
		}

		public bool Contains(PredefinedSearch search)
		{
			return _list.Contains(search);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public int IndexOf(PredefinedSearch search)
		{
			return _list.IndexOf(search);
		}

		public int Add(PredefinedSearch search)
		{
			return _list.Add(search);
		}

		public bool IsFixedSize
		{
			get
			{
				return _list.IsFixedSize;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return _list.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_list.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return _list.SyncRoot;
			}
		}
		
		#endregion
		#region IEnumerable Members
		
		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}
		
		#endregion
		
		/// <summary>
		/// A linear scan that returns the first index whose Name equals the argument, or -1; a null
		/// name matches an item whose Name is null.
		/// </summary>
		public int IndexOfName(string name)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (((PredefinedSearch)_list[i]).Name == name)
					return i;
			}
			return -1; // not found
		}

		public void Sort()
		{
			_list.Sort (new PredefinedSearchComparer());
		}
		
		public static PredefinedSearchList OpenSearchXml(string path)
		{
			PredefinedSearchList psl = null;
			
			XmlTextReader reader = new XmlTextReader(path);
			// With no resolver, the reader does not fetch external resources, such as DTDs, that
			// the file refers to.
			reader.XmlResolver = null;
			try
			{
				XmlSerializer Serializer = XmlSerialization.getSerializer(typeof(PredefinedSearchList), "predefined_search_list");
				psl = (PredefinedSearchList) Serializer.Deserialize(reader);
			}
			catch (System.Exception)
			{
				throw;
			}
			finally
			{
				reader.Close();
			}
			
			// Reached only after a successful deserialize and close; CheckVersion returns -1 for a
			// version that can't be read.
			int version = psl.CheckVersion();
		
			if (version == -1)
			{
			    // Throw an OldPSLException if:
				//   	1) The PSL was written before the <predefined_search_list> tag
				// 		   existed. In such lists there is no version information at
				//		   all, the tag was introduced at the same time as the XML 
				//		   serialization
				//		2) The PSL was constructed with an unknown (i.e. newer) version
				//		   of the PUF.
				throw new OldPSLException("Old predefined search list version (Version " + 
					psl.Version + ") cannot be read.", null, psl.Version);
			}

			return psl;
		}
		
		public void SaveXml(string path)
		{
			// The file is written as UTF-8, and the finally block closes it even when
			// serialization throws.
			System.Xml.XmlTextWriter writer = new XmlTextWriter(path, System.Text.Encoding.UTF8);
			
			// make it look pretty!!
			writer.Formatting = Formatting.Indented;
			
			try
			{
				XmlSerializer Serializer = XmlSerialization.getSerializer(typeof(PredefinedSearchList), "predefined_search_list");
				Serializer.Serialize(writer, this, XmlSerialization.Namespaces);
			}
			finally
			{
				writer.Close();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("version", Version);
			
			foreach (PredefinedSearch search in List)
			{
				// A serializer is fetched for every item, with the same type and root each time.
				XmlSerializer Serializer = XmlSerialization.getSerializer(typeof(PredefinedSearch), "predefined_search");
				Serializer.Serialize(writer, search, XmlSerialization.Namespaces);
			}
		}
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		public void ReadXml(XmlReader reader)
		{
			// The attribute is read before ReadStartElement moves past the start tag; a missing
			// attribute gives null, which the setter maps to "1".
			Version = reader.GetAttribute("version");
			
			reader.ReadStartElement("predefined_search_list");
			XmlRootAttribute root = new XmlRootAttribute("predefined_search");
			// Loops until the reader reaches the closing predefined_search_list tag, skipping
			// whitespace around each item and any other node (a comment or another element).
			while (reader.Name != "predefined_search_list")
			{
				while (reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();

				if (reader.Name == "predefined_search")
				{
					XmlSerializer Serializer = XmlSerialization.getSerializer(typeof(PredefinedSearch), root);
					List.Add(((PredefinedSearch) Serializer.Deserialize(reader)));
				}
				else if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
					reader.Skip();

				while (reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();
			}
			// Consumes the closing tag so the outer reader continues after the list.
			reader.ReadEndElement();
		}
		
		protected override void Dispose(bool disposing)
		{
			// Each item is disposed before the list is cleared and dropped.
			if (disposing && _list != null)
			{
				foreach (PredefinedSearch search in _list)
					search.Dispose();
				_list.Clear();
			}
			_list = null;
			base.Dispose(disposing);
		}
	}
}
