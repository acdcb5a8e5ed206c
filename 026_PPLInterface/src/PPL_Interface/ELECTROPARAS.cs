using System.Runtime.InteropServices;

namespace PPL_Interface
{
	/// <summary>
	/// Sequential float and int fields passed by value; their order and types must match the native
	/// struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ELECTROPARAS
	{
		public float dLo;		// Low end of observed mass/charge range
		public float dHi;		// High end of observed mass/charge range
		public float Mi;		// Isotopic mass
		public int MACLo;   // Max adduct count low end
		public int MACHi;     // Max adduct count high end
		public float OutLo;	    // Low end of output mass range
		public float OutHi;	    // High end of output mass range	
		public int Zmin;		// The lowest charge state to be used
		public int Zmax;		// The highest charge state to be used
	};
}
