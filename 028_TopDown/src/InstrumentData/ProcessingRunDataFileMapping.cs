namespace TopDown.InstrumentData
{
    /// <summary>
    /// A data file taken by a processing run, with the run's decoy sums for that file
    /// </summary>
    public class ProcessingRunDataFileMapping
    {
        public virtual int DataFileId { get; set; }

        public virtual ProcessingRun ProcessingRun { get; set; }

        public virtual DecoyAggregates DecoyAggregates { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ProcessingRunDataFileMapping other
                && other.DataFileId == DataFileId
                && (other.ProcessingRun?.Id ?? 0) == (ProcessingRun?.Id ?? 0);
        }

        public override int GetHashCode()
        {
            return DataFileId ^ (ProcessingRun?.Id ?? 0);
        }
    }
}
