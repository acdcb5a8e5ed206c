/*
 * Stores a target for one data file in the Target table and serves it back as ITargetWithSource.
 * Wrap always sets DataFileId. It copies m/z and precursor scan numbers only from an
 * ITargetWithSource; otherwise Mz stays 0 and the text stays null. Precursors and fragment sets
 * are marked Ignore and never stored.
 */
using SQLite;
using TopDown.Database;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.Dto
{
    [Table("Target")]
    internal class TargetDto : ITargetWithSource
    {
        public static TargetDto Wrap(ITarget target, int dataFileId)
        {
            var a = new TargetDto()
            {
                DataFileId = dataFileId,
            };

            if (target is ITargetWithSource targetWithSource)
            {
                a.Mz = targetWithSource.Mz;
                // Scan numbers are joined with commas, so 12, 15 and 20 become "12,15,20".
                a.PrecursorScanNumbersText = string.Join(',',targetWithSource.PrecursorScanNumbers);
            }

            return a;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int DataFileId { get; set; }
        public double Mz { get; set; }
        [Column("PrecursorScanNumbers")]
        public string? PrecursorScanNumbersText { get; set; }
        /// <summary>
        /// Rebuilt from the stored text as a new list on each read. Null text gives null, and empty
        /// entries between commas are skipped.
        /// </summary>
        [Ignore]
        public ICollection<int>? PrecursorScanNumbers => PrecursorScanNumbersText?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
        [Ignore]
        public IList<IInferredNeutralMass>? Precursors { get; set; }
        [Ignore]
        ICollection<IFragmentSet> ITarget.FragmentSets { get; }
        [Ignore]
        ICollection<IFragmentSetWithSource> ITargetWithSource.FragmentSets { get; }
        [Ignore]
        private ICollection<IFragmentSetWithSource> FragmentSets { get; set; }

        /// <summary>
        /// True only when Precursors is set and has items. A null list makes the comparison false.
        /// </summary>
        public bool HasPrecursor()
        {
            return Precursors?.Count > 0;
        }
    }
}
