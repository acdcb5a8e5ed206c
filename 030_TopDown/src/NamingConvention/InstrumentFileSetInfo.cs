using System.Collections.Generic;
using System.IO;

namespace TopDown.NamingConvention
{
    /// <summary>
    /// The result of parsing a set of data file names. FileInfos and FileNameInfos are parallel
    /// lists in input order.
    /// </summary>
    public class InstrumentFileSetInfo
    {
        public InstrumentFileSetInfo()
        {
            FileInfos = new List<FileInfo>();
            FileNameInfos = new List<InstrumentFileNameInfo>();
        }

        /// <summary>
        /// The collection of mass spec data files used in the current analysis.
        /// </summary>
        public IList<FileInfo> FileInfos { get; set; }

        /// <summary>
        /// The collection of parsed names of the current analysis' mass spec data files.
        /// </summary>
        public IList<InstrumentFileNameInfo> FileNameInfos { get; set; }
        
        /// <summary>
        /// The headers of the variable fields of the data file names.
        /// </summary>
        public IList<InstrumentFileHeaderInfo> VariableFieldHeaders { get; set; }

        /// <summary>
        /// True only when at least one name field varies across the files.
        /// </summary>
        public bool HasVariableFields => VariableFieldHeaders != null;
    }
}
