/*
 * Exception type for spectrum-creation failures, internal to its assembly, with the usual
 * constructors plus the serialization constructor that the Serializable attribute needs to rebuild
 * an instance.
 */
using System;
using System.Runtime.Serialization;

namespace TopDown.Cadmium.SpectrumCreation
{
    [Serializable]
    internal class SpectrumCreationException : Exception
    {
        public SpectrumCreationException()
        {
        }

        public SpectrumCreationException(string message) : base(message)
        {
        }

        public SpectrumCreationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SpectrumCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
