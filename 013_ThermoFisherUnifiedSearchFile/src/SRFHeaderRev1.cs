/*
 * Models a fixed-layout binary search-results header. The constructor sets numeric settings to
 * zero, both sort fields to -1 and Date to the current Unix time, and it allocates each text field
 * as a char array of fixed width. ConvertBuffer then overwrites every property from a byte buffer
 * in one fixed order. The protected _*Length fields set both the allocated widths and how many
 * characters ConvertBuffer reads for each text field, so they must match the stored layout. Text
 * fields keep their full width, including any padding, and nothing here trims them.
 */
using System;
using System.IO;
using System.Text;

namespace ThermoFisher.UnifiedSearchFile
{
    public class SRFHeaderRev1
    {
        /// <summary>
        /// These are fixed widths of the text fields in characters, and with ASCII decoding each
        /// character is one byte in the buffer. They are protected and not readonly, so a derived
        /// type can change them after the base constructor runs and before ConvertBuffer.
        /// </summary>
        protected int _codeLength;
        protected int _commentLength;
        protected int _emailLength;
        protected int _enzymeLength;
        /// <summary>
        /// All seven path fields, AnalysisFile through SearchLogFile, share _fileLength, so each
        /// takes 260 characters.
        /// </summary>
        protected int _fileLength;
        protected int _ionSeriesLength;
        protected int _instrumentLength;
        protected int _modificationsLength;
        protected int _operatorLength;
        protected int _residueLength;
        protected int _resultsFiltersLength;

        #region Constructors

