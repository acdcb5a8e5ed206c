using System.Runtime.InteropServices;

namespace PPL_Interface
{
    /// <summary>
    /// Sequential layout with six floats; arrays and pointers of it go straight to native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PPL_PEAK_PARMS
    {
        // if you wonder why this is a struct and not a class, then it's because it
	    // is considerably more lightweight, and send in big numbers to Respect. 
        //
        // You're are rather better off creating a wrapper class around this
        // instead of using it directly in any event.
        //
	    // each peak shape consists of a left and right half, each the same as a half
	    // gaussian with the same exponent, until some fraction of the peak height is reached
	    // (given by the left or right width parameter) after which the shape changes to
	    // a hyperbolic shape defined by the *_shape parameter. Setting this to zero gives
	    // a square hyperbola, which is a very good approximation for ion peaks.
        #region properties
        public float left_width;		// as fraction of peak height
        public float left_shape;
        public float right_width;
        public float right_shape;
        /// <summary>
        /// A value of -1 is a sentinel rather than a position, so it must not be used as a real
        /// centre.
        /// </summary>
        public float centre;			// optional - a value of -1 means it will be calculated
        public float height;			// optional - a value of -1 means it will be calculated
        #endregion
    };
}
