namespace TopDown
{
    /// <summary>
    /// Helper class with specific event arguments to communicate the status along the TStatus generic type
    /// </summary>
    /// <typeparam name="TStatus"></typeparam>
    public class ProgressUpdatedEventArgs<TStatus>
        : ProgressUpdatedEventArgs
    {
        /// <summary>
        /// Constructor to use in event fires
        /// </summary>
        /// <param name="progress">How far did the process run (is expected to be in a range between 0 and total) </param>
        /// <param name="total"></param>
        /// <param name="status">Any generic status to be send when broadcasting</param>
        public ProgressUpdatedEventArgs(int progress, int total, TStatus status)
            : base(progress, total)
        {
            // Status is set once here and has a private setter, so handlers see the value given at
            // fire time and cannot change it.
            this.Status = status;
        }
        /// <summary>
        /// Generic status to be attached to the event fire
        /// </summary>
        public TStatus Status { get; private set; }
    }
}