        /// <summary>
        /// Seeds defaults so an instance can be used before ConvertBuffer, and ConvertBuffer
        /// replaces every value set here.
        /// </summary>
        public SRFHeaderRev1()
        {
            FragmentTolerance = 0f;
            FragmentToleranceLoRes = 0f;
            FragmentToleranceHiRes = 0f;
            IntensityThreshold = 0f;
            PeptideTolerance = 0f;
            PeptideToleranceLoRes = 0f;
            PeptideToleranceHiRes = 0f;
            PrecursorTolerance = 0f;
            PrecursorToleranceLoRes = 0f;
            PrecursorToleranceHiRes = 0f;
            SignalToNoise = 0f;
            LowMass = 0f;
            LowPi = 0f;
            HighMass = 0f;
            HighPi = 0f;
            QuanMassDifference = 0f;
            QuanMassTolerance = 0f;
            QuanThreshold = 0f;
            QuanTimeWindow = 0f;
            FilePosDtaLog = 0;
            FilePosOtherLog = 0;
            FilePosIndex = 0;
            FilePosSequestLog = 0;
            FilePosSequestParams = 0;
            Date = 0;
            Entries = 0;
            Version = 0;
            NumberOfParamsLines = 0;
            NumberOfSNPeaks = 0;
            TypeOfData = 0;
            GroupCount = 0;
            GroupScan = 0;
            IonCount = 0;
            FirstScan = 0;
            LastScan = 0;
            FragmentMassMode = 0;
            FragmentMassType = 0;
            ParentMassMode = 0;
            ParentMassType = 0;
            PrecursorMassMode = 0;
            QuanScanWindow = 0;
            QuanSmoothing = 0;
            QuanType = 0;
            // Both sort fields start at -1, unlike the other numeric defaults, which are 0.
            SortPeptide = -1;
            SortProtein = -1;
            // Convert.ToInt16(false) is 0. These flags are stored as shorts, matching the 2-byte
            // values ConvertBuffer reads for them.
            ProbabilityPresent = Convert.ToInt16(false);
            Reprocessed = Convert.ToInt16(false);
            UseZoomScanData = Convert.ToInt16(false);

            // Date becomes whole seconds since 1970-01-01 UTC. Ticks are 100 ns, so dividing the
            // tick difference by TicksPerSecond (10,000,000) truncates to seconds. For example,
            // 1970-01-01 00:01:30.5 UTC gives 905,000,000 ticks and a Date of 90, and that long
            // result is then cast to int.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tickDiff = epoch.Ticks;
            this.Date = (int)((DateTime.UtcNow.Ticks - tickDiff) / TimeSpan.TicksPerSecond);

            // These widths are assigned before the arrays below are allocated and before any
            // ConvertBuffer call, since both use them.
            _codeLength = 8;
            _commentLength = 128;
            _emailLength = 128;
            _enzymeLength = 256;
            _fileLength = 260;
            _ionSeriesLength = 256;
            _instrumentLength = 32;
            _modificationsLength = 256;
            _operatorLength = 64;
            _residueLength = 8;
            _resultsFiltersLength = 128;

            // Each new array starts filled with '\0' characters.
            Code = new char[_codeLength];
            Comment = new char[_commentLength];
            Email = new char[_emailLength];
            Enzyme = new char[_enzymeLength];
            IonSeries = new char[_ionSeriesLength];
            Instrument = new char[_instrumentLength];
            Modifications = new char[_modificationsLength];
            Operator = new char[_operatorLength];
            Residue = new char[_residueLength];
            ResultsFilters = new char[_resultsFiltersLength];
            AnalysisFile = new char[_fileLength];
            Database1 = new char[_fileLength];
            Database2 = new char[_fileLength];
            DtaLogFile = new char[_fileLength];
            OtherLogFile = new char[_fileLength];
            ParamsFile = new char[_fileLength];
            SearchLogFile = new char[_fileLength];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Text fields are raw fixed-width char arrays, not strings. The setters accept an array of
        /// any length, and ConvertBuffer replaces them with arrays read to the configured widths.
        /// </summary>
        public char[] AnalysisFile { get; set; }
        public char[] Code { get; set; }
        public char[] Comment { get; set; }
        public char[] Database1 { get; set; }
        public char[] Database2 { get; set; }
        /// <summary>
        /// Holds seconds since the Unix epoch when the constructor builds the instance, and
        /// ConvertBuffer replaces it with the stored 4-byte value.
        /// </summary>
        public int Date { get; set; }
        public char[] DtaLogFile { get; set; }
        public char[] Email { get; set; }
        public int Entries { get; set; }
        public char[] Enzyme { get; set; }
        public int FilePosDtaLog { get; set; }
        public int FilePosIndex { get; set; }
        public int FilePosOtherLog { get; set; }
        public int FilePosSequestLog { get; set; }
        public int FilePosSequestParams { get; set; }
        public int FirstScan { get; set; }
        public short FragmentMassMode { get; set; }
        public short FragmentMassType { get; set; }
        public float FragmentTolerance { get; set; }
        public float FragmentToleranceHiRes { get; set; }
        public float FragmentToleranceLoRes { get; set; }
        public int GroupCount { get; set; }
        public int GroupScan { get; set; }
        public float HighMass { get; set; }
        public float HighPi { get; set; }
        public char[] Instrument { get; set; }
        public float IntensityThreshold { get; set; }
        public int IonCount { get; set; }
        public char[] IonSeries { get; set; }
        public int LastScan { get; set; }
        public float LowMass { get; set; }
        public float LowPi { get; set; }
        public char[] Modifications { get; set; }
        public int NumberOfParamsLines { get; set; }
        public int NumberOfSNPeaks { get; set; }
        public char[] Operator { get; set; }
        public char[] OtherLogFile { get; set; }
        public char[] ParamsFile { get; set; }
        public short ParentMassMode { get; set; }
        public short ParentMassType { get; set; }
        public float PeptideTolerance { get; set; }
        public float PeptideToleranceHiRes { get; set; }
        public float PeptideToleranceLoRes { get; set; }
        public short PrecursorMassMode { get; set; }
        public float PrecursorTolerance { get; set; }
        public float PrecursorToleranceHiRes { get; set; }
        public float PrecursorToleranceLoRes { get; set; }
        public short ProbabilityPresent { get; set; }
        public float QuanMassDifference { get; set; }
        public float QuanMassTolerance { get; set; }
        public short QuanScanWindow { get; set; }
        public short QuanSmoothing { get; set; }
        public float QuanThreshold { get; set; }
        public float QuanTimeWindow { get; set; }
        public short QuanType { get; set; }
        public short Reprocessed { get; set; }
        public char[] Residue { get; set; }
        public char[] ResultsFilters { get; set; }
        public char[] SearchLogFile { get; set; }
        public float SignalToNoise { get; set; }
        public short SortPeptide { get; set; }
        public short SortProtein { get; set; }
        public int TypeOfData { get; set; }
        public short UseZoomScanData { get; set; }
        public int Version { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the whole header in sequence from offset 0, little-endian: 19 floats (76 bytes),
        /// 16 ints (64 bytes) and 13 shorts (26 bytes), then ten text fields and seven
        /// 260-character path fields. The order of these reads is the layout, so moving any line
        /// shifts every later field. A buffer too short for a numeric read throws
        /// EndOfStreamException, with the earlier properties already overwritten.
        /// </summary>
        public virtual void ConvertBuffer(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
            {
                this.FragmentTolerance = reader.ReadSingle();
                this.FragmentToleranceLoRes = reader.ReadSingle();
                this.FragmentToleranceHiRes = reader.ReadSingle();
                this.IntensityThreshold = reader.ReadSingle();
                this.PeptideTolerance = reader.ReadSingle();
                this.PeptideToleranceLoRes = reader.ReadSingle();
                this.PeptideToleranceHiRes = reader.ReadSingle();
                this.PrecursorTolerance = reader.ReadSingle();
                this.PrecursorToleranceLoRes = reader.ReadSingle();
                this.PrecursorToleranceHiRes = reader.ReadSingle();
                this.SignalToNoise = reader.ReadSingle();
                this.LowMass = reader.ReadSingle();
                this.LowPi = reader.ReadSingle();
                this.HighMass = reader.ReadSingle();
                this.HighPi = reader.ReadSingle();
                this.QuanMassDifference = reader.ReadSingle();
                this.QuanMassTolerance = reader.ReadSingle();
                this.QuanThreshold = reader.ReadSingle();
                this.QuanTimeWindow = reader.ReadSingle();
                this.FilePosDtaLog = reader.ReadInt32();
                this.FilePosOtherLog = reader.ReadInt32();
                this.FilePosIndex = reader.ReadInt32();
                this.FilePosSequestLog = reader.ReadInt32();
                this.FilePosSequestParams = reader.ReadInt32();
                // Version and Date sit between the file positions and Entries, not at the start,
                // so this order must be kept.
                this.Version = reader.ReadInt32();
                this.Date = reader.ReadInt32();
                this.Entries = reader.ReadInt32();
                this.NumberOfParamsLines = reader.ReadInt32();
                this.NumberOfSNPeaks = reader.ReadInt32();
                this.TypeOfData = reader.ReadInt32();
                this.GroupCount = reader.ReadInt32();
                this.GroupScan = reader.ReadInt32();
                this.IonCount = reader.ReadInt32();
                this.FirstScan = reader.ReadInt32();
                this.LastScan = reader.ReadInt32();
                this.FragmentMassMode = reader.ReadInt16();
                this.FragmentMassType = reader.ReadInt16();
                this.ParentMassMode = reader.ReadInt16();
                this.ParentMassType = reader.ReadInt16();
                this.PrecursorMassMode = reader.ReadInt16();
                this.QuanScanWindow = reader.ReadInt16();
                this.QuanSmoothing = reader.ReadInt16();
                this.QuanType = reader.ReadInt16();
                this.SortPeptide = reader.ReadInt16();
                this.SortProtein = reader.ReadInt16();
                this.ProbabilityPresent = reader.ReadInt16();
                this.Reprocessed = reader.ReadInt16();
                this.UseZoomScanData = reader.ReadInt16();
                // If the buffer ends, ReadChars returns fewer characters than asked for, so a
                // short buffer can leave a text field shorter than its width instead of throwing.
                this.Code = reader.ReadChars(_codeLength);
                this.Comment = reader.ReadChars(_commentLength);
                this.Email = reader.ReadChars(_emailLength);
                this.Enzyme = reader.ReadChars(_enzymeLength);
                this.IonSeries = reader.ReadChars(_ionSeriesLength);
                this.Instrument = reader.ReadChars(_instrumentLength);
                this.Modifications = reader.ReadChars(_modificationsLength);
                this.Operator = reader.ReadChars(_operatorLength);
                this.Residue = reader.ReadChars(_residueLength);
                this.ResultsFilters = reader.ReadChars(_resultsFiltersLength);
                // Every path field reads the same _fileLength width.
                this.AnalysisFile = reader.ReadChars(_fileLength);
                this.Database1 = reader.ReadChars(_fileLength);
                this.Database2 = reader.ReadChars(_fileLength);
                this.DtaLogFile = reader.ReadChars(_fileLength);
                this.OtherLogFile = reader.ReadChars(_fileLength);
                this.ParamsFile = reader.ReadChars(_fileLength);
                this.SearchLogFile = reader.ReadChars(_fileLength);
            }
        }

        /// <summary>
        /// Returns a constant byte count that is not computed from the _*Length fields, so changing
        /// a width does not change it. It is virtual, so a derived type can report its own size.
        /// </summary>
        public virtual int Size()
        {
            return 3252;
        }

        #endregion
    }
}
