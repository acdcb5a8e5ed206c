using System;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// An instrument data file as the search and result files record it: who made it and when, its
    /// name, a description and where it lies.
    /// </summary>
    public interface IInstrumentDataFile
    {
        string Creator { get; }

        DateTime CreationDate { get; }

        string Name { get; }

        string Description { get; }

        string FilePath { get; }
    }
}
