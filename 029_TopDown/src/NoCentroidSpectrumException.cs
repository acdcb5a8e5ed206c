namespace TopDown
{
    /// <summary>
    /// Thrown when a centroid spectrum is asked for but the scan holds none.
    /// </summary>
    public class NoCentroidSpectrumException : TopDownException
    {
        public NoCentroidSpectrumException(int scanNumber) : base($"Scan {scanNumber} has no centroid spectrum.")
        {
            ScanNumber = scanNumber;
        }

        public int ScanNumber { get; }
    }
}
