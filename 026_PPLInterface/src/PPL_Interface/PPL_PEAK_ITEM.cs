/*
 * Per-peak record filled by native peak retrieval; the field order and sizes must match the native
 * layout.
 */
using System.Runtime.InteropServices;

namespace PPL_Interface
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PPL_PEAK_ITEM
    {
	    public float Position;
	    public float Intensity;
	    public float PosErr;
        public float IntErr;
	    public float RelInt;
        private float pwr;
    };
}
