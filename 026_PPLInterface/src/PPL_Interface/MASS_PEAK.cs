/*
 * Native-layout record filled, one per mass, by the zero-charge and mass retrieval calls.
 */
using System.Runtime.InteropServices;

namespace PPL_Interface
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MASS_PEAK
	{
		public float m;
		public float dm;
		public float i;
		public short z;
		public short nCu;
		public int no;
	};
}
