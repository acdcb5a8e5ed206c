
/*
 * Describes one group of scans read from a file path, with its scan count and its offset, which is
 * the total number of scans in the groups added before it.
 */
namespace TopDown.Cadmium.Database.I2MS
{
    public class StoriGroup : IStoriGroup
    {
        public StoriGroup() { }
        public StoriGroup(string filePath, int scanCount, int offset)
        {
            FilePath = filePath;
            ScanCount = scanCount;
            Offset = offset;
        }

        public string FilePath { get; set; }
        public int ScanCount { get; set; }
        public int Offset { get; set; }
    }
}
