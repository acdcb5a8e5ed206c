namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Bins of summed data with one flag per block of 50 bins that tells whether the block got
    /// any data. Until NormalizeBins runs, a bin's mass is the abundance-weighted mass sum;
    /// afterwards it is the mean mass.
    /// </summary>
    internal class FlaggedDataBuffer
    {
        public const int BlockSize = 50;

        public FlaggedDataBuffer(long length, bool useBufferPooling)
        {
            Length = length;
            Buffer = useBufferPooling ? ProfileBufferPool.Allocate((int)length) : new ProfileBuffer((int)length);
            BufferGroup = new bool[length / BlockSize + 1];
        }

        public ProfileBuffer Buffer { get; }

        public bool[] BufferGroup { get; }

        public long Length { get; }

        public bool Normalized { get; private set; }

        public void NormalizeBins()
        {
            double[] masses = Buffer.MassArray;
            double[] intensities = Buffer.IntensityArray;
            for (int block = 0; block < BufferGroup.Length; block++)
            {
                if (!BufferGroup[block])
                {
                    continue;
                }
                long end = System.Math.Min(Length, (block + 1L) * BlockSize);
                for (long i = block * (long)BlockSize; i < end; i++)
                {
                    if (intensities[i] != 0.0)
                    {
                        masses[i] /= intensities[i];
                    }
                }
            }
            Normalized = true;
        }
    }
}
