using System.Collections;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// The genes a gene-restricted search is limited to, one gene_id element each. An entry may
	/// also be a "[search:N]" tag naming the search whose hits supply the genes.
	/// </summary>
	public class GeneIDList : PufData
	{
		private ArrayList _ids;

		public GeneIDList()
		{
			_ids = new ArrayList();
		}

		/// <summary>
		/// Copies the entries into a new list; a null source gives an empty list.
		/// </summary>
		public GeneIDList(GeneIDList gil) : this()
		{
			if (gil != null && gil._ids != null)
				_ids.AddRange(gil._ids);
		}

		[XmlElement("gene_id", typeof(string))]
		public ArrayList IDs
		{
			get { return _ids; }
			set { _ids = value; }
		}

		/// <summary>
		/// Equal when both hold the same entries in the same order.
		/// </summary>
		public static bool operator ==(GeneIDList a, GeneIDList b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			if (a._ids.Count != b._ids.Count) return false;
			for (int i = 0; i < a._ids.Count; ++i)
				if (!Equals(a._ids[i], b._ids[i])) return false;
			return true;
		}
		public static bool operator !=(GeneIDList a, GeneIDList b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (GeneIDList)obj;
		}
		public override int GetHashCode()
		{
			int h = 0;
			if (_ids != null)
				foreach (object id in _ids)
					if (id != null) h ^= id.GetHashCode();
			return h;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _ids != null) _ids.Clear();
			_ids = null;
			base.Dispose(disposing);
		}
	}
}
