using System;

namespace TopDown.Proteomics
{
    /// <summary>
    /// Reports an entry that could not be read; Exception says why and may be null.
    /// </summary>
    public class InvalidProteinEntryArgs : EventArgs
    {
        public InvalidProteinEntryArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
