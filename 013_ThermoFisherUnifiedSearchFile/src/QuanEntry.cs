/*
 * Holds one fixed-size binary quantitation record: a value with its start and end intensity, time
 * and scan. The constructor zeroes every field, and only ConvertBuffer fills them from a byte
 * array. Size reports the record length, which matches the bytes ConvertBuffer reads.
 */
using System.IO;
using System.Text;

namespace ThermoFisher.UnifiedSearchFile
{
    public class QuanEntry
    {
        #region Constructors

        public QuanEntry()
        {
            this.QuanValue = 0.0;
            this.StartIntensity = 0.0f;
            this.EndIntensity = 0.0f;
            this.StartTime = 0.0f;
            this.EndTime = 0.0f;
            this.StartScan = 0;
            this.EndScan = 0;
        }

        #endregion

        #region Properties

        public float EndIntensity { get; private set; }
        public int EndScan { get; private set; }
        public float EndTime { get; private set; }
        public double QuanValue { get; private set; }
        public float StartIntensity { get; private set; }
        public int StartScan { get; private set; }
        public float StartTime { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads from offset 0 in fixed order as little-endian values: one 8-byte double, four
        /// 4-byte floats and two 4-byte ints, 32 bytes in all. A buffer shorter than that throws
        /// EndOfStreamException after the earlier fields are already set, and any bytes past 32 are
        /// ignored.
        /// </summary>
        public virtual void ConvertBuffer(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
            {
                this.QuanValue = reader.ReadDouble();
                this.StartIntensity = reader.ReadSingle();
                this.EndIntensity = reader.ReadSingle();
                this.StartTime = reader.ReadSingle();
                this.EndTime = reader.ReadSingle();
                this.StartScan = reader.ReadInt32();
                this.EndScan = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Constant 8 + 4×4 + 2×4 = 32, the bytes ConvertBuffer consumes.
        /// </summary>
        public int Size()
        {
            return 32;
        }

        #endregion
    }
}
