namespace TopDown
{
    /// <summary>
    /// Thrown when a profile spectrum is asked for but the scan holds none.
    /// </summary>
    public class NoProfileSpectrumException : TopDownException
    {
        public NoProfileSpectrumException(int scanNumber) : base($"Scan {scanNumber} has no profile spectrum.")
        {
            ScanNumber = scanNumber;
        }

        public int ScanNumber { get; }
    }
}
