using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// Scan metadata; all members except RetentionTime and ScanIndex can be set.
    /// </summary>
    public interface IScanInfo
    {
        DetectionType DetectionType { get; set; }
        
        double EndMz { get; set; }
        
        int Level { get; set; }
        
        /// <summary>
        /// Precursors are listed per scan, so one scan can hold several entries.
        /// </summary>
        ICollection<IScanPrecursor> Precursors { get; set; }
        
        double Resolution { get; set; }
        
        /// <summary>
        /// Corresponds to the minute in which the mass spec event took place
        /// </summary>
        double RetentionTime { get; }
        
        int ScanIndex { get; }
        
        ScanMode ScanMode { get; set; }
        
        double StartMz { get; set; }
    }
}
