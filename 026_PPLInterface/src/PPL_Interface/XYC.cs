/*
 * Point record filled by the evidence-peak call; its layout must follow the native field order.
 */
using System.Runtime.InteropServices;


namespace PPL_Interface
{
    [StructLayout(LayoutKind.Sequential)]
    public struct XYC
    {
        public float x;
        public float y;
        public float dy;
    }
}
