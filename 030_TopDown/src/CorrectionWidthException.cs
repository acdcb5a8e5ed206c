/*
 * Exception whose Message is always a fixed text about a correction width being too wide for the
 * input array.
 */
using System;

#nullable enable

namespace TopDown;

public class CorrectionWidthException : Exception
{
    public override string Message => "correction width is too wide for the input array";
}
