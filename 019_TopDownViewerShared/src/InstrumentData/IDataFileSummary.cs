using System;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// What the viewer shows of a data file of the result file.
    /// </summary>
    public interface IDataFileSummary
    {
        int Id { get; }

        string Name { get; }

        string Description { get; }

        string FilePath { get; }

        DateTime CreationDate { get; }

        string Creator { get; }
    }
}
