/*
 * Reads, writes or appends an SRF result file and moves search records between the file and Dta
 * and Out objects. The file starts with an Int32 version and an Int32 CRC value, followed by a
 * version-dependent header. Dta and Out records are found through FileIndexEntry offsets stored at
 * Header.FilePosIndex, and parameter text starts at Header.FilePosSequestParams. Writing needs
 * NumberOfEntries first, then WriteDta and WriteOut for each entry, then WriteParams, and finally
 * WriteFileHeader to rewrite the header and place the index at the end. Every reader and writer
 * shares one FileStream and its position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ThermoFisher.UnifiedSearchFile
{
    public class UnifiedFile
    {
        #region Constants

        /// <summary>
        /// This is the highest version ReadFileHeader accepts and the version stamped on newly
        /// written files.
        /// </summary>
        private const int FileVersion = 5;

        #endregion

        #region Fields

        /// <summary>
        /// Fixed for the object's life; FileOpen branches on it, and NoFileMode opens nothing.
        /// </summary>
        private readonly SRFFileMode _fileMode;
        private FileStream _fileStream;
        /// <summary>
        /// Read from the file's second Int32 and written back unchanged by WriteFileHeader; a new
        /// file gets 0.
        /// </summary>
        private int _crcValue;
        /// <summary>
        /// _srfReader and _srfWriter both wrap _fileStream, so a seek through one moves the other.
        /// </summary>
        private BinaryReader _srfReader;
        private BinaryWriter _srfWriter;

        #endregion

        #region Constructors

        /// <summary>
        /// The file is opened before the constructor returns. When opening succeeds in read or
        /// append mode, the version, CRC, header and index are already loaded.
        /// </summary>
        public UnifiedFile(string filename, SRFFileMode fileMode)
        {
            FileIndex = new List<FileIndexEntry>();
            ParamsFile = new List<string>();
            _fileMode = fileMode;

            SRFFilename = filename;
            _fileStream = null;
            _srfReader = null;
            _srfWriter = null;
            FilePosition = 0;
            _crcValue = 0;
            Version = 0;

            // ReadFileHeader later replaces or fills this empty header in read and append mode.
            Header = new SRFHeader();
            FileOpen();
        }

        #endregion

        #region "Properties"

        public List<FileIndexEntry> FileIndex { get; set; }

        /// <summary>
        /// WriteDta stores this as the new record's offset, so it must equal the stream position
        /// when WriteDta starts. WriteDta, WriteOut and WriteFileHeader each update it.
        /// </summary>
        public long FilePosition { get; set; }

        public SRFHeader Header { get; set; }

        /// <summary>
        /// ReadParameters appends to this list, and both WriteParams overloads write it out.
        /// </summary>
        public List<string> ParamsFile { get; set; }

        public string SRFFilename { get; set; }

        public int Version { get; set; }

        #endregion

        #region "Public Functions"

        /// <summary>
        /// Returns true when any entry differs, not when the files are equal, and report receives a
        /// per-entry log plus totals. Entries are paired by index up to this file's Header.Entries,
        /// so extra entries in otherFile are never read. If only dta2 is null, setting its
        /// CompareLevel throws. The catch then logs a problem and counts a difference, because the
        /// two are not the same reference; two nulls are not counted.
        /// </summary>
        public bool Compare(UnifiedFile otherFile, CompareInformation compareInformation, out string report)
        {
            bool notEqual = false;
            report = string.Empty;
            report = report +
                     (string.Format("SRF File 1 = {0} with {1} entries\n", SRFFilename, Header.Entries));
            report = report +
                     (string.Format("SRF File 2 = {0} with {1} entries\n", otherFile.SRFFilename, otherFile.Header.Entries));
            report = report +
                     ("\n");

            int entryCount = Header.Entries;
            int dtaCount = 0, outCount = 0;
            for (int i = 0; i < entryCount; i++)
            {
                var dta1 = ReadDta(i);
                Dta dta2 = otherFile.ReadDta(i);
                try
                {
                    report = report +
                             (string.Format("Entry {0}, Scan range {1} - {2}, charge = {3}:\n", i + 1,
                                                                                                dta1.ScanNumber1,
                                                                                                dta1.ScanNumber2,
                                                                                                dta1.Charge));

                    dta1.CompareLevel = compareInformation;
                    dta2.CompareLevel = compareInformation;
                    if (dta1 != dta2)
                    {
                        report = report +
                                 ("\tThe Dta objects are different\n");
                        report = report +
                                 (dta1.Header.Compare(dta2.Header));
                        notEqual = true;
                    }
                    else
                    {
                        report = report +
                                 ("\tThe Dta objects are equal\n");
                        // dtaCount and outCount count equal entries only, for the final totals
                        // line.
                        dtaCount++;
                    }
                }
                catch (NullReferenceException)
                {
                    // one or both of the dta pointers were probably not loaded
                    report = report +
                             ("\tProblem accessing either one or both of the Dta objects\n");
                    if (!ReferenceEquals(dta1, dta2))
                        notEqual = true;
                }

                var out1 = ReadOut(i);
                Out out2 = otherFile.ReadOut(i);

                try
                {
                    out1.CompareLevel = compareInformation;
                    out2.CompareLevel = compareInformation;
                    if (out1 != out2)
                    {
                        report = report +
                                 ("\tThe Out objects are different\n");
                        report = report +
                                 (out1.Header.Compare(out2.Header));
                        notEqual = true;

                    }
                    else
                    {
                        report = report +
                                 ("\tThe Out objects are equal\n");
                        outCount++;
                    }
                }
                catch (NullReferenceException)
                {
                    // one or both of the out pointers were probably not loaded
                    report = report +
                             ("\tProblem accessing either one or both of the Out objects\n");
                    if (!ReferenceEquals(out1, out2))
                        notEqual = true;
                }
            }

            report = report +
                     ("\n");
            report = report +
                     (string.Format("Entries count = {0},  Equal Dta = {1}  Equal Out = {2}\n", entryCount, dtaCount, outCount));

            return notEqual;
        }

        /// <summary>
        /// Nothing is reset here, so later reads or writes through this object reach closed
        /// streams.
        /// </summary>
        public void FileClose()
        {
            // close the streams before the file
            if (_srfReader != null)
                _srfReader.Close();
            if (_srfWriter != null)
                _srfWriter.Close();
            if (_fileStream != null)
                _fileStream.Close();
        }

        /// <summary>
        /// Returns false when the FileStream cannot be created. In read and append mode the version
        /// and CRC must be read first, because ReadFileHeader continues from the position they
        /// leave.
        /// </summary>
        public bool FileOpen()
        {
            if (_fileMode == SRFFileMode.ReadFileMode)
            {
                // check to see if the file exists
                if (File.Exists(SRFFilename))
                {
                    try
                    {
                        _fileStream = new FileStream(SRFFilename, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    if (_fileStream == null)
                    {
                        return false;
                    }

                    _srfReader = new BinaryReader(_fileStream, Encoding.ASCII);
                    // read the file version
                    Version = _srfReader.ReadInt32();
                    // read the file crc value
                    _crcValue = _srfReader.ReadInt32();
                    // ReadFileHeader must come before ReadIndexes, which relies on the header's
                    // index offset and entry count.
                    ReadFileHeader();
                    ReadIndexes();
                }
            }
            else if (_fileMode == SRFFileMode.WriteFileMode)
            {
                try
                {
                    // FileMode.Create truncates any existing file of that name.
                    _fileStream = new FileStream(SRFFilename, FileMode.Create, FileAccess.Write);
                }
                catch (Exception)
                {
                    return false;
                }
                if (_fileStream == null)
                {
                    return false;
                }
                _srfWriter = new BinaryWriter(_fileStream, Encoding.ASCII);

                Version = FileVersion;
                _crcValue = 0;

                // set the date to now
                var ts = DateTime.UtcNow - (new DateTime(1970, 1, 1));
                // This counts seconds since the Unix epoch, truncated to int; a moment exactly one
                // day after the epoch gives 86400.
                Header.Date = (int)ts.TotalSeconds;
                // Writes a placeholder header so records can follow it; a count of 0 leaves
                // Header.Entries unchanged.
                WriteFileHeader(0);
            }
            else if (_fileMode == SRFFileMode.AppendFileMode)
            {
                // append the information to the end of the file
                try
                {
                    // The file is opened read/write without truncation so the existing header and
                    // index can be loaded first.
                    _fileStream = new FileStream(SRFFilename, FileMode.Open, FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    return false;
                }
                if (_fileStream == null)
                {
                    return false;
                }
                _srfReader = new BinaryReader(_fileStream, Encoding.ASCII);
                Version = _srfReader.ReadInt32();
                _crcValue = _srfReader.ReadInt32();

                _srfWriter = new BinaryWriter(_fileStream);
                ReadFileHeader();
                ReadIndexes();

                //search for the end of the file
                var num = _fileStream.Length;
                // Finds the lowest Out offset, starting from the file length. Example: with length
                // 9000 and Out offsets 5000 and 3000, num ends at 3000, so later writes start
                // there and overwrite from that point. Any entry with OutPos 0 makes num 0, and
                // then no seek happens.
                for (int count = FileIndex.Count - 1; count >= 0; count--)
                {
                    if (FileIndex[count].OutPos < num)
                        num = FileIndex[count].OutPos;
                }

                if (num > 0)
                    _srfReader.BaseStream.Seek(num, SeekOrigin.Begin);

                // Zero makes the next WriteFileHeader place the index at the current end of the
                // file.
                Header.FilePosIndex = 0;
            }
            return true;
        }

        /// <summary>
        /// Adds count blank index entries after any already held, giving WriteDta and WriteOut
        /// slots to fill, so it must be called before writing records. Example: in write mode,
        /// NumberOfEntries(3) creates slots 0 to 2.
        /// </summary>
        public void NumberOfEntries(int count)
        {
            Header.Entries = count;

            // add more entries to the index file incase we need to update this file
            for (int i = 0; i < count; i++)
            {
                var oIndex = new FileIndexEntry();
                FileIndex.Add(oIndex);
            }
        }

        /// <summary>
        /// Returns null in several cases: an index outside both Header.Entries and FileIndex, an
        /// unwritten slot, or a failed seek or record read. The record body is read by Dta in the
        /// file's version format, while charge and scan numbers come from the index entry.
        /// </summary>
        public Dta ReadDta(int count)
        {
            if (count < 0 || count >= Header.Entries)
            {
                // check to see if we have a valid dta count
                if(count < 0 || count >= FileIndex.Count)
                    return null;
            }

            if (FileIndex == null)
            {
                return null;
            }
            // A real record can never start at offset 0, because the version, CRC and header
            // occupy the start of the file.
            long pos = FileIndex[count].DtaPos;
            if (pos == 0)  // this being zero indicates that the dta information has not been loaded
            {
                return null;
            }

            try
            {
                _srfReader.BaseStream.Seek(pos, SeekOrigin.Begin);
            }
            catch (IOException)
            {
                Console.WriteLine("Unable to access the requested location in the file");
                return null;
            }

            if (_srfReader.BaseStream.Position != pos)
            {
                return null;
            }

            var dta = new Dta(Version);
            if (dta.ReadDta(_srfReader) == false)
            {
                return null;
            }

            dta.Charge = FileIndex[count].Charge;
            dta.ScanNumber1 = FileIndex[count].ScanNum1;
            dta.ScanNumber2 = FileIndex[count].ScanNum2;

            return dta;
        }

        /// <summary>
        /// Reads from the current stream position, so it must run right after the version and CRC
        /// are read. Versions up to 2 use the revision-1 layout, whose fields are copied into the
        /// existing Header. Versions 3 to FileVersion replace Header with the new object. Any other
        /// version, such as 6, returns false and leaves Header unchanged, and a short read also
        /// returns false.
        /// </summary>
        public bool ReadFileHeader()
        {
            if (Version <= 2)
            {
                // create the old header object
                var oHeader = new SRFHeaderRev1();
                int headerSize = oHeader.Size();
                var buffer = new byte[headerSize];
                int bytesRead = _srfReader.Read(buffer, 0, headerSize);
                if (bytesRead != headerSize)
                {
                    return false;
                }
                oHeader.ConvertBuffer(buffer);

                Header.Copy(oHeader);
            }
            else if (Version >= 3 && Version <= FileVersion)
            {
                // create the new header object
                var oHeader = new SRFHeader();
                int headerSize = oHeader.Size();
                var buffer = new byte[headerSize];
                int bytesRead = _srfReader.Read(buffer, 0, headerSize);
                if (bytesRead != headerSize)
                {
                    return false;
                }
                oHeader.ConvertBuffer(buffer);

                Header = oHeader;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like ReadDta for the Out record, then follows a positive DuplicatesPos to load the
        /// protein list WriteOut stored there. If that seek lands elsewhere, the Out is returned
        /// without duplicates. An IOException during that seek discards the whole result.
        /// </summary>
        public Out ReadOut(int count)
        {
            if (count < 0 || count >= Header.Entries)
            {
                // check to see if we have a valid dta count
                if (count < 0 || count >= FileIndex.Count)
                    return null;
            }

            if (FileIndex == null)
            {
                return null;
            }
            long pos = FileIndex[count].OutPos;
            if (pos == 0)// this being zero indicates that the out information has not been loaded
            {
                return null;
            }

            try
            {
                _srfReader.BaseStream.Seek(pos, SeekOrigin.Begin);
            }
            catch (IOException)
            {
                Console.WriteLine("Unable to access the requested location in the file");
                return null;
            }
            if (_srfReader.BaseStream.Position != pos)
            {
                return null;
            }

            var outData = new Out(Version);
            if (outData.ReadOut(_srfReader) == false)
            {
                return null;
            }

            // read the duplicates information (if present)
            if (FileIndex[count].DuplicatesPos > 0)
            {
                pos = FileIndex[count].DuplicatesPos;

                try
                {
                    _srfReader.BaseStream.Seek(pos, SeekOrigin.Begin);
                }
                catch (IOException)
                {
                    Console.WriteLine("Unable to access the requested location in the file");
                    return null;
                }
                if (_srfReader.BaseStream.Position == pos)
                {
                    outData.ReadDuplicates(_srfReader);
                }
            }
            outData.Charge = FileIndex[count].Charge;
            outData.ScanNumber1 = FileIndex[count].ScanNum1;
            outData.ScanNumber2 = FileIndex[count].ScanNum2;
            return outData;
        }

        /// <summary>
        /// Appends Header.NumberOfParamsLines lines to ParamsFile, so calling it twice duplicates
        /// them, and returns false when either header value is 0. The StreamReader is not disposed,
        /// because disposing it would close _fileStream. ReadLine returns null past the end of the
        /// file, and those nulls are added as they are.
        /// </summary>
        public bool ReadParameters()
        {
            if (Header.FilePosSequestParams == 0 || Header.NumberOfParamsLines == 0)
            {
                return false;
            }

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(_fileStream, Encoding.ASCII);
            }
            catch (IOException)
            {
                Console.WriteLine("A problem has occured with the file {0}", SRFFilename);
                return false;
            }

            try
            {
                // Seeking the base stream works here because the new reader has not buffered
                // anything yet.
                reader.BaseStream.Seek(Header.FilePosSequestParams, SeekOrigin.Begin);
            }
            catch (IOException)
            {
                Console.WriteLine("Unable to access the requested location in the file");
                return false;
            }

            if (reader.BaseStream.Position != Header.FilePosSequestParams)
            {
                return false;
            }

            for (int i = 0; i < Header.NumberOfParamsLines; i++)
            {
                string oString = reader.ReadLine();
                ParamsFile.Add(oString);
            }
            return true;

        }

        /// <summary>
        /// Appends a Dta record at the stream's current position: the header bytes first, then each
        /// peak's mass and intensity. The offset stored in the index comes from FilePosition, not
        /// the stream, and FilePosition is advanced afterwards for the next record. The slot must
        /// already exist through NumberOfEntries.
        /// </summary>
        public bool WriteDta(int dtaNumber, int firstScan, int lastScan, DtaHeader header, List<DtaPeak> listPeaks)
        {
            if (dtaNumber < 0 || dtaNumber > Header.Entries)
            {
                return false;
            }
            if (FileIndex == null)
            {
                return false;
            }

            // write the dta header
            var outBuffer = new byte[header.Size()];
            header.WriteBuffer(outBuffer);

            _srfWriter.Write(outBuffer);

            // write the peak entries to the file
            foreach (var peak in listPeaks)
            {
                _srfWriter.Write(peak.Mass);
                _srfWriter.Write(peak.Intensity);
            }

            // write the position of the dta with the file
            FileIndex[dtaNumber].DtaPos = (int)FilePosition;

            // ReadDta takes charge and scan numbers back from the index, not from the record.
            FileIndex[dtaNumber].Charge = header.Charge;
            FileIndex[dtaNumber].ScanNum1 = firstScan;
            FileIndex[dtaNumber].ScanNum2 = lastScan;

            // update the file position so that we can write at the correct location on the next call
            FilePosition = _fileStream.Position;
            return true;
        }

        /// <summary>
        /// Rewrites the version, CRC and header at offset 0, then writes the index. When
        /// FilePosIndex is 0, the index goes at the current end of the file; a finished 12000-byte
        /// file, for example, gets FilePosIndex 12000. On a fresh file that end is offset 0, so
        /// FilePosIndex stays 0 and no index is written. FilePosition is left just after the
        /// header.
        /// </summary>
        public bool WriteFileHeader()
        {
            // write the header
            _fileStream.Flush();

            if (Header.FilePosIndex == 0)
            {
                // the index is at the end of the file move to the end of the file
                try
                {
                    _fileStream.Seek(0, SeekOrigin.End);
                }
                catch (IOException)
                {
                    Console.WriteLine("Unable to access the requested location in the file");
                    return false;
                }
                Header.FilePosIndex = (int)_fileStream.Position;
            }

            // move to the header location
            try
            {
                _fileStream.Seek(0, SeekOrigin.Begin);
            }
            catch (IOException)
            {
                Console.WriteLine("Unable to access the requested location in the file");
                return false;
            }

            // write the file version information
            _srfWriter.Write(Version);
            _srfWriter.Write(_crcValue);

            // write the header
            var buffer = new byte[Header.Size()];
            // A Version of 0 is replaced by the file's version before the header is serialized.
            if (Header.Version == 0)
            {
                // if the data has come from an old file merge the versions
                Header.Version = Version;
            }

            Header.WriteBuffer(buffer);
            _srfWriter.Write(buffer);

            // save the current file position
            FilePosition = _fileStream.Position;
            // flush the header
            _fileStream.Flush();

            // write the index at the appropriate position
            if (Header.FilePosIndex > 0)
            {
                // Entries are written in FileIndex order, the order in which ReadIndexes reads
                // them back.
                if (FileIndex != null && FileIndex.Count > 0)
                {
                    try
                    {
                        _fileStream.Seek(Header.FilePosIndex, SeekOrigin.Begin);
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("Unable to access the requested location in the file");
                        return false;
                    }

                    foreach (var index in FileIndex)
                    {
                        _srfWriter.Write(index.DtaPos);
                        _srfWriter.Write(index.OutPos);
                        _srfWriter.Write(index.DuplicatesPos);
                        _srfWriter.Write(index.ScanNum1);
                        _srfWriter.Write(index.ScanNum2);
                        _srfWriter.Write(index.Charge);
                    }
                }
            }

            _fileStream.Flush();
            return true;
        }

        /// <summary>
        /// A count of 0 or less keeps Header.Entries unchanged, which is how FileOpen writes its
        /// placeholder header.
        /// </summary>
        public bool WriteFileHeader(int count)
        {
            if (count > 0)
            {
                Header.Entries = count;
            }
            return WriteFileHeader();
        }

        /// <summary>
        /// Unlike WriteDta, this takes the stream position before writing, so it does not depend on
        /// FilePosition being current. Any proteins go into a separate duplicates block with its
        /// own offset. With no proteins, DuplicatesPos keeps its value, which is 0 for a fresh
        /// slot, and ReadOut then skips duplicates.
        /// </summary>
        public bool WriteOut(int outNumber, OutHeader header, List<PeptideEntry> listPeptides, List<ProteinEntry> listProteins)
        {
            if (outNumber < 0 || outNumber > Header.Entries)
            {
                return false;
            }
            if (FileIndex == null)
            {
                return false;
            }

            // write the out header
            var outBuffer = new byte[header.Size()];
            FilePosition = _fileStream.Position;
            header.WriteBuffer(outBuffer);
            _srfWriter.Write(outBuffer);
            foreach (var peptide in listPeptides)
            {
                outBuffer = new byte[peptide.Size()];
                peptide.WriteBuffer(outBuffer);
                _srfWriter.Write(outBuffer);
            }
            // write the position of the out with the file
            FileIndex[outNumber].OutPos = (int)FilePosition;

            FilePosition = _fileStream.Position;
            // write the duplicate data if we have any
            if (listProteins != null && listProteins.Count > 0)
            {
                foreach (var protein in listProteins)
                {
                    outBuffer = new byte[protein.Size()];
                    protein.WriteBuffer(outBuffer);
                    _srfWriter.Write(outBuffer);
                }
                // write the position of the duplicates with the file
                FileIndex[outNumber].DuplicatesPos = (int)FilePosition;

                FilePosition = _fileStream.Position;
            }

            return true;
        }

        /// <summary>
        /// Saves ParamsFile to a separate text file, replacing any file of that name. I/O
        /// exceptions are not caught, so whenever the method returns, it returns true.
        /// </summary>
        public bool WriteParams(string filename)
        {
            var file = File.CreateText(filename);
            foreach (var oString in ParamsFile)
            {
                file.WriteLine(oString);
            }

            file.Close();
            return true;
        }

        /// <summary>
        /// Appends ParamsFile at the end of the SRF file and records the start in
        /// Header.FilePosSequestParams, so it must run before the final WriteFileHeader for that
        /// offset to be saved. The writer is flushed but not disposed, since disposing it would
        /// close _fileStream.
        /// </summary>
        public bool WriteParams()
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(_fileStream, Encoding.ASCII);
            }
            catch (IOException)
            {
                Console.WriteLine("A problem has occured with the file {0}", SRFFilename);
                return false;
            }

            try
            {
                writer.BaseStream.Seek(0, SeekOrigin.End);
            }
            catch (IOException)
            {
                Console.WriteLine("Unable to access the requested location in the file");
                return false;
            }

            Header.FilePosSequestParams = (int)writer.BaseStream.Position;
            foreach (var oString in ParamsFile)
            {
                writer.WriteLine(oString);
            }
            writer.Flush();
            return true;
        }

        #endregion

        #region "Private Functions"

        /// <summary>
        /// Seeks to the index offset and reads Header.Entries fixed-size entries into FileIndex. A
        /// short read returns false and keeps the entries already added; for example, with 10
        /// entries and a file ending partway through the eighth, FileIndex holds 7.
        /// </summary>
        private bool ReadIndexes()
        {
            _srfReader.BaseStream.Seek(Header.FilePosIndex, SeekOrigin.Begin);
            var index = new FileIndexEntry();
            int bufSize = index.Size();
            var buffer = new byte[bufSize];
            for (int count = 0; count < Header.Entries; count++)
            {
                int bytes = _srfReader.Read(buffer, 0, bufSize);
                if (bytes != bufSize)
                {
                    return false;
                }
                // A new object is created each pass because FileIndex keeps a reference to every
                // entry added.
                index = new FileIndexEntry();
                index.ConvertBuffer(buffer);
                FileIndex.Add(index);
            }
            return true;
        }
        #endregion

    }
}
