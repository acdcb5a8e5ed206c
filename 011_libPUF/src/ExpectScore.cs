/*
 * Scorer named expected whose score method returns the constant 2.0 for any input and ignores the
 * hit, hit list, search and instrument data.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	public class ExpectScore : libPUF.IScore
	{	
		#region IScore Members

		public string Name
		{
			get
			{
				return "expected";
			}
		}

		public double score(libPUF.IHit h, libPUF.HitList hl, libPUF.Search s, libPUF.InstrumentData id)
		{
			return 2.0;
		}

		#endregion

		private double calculate(libPUF.IHit h, libPUF.HitList hl, libPUF.Search s, libPUF.InstrumentData id)
		{
			return 0.0;
		}
		
	}
}
