/*
 * Spectrum row describing a spectrum by MS level, fragmentation method id, detection type and
 * optional peak data type. ScanHeaderToSpectrum rows point to its Id.
 */
using SQLite;
using TopDown.Database;

namespace TopDown.Dto
{
    [Table("Spectrum")]
    internal class SpectrumDto
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Level { get; set; }
        public string FragmentationMethodId { get; set; }

        public DetectionType DetectionType { get; set; }
        public PeakDataType? PeakDataType { get; set; }
    }
}
