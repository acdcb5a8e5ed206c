using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// A spectrum as the repository reads it back: its level, fragmentation and detection, and the
    /// scan headers it was built from. A new summary has no scan headers.
    /// </summary>
    public class SpectrumSummary : ISpectrumSummary
    {
        public SpectrumSummary()
        {
            ScanHeaders = new List<IScanHeaderSummary>();
        }

        public int Id { get; set; }

        public int Level { get; set; }

        public string FragmentationMethodId { get; set; }

        public DetectionType DetectionType { get; set; }

        public ICollection<IScanHeaderSummary> ScanHeaders { get; set; }
    }
}
