using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// The smallest intact mass a search-tree filter lets through: the mass is the element text
	/// and its mass type an attribute.
	/// </summary>
	public class MinIntactMass : PufData
	{
		private double _val;
		private MassType _type;

		public MinIntactMass()
		{
		}

		/// <summary>
		/// A null source gives 0, monoisotopic.
		/// </summary>
		public MinIntactMass(MinIntactMass m)
		{
			if (m != null)
			{
				_val = m._val;
				_type = m._type;
			}
		}

		[XmlText()]
		public double Value
		{
			get { return _val; }
			set { _val = value; }
		}

		[XmlAttribute("type")]
		public MassType MassType
		{
			get { return _type; }
			set { _type = value; }
		}
	}
}
