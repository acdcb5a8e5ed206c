/*
 * A library exception type offering the three usual Exception constructors: no arguments, a
 * message, or a message with an inner exception.
 */
using System;

namespace TopDown
{
    public class TopDownException : Exception
    {
        public TopDownException() : base() { }

        public TopDownException(string message) : base(message) { }

        public TopDownException(string message, Exception innerException) : base(message, innerException) { }
    }
}
