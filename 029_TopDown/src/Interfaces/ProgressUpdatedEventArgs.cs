/*
 * Event data for progress reports: an optional message, plus a progress count and total that only
 * the constructors set.
 */
using System;

namespace TopDown.Interfaces
{
    public class ProgressUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Progress and Total stay zero with this constructor.
        /// </summary>
        public ProgressUpdatedEventArgs(string message)
        {
            Message = message;
        }

        public ProgressUpdatedEventArgs(int progress, int total)
        {
            Progress = progress;
            Total = total;
        }

        public ProgressUpdatedEventArgs(string message, int progress, int total): this(progress, total)
        {
            Message = message;
        }

        public string Message { get; set; }
        public int Progress { get; private set; }
        public int Total { get; private set; }
    }
}
