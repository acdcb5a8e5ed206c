/*
 * Lists the scan modes; Unknown comes first, so it is the default value 0.
 */
namespace TopDown.InstrumentData
{
    public enum ScanMode
    {
        Unknown,
        Full,
        SIM
    }
}
