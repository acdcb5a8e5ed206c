using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// these types of ditributions do not have multiple precursors that are isolated at once.  The current grouping 
    /// algorithm is still applied after selecting pseudo ms1s by through the m/z input parameters.
    /// </summary>
    public class PrecursorGrouperNozzleSkimmer
    {
        /// <summary>
        /// Returns an empty collection for any input.
        /// </summary>
        public ICollection<Target> GetPrecursorGroups(int startScan, int endScan, double timeSpanInMin, double overlapRatio)
        {
            
            return new List<Target>();
        }
    }
}
