namespace TopDown.InstrumentData
{
    /// <summary>
    /// How far a data file of a project has been taken (stored as its number)
    /// </summary>
    public enum DataFileStatus
    {
        Raw = 0,
        Processing = 1,
        Processed = 2,
        Completed = 3,
        Failed = 4
    }
}
