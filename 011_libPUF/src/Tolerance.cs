using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// A mass tolerance: the value is the element text and the unit an attribute, for example
	/// &lt;fragment_tolerance unit="ppm"&gt;10&lt;/fragment_tolerance&gt;.
	/// </summary>
	public class Tolerance : PufData
	{
		private double _val;
		private MassUnit _unit;

		public Tolerance()
		{
		}

		public Tolerance(double value, MassUnit unit)
		{
			_val = value;
			_unit = unit;
		}

		/// <summary>
		/// A null source gives 0 Da.
		/// </summary>
		public Tolerance(Tolerance t)
		{
			if (t != null)
			{
				_val = t._val;
				_unit = t._unit;
			}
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

		public static bool operator ==(Tolerance a, Tolerance b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a._val == b._val && a._unit == b._unit;
		}
		public static bool operator !=(Tolerance a, Tolerance b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (Tolerance)obj;
		}
		public override int GetHashCode()
		{
			return _val.GetHashCode() ^ _unit.GetHashCode();
		}
	}
}
