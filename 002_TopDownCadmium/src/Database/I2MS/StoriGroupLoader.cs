/*
 * Binds a group id to a SQLiteI2msLoader so callers need not repeat it. The peak-count and
 * scan-range methods pass Id along. The ion load, remove and update methods forward the ions
 * without it, so the group comes from the ions themselves or from the parent loader.
 */
using System.Collections.Generic;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Transients;

namespace TopDown.Cadmium.Database.I2MS
{
    public class StoriGroupLoader
    {
        public StoriGroupLoader(SQLiteI2msLoader parentLoader, int id)
        {
            ParentLoader = parentLoader;
            Id = id;
        }

        public SQLiteI2msLoader ParentLoader { get; }
        public int Id { get; }

        public void LoadTotalTransientPeakCount(TransientInfo transient)
        {
            ParentLoader.LoadTotalTransientPeakCount(transient, Id);
        }

        public void LoadFilteredTransientPeakCount(TransientInfo transient)
        {
            ParentLoader.LoadFilteredTransientPeakCount(transient, Id);
        }

        public void LoadSingleIons(IReadOnlyCollection<ISingleIon> ions)
        {
            ParentLoader.LoadSingleIons(ions);
        }

        public void RemoveIons(IReadOnlyCollection<ISingleIon> ions)
        {
            ParentLoader.RemoveIons(ions);
        }

        public void UpdateIons(IReadOnlyCollection<ISingleIon> ions)
        {
            ParentLoader.UpdateIons(ions);
        }

        public void LoadScanInfoRanges(IEnumerable<IScanInfoRange> ranges)
        {
            ParentLoader.LoadStoriGroupScanInfoRanges(ranges, Id);
        }
    }
}
