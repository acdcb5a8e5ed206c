/*
 * Four-float record filled by the contributing-peaks call, in native field order.
 */
using System.Runtime.InteropServices;

namespace PPL_Interface
{
    [StructLayout(LayoutKind.Sequential)]
    public struct XYZC
    {
        public float x;
        public float y;
        public float z;
        public float dy;
    }
}
