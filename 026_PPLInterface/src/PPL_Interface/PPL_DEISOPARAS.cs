using System.Runtime.InteropServices;

namespace PPL_Interface
{
    /// <summary>
    /// Order runs from strictest to loosest, the reverse of PPL_CONF_LEVEL.
    /// </summary>
    public enum PPL_DEISO_CONF
    {
        PCT_99, PCT_95, PCT_68, PCT_50
    };

    /// <summary>
    /// Sequential layout passed by value; the int flags stand in for native integers, not bool.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PPL_DEISOPARAS
    {
        public float C;            // (mean) count of Carbon atoms/Da
        public float H;			// ditto Hydrogen
        public float N;			// ditto Nitrogen
        public float O;			// ditto Oxygen
        public float S;			// ditto Sulphur
        public float P;			// ditto Phosphate
        public int Zmin;		// min charge
	    public int Zmax;		// max charge
	    public int nIso;		// how many isotope peaks to consider at each charge
	    /// <summary>
	    /// method, doZcms, negIon and ppm are passed as integers straight to the library.
	    /// </summary>
	    public int method;
        public int doZcms;
	    public int negIon;
	    public int ppm;
	    public float massErr;	// mass error in ppm or amu
        public float bpLo;		// lowest baseband peak considered
        public float bpHi;		// highest band peak considered
        public PPL_DEISO_CONF conf;	// confidence level expressed as one of the enum values PCT_SSS where SSS is the f-PWR rejection limit
    };
}
