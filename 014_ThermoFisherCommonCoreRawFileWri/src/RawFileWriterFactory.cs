/*
 * Exposes a static entry point that returns a raw file writer for a named file by delegating to
 * the writer adapter.
 */
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader.Writers;

namespace ThermoFisher.CommonCore.RawFileWriter
{
    public static class RawFileWriterFactory
    {
        /// <summary>
        /// The renaming flag defaults to true and is forwarded unchanged.
        /// </summary>
        public static IRawFileWriter GetRawFileWriter(string fileName, bool permitRenaming = true)
        {
            return RawFileWriterAdapter.GetRawFileWriter(fileName, permitRenaming);
        }
    }
}
