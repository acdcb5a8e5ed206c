// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Makes thread managers: each accessor is an independent reader of the same file.</summary>
    public static class RawFileReaderFactory
    {
        public static IRawFileThreadManager CreateThreadManager(string fileName)
        {
            return new ThreadManager(fileName);
        }

        private class ThreadManager : IRawFileThreadManager
        {
            private readonly string _fileName;
            private readonly List<IRawDataExtended> _accessors = new List<IRawDataExtended>();

            public ThreadManager(string fileName)
            {
                _fileName = fileName;
            }

            public IRawDataExtended CreateThreadAccessor()
            {
                var accessor = RawFileReaderAdapter.FileFactory(_fileName);
                lock (_accessors)
                {
                    _accessors.Add(accessor);
                }
                return accessor;
            }

            public void Dispose()
            {
                lock (_accessors)
                {
                    foreach (var a in _accessors) a.Dispose();
                    _accessors.Clear();
                }
            }
        }
    }
}
