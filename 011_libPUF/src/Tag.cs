using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// One sequence tag of a sequence-tag search: the tag text and the fragments it was read from.
	/// </summary>
	[XmlType("tag")]
	public class Tag : PufData
	{
		private string _tag_string;
		private string _fragments_used;

		public Tag()
		{
		}

		public Tag(Tag t)
		{
			if (t != null)
			{
				_tag_string = t._tag_string;
				_fragments_used = t._fragments_used;
			}
		}

		[XmlElement("tag_string")]
		public string TagString
		{
			get { return _tag_string; }
			set { _tag_string = value; }
		}

		[XmlElement("fragments_used")]
		public string FragmentsUsed
		{
			get { return _fragments_used; }
			set { _fragments_used = value; }
		}
	}
}
