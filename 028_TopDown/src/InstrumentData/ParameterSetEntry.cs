namespace TopDown.InstrumentData
{
    /// <summary>
    /// One key/value pair of a parameter set
    /// </summary>
    public class ParameterSetEntry
    {
        public virtual string Key { get; set; }

        public virtual string Value { get; set; }

        /// <summary>
        /// The value read as T, invariant culture (e.g. "0.9" as a double).
        /// </summary>
        public virtual T GetValue<T>()
        {
            return (T)System.Convert.ChangeType(Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
