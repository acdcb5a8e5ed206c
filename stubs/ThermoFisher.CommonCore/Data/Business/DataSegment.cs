// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One extended data block of a scan: a header word and its bytes.</summary>
    public class DataSegment : IDataSegment
    {
        public DataSegment(uint header, byte[] bytes)
        {
            Header = header;
            Bytes = bytes;
        }

        public uint Header { get; }
        public byte[] Bytes { get; }
    }
}
