/*
 * Exception the STORI byte providers throw when an input lacks usable STORI or CDMS data.
 */
namespace TopDown.Cadmium.Transients
{
    using System;

    [Serializable]
    public class StoriBytesProviderException : Exception
    {
        public StoriBytesProviderException(string message) : base(message)
        {

        }

        public StoriBytesProviderException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
