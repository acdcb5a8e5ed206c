/*
 * Exposes a data file and an instrument data file reader together as one result.
 */
using TopDown.InstrumentData;

namespace GenerateReportHT
{
    public interface IDataFileResult
    {
        DataFile DataFile { get; }
        IInstrumentDataFileReader FileReader { get; }
    }
}
