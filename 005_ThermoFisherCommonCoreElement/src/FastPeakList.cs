namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Takes centroids straight from normalized bins: every filled bin is one peak at its mean
    /// mass, in mass order.
    /// </summary>
    internal static class FastPeakList
    {
        /// <summary>
        /// binsFilled is the expected number of non-empty bins. It sizes the result, and the scan
        /// stops once that many peaks are found.
        /// </summary>
        public static SimulationResult[] CreateFastPeakList(FlaggedDataBuffer bins, int binsFilled)
        {
            var peaks = new SimulationResult[binsFilled];
            double[] masses = bins.Buffer.MassArray;
            double[] intensities = bins.Buffer.IntensityArray;
            int filled = 0;
            // Unflagged blocks are skipped whole, so only blocks that got data are read.
            for (int block = 0; block < bins.BufferGroup.Length && filled < binsFilled; block++)
            {
                if (!bins.BufferGroup[block])
                {
                    continue;
                }
                // The last block can be short: with Length 120 the blocks are 0..49, 50..99 and
                // 100..119.
                long end = System.Math.Min(bins.Length, (block + 1L) * FlaggedDataBuffer.BlockSize);
                for (long i = block * (long)FlaggedDataBuffer.BlockSize; i < end && filled < binsFilled; i++)
                {
                    if (intensities[i] != 0.0)
                    {
                        peaks[filled].Mass = masses[i];
                        peaks[filled++].Abundance = intensities[i];
                    }
                }
            }
            // When fewer non-zero bins turn up than expected, the array is shrunk to the peaks
            // found.
            if (filled < binsFilled)
            {
                System.Array.Resize(ref peaks, filled);
            }
            return peaks;
        }
    }
}
