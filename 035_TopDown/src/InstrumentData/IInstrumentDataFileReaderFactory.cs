/*
 * Creates instrument data file readers, and is itself disposable.
 */
using System;

namespace TopDown.InstrumentData
{
    public interface IInstrumentDataFileReaderFactory : IDisposable
    {
        IInstrumentDataFileReader GetFileReader();
    }
}
