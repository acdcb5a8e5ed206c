using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for integer ranges.
	/// </summary>
	public class IntRange
	{
		/// <summary>
		/// Value is the element text, and lb and ub are attributes. All three start at 0, and
		/// nothing keeps Value between lb and ub.
		/// </summary>
		private int _val;
		private int _lb;
		private int _ub;

		public IntRange()
		{
			_val = 0;
			_lb = 0;
			_ub = 0;
		}

		[XmlText()]
		public int Value
		{
			get { return _val; }
			set { _val = value; }
		}
		[XmlAttribute("lb")]
		public int lb
		{
			get { return _lb; }
			set { _lb = value; }
		}
		[XmlAttribute("ub")]
		public int ub
		{
			get { return _ub; }
			set { _ub = value; }
		}
	}
}
