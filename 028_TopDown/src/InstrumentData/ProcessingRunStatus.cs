namespace TopDown.InstrumentData
{
    /// <summary>
    /// State of a processing run (stored as its number; 3 is a finished run)
    /// </summary>
    public enum ProcessingRunStatus
    {
        Created = 0,
        Running = 1,
        Failed = 2,
        Completed = 3
    }
}
