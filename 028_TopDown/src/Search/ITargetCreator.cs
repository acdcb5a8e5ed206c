using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.InstrumentData;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Makes the targets of a file. A creator that works in the background keeps the error that
    /// stopped it here.
    /// </summary>
    public interface ITargetCreator
    {
        Exception Exception { get; }

        event EventHandler<TopDown.ProgressUpdatedEventArgs> ProgressUpdated;

        IEnumerable<Target> CreateTargets(IInstrumentDataFileReader dataFileReader, DataFile dataFile, CancellationToken cancellationToken);
    }
}
