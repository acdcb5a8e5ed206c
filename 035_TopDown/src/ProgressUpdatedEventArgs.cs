/*
 * Event data for a progress report that holds a message, a completed count and a total; each
 * constructor fills only its own values.
 */
using System;

namespace TopDown {
    public class ProgressUpdatedEventArgs : EventArgs {
        /// <summary>
        /// With only a message, Progress and Total stay 0.
        /// </summary>
        public ProgressUpdatedEventArgs(string message) {
            this.Message = message;
        }

        public ProgressUpdatedEventArgs(int progress, int total) {
            this.Progress = progress; 
            this.Total = total;
        }

        /// <summary>
        /// Runs the count constructor first, then sets the message.
        /// </summary>
        public ProgressUpdatedEventArgs(string message, int progress, int total) : this(progress, total) {
            this.Message = message;
        }
        public string Message { get; private set; }
        public int Progress { get; private set; }
        public int Total { get; private set; }
    }
}
