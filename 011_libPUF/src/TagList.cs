using System.Collections;

namespace libPUF
{
	/// <summary>
	/// The tags of a sequence-tag search. The serializer writes each Tag as a child element.
	/// </summary>
	public class TagList : CollectionBase
	{
		public TagList()
		{
		}

		/// <summary>
		/// Copies each tag; a null source gives an empty list.
		/// </summary>
		public TagList(TagList tl)
		{
			if (tl != null)
				foreach (Tag t in tl)
					Add(new Tag(t));
		}

		public Tag this[int index]
		{
			get { return (Tag)List[index]; }
			set { List[index] = value; }
		}

		public int Add(Tag tag)
		{
			return List.Add(tag);
		}
	}
}
