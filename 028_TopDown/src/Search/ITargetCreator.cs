using System;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Makes the targets of a file. A creator that works in the background keeps the error that
    /// stopped it here.
    /// </summary>
    public interface ITargetCreator
    {
        Exception Exception { get; }
    }
}
