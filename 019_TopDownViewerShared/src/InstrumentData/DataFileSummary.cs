/*
 * Settable implementation of IDataFileSummary, so loaders can fill each property while callers
 * read through the interface.
 */
using System;

namespace TopDown.InstrumentData
{
    public class DataFileSummary : IDataFileSummary
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        public DateTime CreationDate { get; set; }

        public string Creator { get; set; }
    }
}
