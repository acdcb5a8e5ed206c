/*
 * Pairs one distinct value of a custom file-name field with the data files whose names carry that
 * value.
 */
using System.Collections.Generic;
using System.IO;

namespace TopDown.NamingConvention
{
    public class InstrumentFileHeaderValueInfo
    {
        public InstrumentFileHeaderValueInfo(string value, ICollection<FileInfo> dataFileMappings)
        {
            Value = value;
            DataFileMappings = dataFileMappings;
        }

        public string Value { get; }
        public ICollection<FileInfo> DataFileMappings { get; }
    }
}
