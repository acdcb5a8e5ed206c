using System.Collections.Generic;

namespace TopDown.IO.Mzml
{
    /// <summary>
    /// One dataProcessing of the mzML dataProcessingList: its id and processing methods, in order.
    /// </summary>
    public class DataProcessing
    {
        public DataProcessing(string id, ICollection<ProcessingMethod> processingMethods)
        {
            Id = id;
            ProcessingMethods = processingMethods;
        }

        public string Id { get; }

        public ICollection<ProcessingMethod> ProcessingMethods { get; }
    }
}
