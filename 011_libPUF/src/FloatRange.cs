using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// This class provide a simple wrapper for floating-point ranges, the double counterpart of
	/// IntRange. Value is the element text, and lb and ub are attributes.
	/// </summary>
	public class FloatRange
	{
		private double _val;
		private double _lb;
		private double _ub;

		public FloatRange()
		{
			_val = 0;
			_lb = 0;
			_ub = 0;
		}

		[XmlText()]
		public double Value
		{
			get { return _val; }
			set { _val = value; }
		}
		[XmlAttribute("lb")]
		public double lb
		{
			get { return _lb; }
			set { _lb = value; }
		}
		[XmlAttribute("ub")]
		public double ub
		{
			get { return _ub; }
			set { _ub = value; }
		}
	}
}
