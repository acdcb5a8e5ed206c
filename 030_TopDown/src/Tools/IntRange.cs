namespace TopDown.Tools
{
    /// <summary>
    /// Range represented by two integers.
    /// </summary>
    public class IntRange
    {
        /// <summary>
        ///  The minimum value represented
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        ///  The maximum value represented
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="min">
        /// Minimum buffer value
        /// </param>
        /// <param name="max">
        /// Maximum buffer value
        /// </param>
        public IntRange(
            int min, 
            int max)
        {
            // Neither the constructor nor the setters check that Min <= Max. Both properties stay
            // mutable after construction, so callers must keep that order themselves.
            Min = min;
            Max = max;
        }
    }
}
