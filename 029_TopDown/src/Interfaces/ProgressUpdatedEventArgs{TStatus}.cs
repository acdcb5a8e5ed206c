/*
 * Adds a typed status, set only at construction, to a progress count and total.
 */
namespace TopDown.Interfaces
{
    public class ProgressUpdatedEventArgs<TStatus> : ProgressUpdatedEventArgs
    {
        public ProgressUpdatedEventArgs(int progress, int total, TStatus status) : base(progress, total)
        {
            Status = status;
        }

        public TStatus Status { get; private set; }

    }
}
