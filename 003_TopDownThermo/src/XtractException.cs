using System;

namespace TopDown.Thermo
{
    /// <summary>
    /// Used for <see cref="Xtract"/> for error cases that may be unique to this package.
    /// i.e. the inability of <see cref="Xtract"/> to deconvolute.
    /// </summary>
    public class XtractException
        : TopDownException
    {
        public XtractException()
        { }

        public XtractException(string message)
            : base(message)
        { }

        public XtractException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
