/*
 * Pairs a display name with one Search and reads and writes the pair as XML by hand. WriteXml
 * emits the name and then the search under an "analysis" element. ReadXml walks the children of a
 * predefined_search element and uses the analysis element's "type" attribute to choose the
 * concrete Search class. Dispose releases the owned search.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	public class PredefinedSearch : PufData, IXmlSerializable
	{
		private string _name;
		private Search _search;
		
		public PredefinedSearch()
		{
		}
		
		[XmlElement("name")]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		
		[XmlElement("analysis", typeof(Search))]
		public Search Search
		{
			get
			{
				return _search;
			}
			set
			{
				_search = value;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("name", Name);
			
			// The serializer is picked from the search's runtime type, so Search must be set
			// before writing.
			XmlSerializer Serializer = XmlSerialization.getSerializer(Search.GetType(), "analysis");
			Serializer.Serialize(writer, Search, XmlSerialization.Namespaces);
		}
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		public void ReadXml(XmlReader reader)
		{
			// An empty element is consumed and leaves Name and Search unset.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			
			reader.ReadStartElement("predefined_search");
			while (reader.Name != "predefined_search")
			{
				while (reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();
				
				if (reader.Name == "name")
					Name = reader.ReadElementString();
				
				if (reader.Name == "analysis")
				{
					string search_type = reader.GetAttribute("type");
					// Sets the static hit type on HitTypeSingleton before deserializing, and it
					// stays set after this call returns.
					HitTypeSingleton.HitType = HitTypeSingleton.getHitType(search_type);
					
					XmlSerializer Serializer = XmlSerialization.getSerializer(Search.getSearchType (search_type), new XmlRootAttribute("analysis"));

					Search = ((Search) Serializer.Deserialize(reader));
				}
				else if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
					reader.Skip();
				
				while (reader.NodeType == System.Xml.XmlNodeType.Whitespace)
					reader.Read();
			}
			reader.ReadEndElement();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && _search != null)
				_search.Dispose();
				
			_search = null;
			
			base.Dispose(disposing);
		}
	}
}
