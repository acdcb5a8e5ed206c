/*
 * Builds a ScanHeader row for one data file from an IScanInfo. It records retention time,
 * detection type, MS level and, for fragment scans, the precursor isolation window and
 * fragmentation settings. Wrap throws InvalidScanException when the scan has no retention time, so
 * the caller gets either a filled row or an exception. Only the first precursor of a scan is kept.
 */
using SQLite;
using TopDown.Database;
using TopDown.SpectralProcessing;

namespace TopDown.Dto
{
    [Table("ScanHeader")]
    internal class ScanHeaderDto
    {
        public static ScanHeaderDto Wrap(IScanInfo scanHeader, int dataFileId)
        {
            var dto = new ScanHeaderDto()
            {
                DataFileId = dataFileId,
                ScanNumber = scanHeader.ScanNumber
            };

            var retentionTime = scanHeader.RetentionTime;

            // The source retention time is nullable, but the RetentionTime column is a
            // non-nullable double, so a missing value stops the mapping.
            if (!retentionTime.HasValue)
                throw new InvalidScanException(scanHeader.ScanNumber, "Retention time is required.");

            dto.RetentionTime = retentionTime.Value;

            dto.DetectionType = scanHeader.DetectionType;
            dto.Level = scanHeader.Level;

            // Level 1 scans, and higher-level scans with no precursors, leave the fragmentation
            // fields unset. FragmentationMz stays 0, and the offsets, method id, energy and
            // reaction time stay null.
            if (scanHeader.Level > 1 && scanHeader.Precursors.Count > 0)
            {
                var precursor = scanHeader.Precursors.First();

                dto.FragmentationMz = precursor.TargetMz;
                dto.FragmentationMzLowerOffset = precursor.IsolationWindowLowerOffset;
                dto.FragmentationMzUpperOffset = precursor.IsolationWindowUpperOffset;
                dto.FragmentationMethodId = precursor.FragmentationMethodId;
                dto.FragmentationEnergy = precursor.CollisionEnergy;
                dto.FragmentationReactionTime = precursor.ReactionTime;
            }

            return dto;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int DataFileId { get; set; }
        /// <summary>
        /// The property is ScanNumber, but it is stored in the ScanIndex column.
        /// </summary>
        [Column("ScanIndex")]
        public int ScanNumber { get; set; }
        public double RetentionTime { get; set; }
        public DetectionType DetectionType { get; set; }
        public int Level { get; set; }
        public double FragmentationMz { get; set; }
        public double? FragmentationMzLowerOffset { get; set; }
        public double? FragmentationMzUpperOffset { get; set; }
        public string FragmentationMethodId { get; set; }
        public double? FragmentationEnergy { get; set; }
        public double? FragmentationReactionTime { get; set; }
    }
}
