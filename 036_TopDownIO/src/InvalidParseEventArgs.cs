/*
 * Carries a parse error message for an event, optionally with the protein isoform it concerns. The
 * message-only constructor leaves Isoform null.
 */
using System;
using TopDown.Proteomics;

namespace TopDown.IO;
public class InvalidParseEventArgs : EventArgs
{
    public InvalidParseEventArgs(string message)
    {
        Message = message;
    }

    public InvalidParseEventArgs(string message, IProteinIsoform isoform)
    {
        Isoform = isoform;
        Message = message;
    }

    public IProteinIsoform Isoform { get; }
    public string Message { get; }
}
