using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// A tolerance with the lower and upper bounds a user may pick it from. Value is the element
	/// text; unit, lb and ub are attributes. As with IntRange, nothing keeps Value between lb and ub.
	/// </summary>
	public class ToleranceRange
	{
		private double _val;
		private MassUnit _unit;
		private double _lb;
		private double _ub;

		public ToleranceRange()
		{
		}

		[XmlText()]
		public double Value
		{
			get { return _val; }
			set { _val = value; }
		}
		[XmlAttribute("unit")]
		public MassUnit Unit
		{
			get { return _unit; }
			set { _unit = value; }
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
