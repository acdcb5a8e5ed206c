using System;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Tells which error made an entry unusable.
    /// </summary>
    public class InvalidEntryArgs : EventArgs
    {
        public InvalidEntryArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
