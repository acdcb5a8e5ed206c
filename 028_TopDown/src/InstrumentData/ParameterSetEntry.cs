namespace TopDown.InstrumentData
{
    /// <summary>
    /// One key/value pair of a parameter set
    /// </summary>
    public class ParameterSetEntry
    {
        public virtual string Key { get; set; }

        public virtual string Value { get; set; }
    }
}
