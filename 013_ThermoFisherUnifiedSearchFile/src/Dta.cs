/*
 * Reads, writes and compares the records of a binary file and the text spectrum files made from
 * it. Dta holds one spectrum. ReadDta parses a versioned header and then a block of (mass,
 * intensity) float pairs from a BinaryReader. ReadDtaFile and SaveDtaFile move the same data
 * through a text layout whose file name carries the scan numbers. The header, peak, index, peptide
 * and protein classes each decode a fixed-size little-endian buffer in ConvertBuffer and report
 * its length through Size; some write it back with WriteBuffer in the same field order, and older
 * layouts can be lifted into the newest class through Copy, which fills missing fields with
 * defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace ThermoFisher.UnifiedSearchFile
{

    /// <summary>
    /// One spectrum: a header, a list of mass/intensity peaks, and the two scan numbers and charge
    /// that go into its text file name.
    /// </summary>
    public class Dta
    {
        /// <summary>
        /// Layout number given at construction. ReadDta reads 4 and 5 as the 56-byte header,
        /// anything up to 3 as the 48-byte header, and rejects anything above 5.
        /// </summary>
        private readonly int _version;

        /// <summary>
        /// Starts with an empty peak list and zeroed scan numbers and charge. ReadDta and
        /// ReadDtaFile append to Peaks without clearing it, so reusing an instance adds to the
        /// peaks it already holds.
        /// </summary>
        public Dta(int version)
        {
            Header = new DtaHeader();
            Peaks = new List<DtaPeak>();
            Charge = 0;
            ScanNumber1 = 0;
            ScanNumber2 = 0;

            _version = version;
            CompareLevel = CompareInformation.AllInformation;
        }

        public int Charge { get; set; }

        public CompareInformation CompareLevel { get; set; }

        public DtaHeader Header { get; set; }

        public List<DtaPeak> Peaks { get; set; }

        public int ScanNumber1 { get; set; }

        public int ScanNumber2 { get; set; }

        /// <summary>
        /// Casting to object makes these null checks reference comparisons; comparing two Dta
        /// operands here would call this operator again and recurse. Two nulls are equal, one null
        /// is unequal, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Dta left, Dta right)
        {
            if (left == (object) null)
                return right == (object) null;
            return right != (object) null && left.Equals((object) right);
        }

        public static bool operator !=(Dta left, Dta right)
        {
            // These null tests go through the overloaded ==, which settles null operands by
            // reference before Equals is reached, so nothing recurses; the result is always the
            // negation of ==.
            return left == (Dta) null ? !(right == (Dta) null) : (right == (Dta) null || !left.Equals((object) right));
        }

        /// <summary>
        /// obj must be a non-null Dta, because the cast and the member reads assume it. Scalars,
        /// peak count and header are checked first, and any mismatch returns before the peak loop.
        /// Peaks are then compared by index with exact float equality, so the same peaks in another
        /// order make the objects unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var flag = true;
            var dta = (Dta) obj;

            // This also writes into obj's header, so calling Equals changes the argument's
            // Header.CompareLevel to this object's level.
            this.Header.CompareLevel = this.CompareLevel;
            dta.Header.CompareLevel = this.CompareLevel;

            if (dta.Charge != this.Charge
                || dta.ScanNumber1 != this.ScanNumber1
                || dta.ScanNumber2 != this.ScanNumber2
                || dta.Peaks.Count != this.Peaks.Count)
            {
                flag = false;
            }


            // Goes through DtaHeader's operator and so to DtaHeader.Equals: masses within the
            // rounding tolerance, every other header field exact, and Tag compared as a string.
            if (dta.Header != this.Header)
            {
                flag = false;
            }

            if (!flag)
            {
                return false;
            }
            // The loop doesn't stop at the first mismatch, but flag only moves from true to false,
            // so the result is the same. The counts are equal here, so dta.Peaks[index] stays in
            // range.
            for (var index = 0; index < this.Peaks.Count; ++index)
            {
                var peak1 = this.Peaks[index];
                var peak2 = dta.Peaks[index];
                if (peak1 != peak2)
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Builds the text file name from the header's analysis file name, ScanNumber1, ScanNumber2
        /// and this object's Charge (not Header.Charge). Example: AnalysisFile holding 'run1.raw'
        /// followed by NUL padding, scans 100 and 102, and charge 2 give 'run1.100.102.2.dta'.
        /// </summary>
        public string Filename(SRFHeader oFileHeader)
        {
            // get the file name and strip off the redundant characters
            var pathname = new string(oFileHeader.AnalysisFile);
            // Strips NUL characters from both ends, so the padding of a fixed-size field stays out
            // of the name; NULs in the middle remain.
            pathname = pathname.Trim('\0');

            // remove the directory path component
            pathname = Path.GetFileName(pathname);

            // remove the file name extension
            pathname = Path.GetFileNameWithoutExtension(pathname);

            // create the dta filename from the pathname etc.
            var filename = string.Format(
               "{0}.{1}.{2}.{3}.dta",
               pathname,
               ScanNumber1,
               ScanNumber2,
               Charge);

            return filename;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Reads one spectrum from the reader's current position: a header whose layout depends on
        /// _version, then Header.Peaks float pairs. Returns false on an unknown version, a short
        /// read, a non-positive peak count or an oversized peak block. On those paths Header may
        /// already hold newly read values and the reader has advanced.
        /// </summary>
        public bool ReadDta(BinaryReader reader)
        {
            if (Peaks == null)
            {
                return false;
            }

            int nRead = 0, nCount = 0;

            // Versions 4 and 5 read the 56-byte layout straight into Header, and values above 5
            // are rejected. Everything up to 3, including 0 or negative values, falls through to
            // the 48-byte Rev1 layout.
            if (_version > 3)
            {
                // REV 4.0
                if ((_version >= 4) && (_version <= 5))
                {
                    var buffer = new byte[Header.Size()];
                    nCount = Header.Size();
                    // Stream reads may return fewer bytes than asked for. Any short read counts as
                    // failure, and nothing retries the rest.
                    nRead = reader.Read(buffer, 0, nCount);
                    if (nRead != nCount)
                    {
                        return false;
                    }

                    Header.ConvertBuffer(buffer);
                }
                else
                {
                    // This is an unknown version
                    return false;
                }
            }
            else
            {
                // REV 3.0 and REV 2.0
                var oldHeader = new DtaHeaderRev1();
                nCount = oldHeader.Size();
                var buffer = new byte[nCount];
                nRead = reader.Read(buffer, 0, nCount);
                if (nRead != nCount)
                {
                    return false;
                }

                oldHeader.ConvertBuffer(buffer);
                // Copy brings over the old fields and sets Score to 0 and ActivationType to -1,
                // the two values the old layout lacks.
                Header.Copy(oldHeader);
            }

            // Zero or negative counts are rejected, so an empty spectrum can't be read and the
            // multiplication below never gets a negative factor.
            if (Header.Peaks <= 0)
            {
                return false;
            }

            var peak = new DtaPeak();
            // peak.Size() is 8, so the limit is int.MaxValue / 8 = 268435455 peaks; one more would
            // make Header.Peaks * 8 overflow int.
            if (Header.Peaks > int.MaxValue / peak.Size())
            {
                return false;
            }

            nCount = Header.Peaks * peak.Size();
            var baseStream = reader.BaseStream;
            // On a seekable stream the byte count is checked against what remains before anything
            // is allocated. Example: 100 peaks need 800 bytes, so with 500 bytes left this returns
            // false. Non-seekable streams skip this test and rely on the short-read check.
            if (baseStream.CanSeek && nCount > baseStream.Length - baseStream.Position)
            {
                return false;
            }
            var peaks = new byte[nCount];
            nRead = reader.Read(peaks, 0, nCount);
            if (nRead != nCount)
            {
                return false;
            }

            // ConvertPeaks decodes exactly Header.Peaks pairs from this buffer and appends them to
            // Peaks.
            ConvertPeaks(peaks);
            return true;
        }

        /// <summary>
        /// Parses a text spectrum in two passes. The first pass counts nonblank lines. The second
        /// reads the first line as Header.Mass and Header.Charge and each later nonblank line as
        /// one peak. Scan numbers come from the file name. Open errors are printed to the console
        /// and return false, and malformed numbers throw from Convert.
        /// </summary>
        public bool ReadDtaFile(string filename)
        {
            StreamReader fp = null;

            try
            {
                fp = File.OpenText(filename);
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this clause has to come
                // before the general one, and C# rejects the reverse order.
                Console.WriteLine(@"The specified file {0} couldn't be found", filename);
                return false;
            }
            catch (IOException)
            {
                Console.WriteLine(@"Invalid path or filename {0}", filename);
                return false;
            }

            string buffer;

            var nCount = 0;
            while ((buffer = fp.ReadLine()) != null)
            {
                if (buffer.Length > 0)
                {
                    nCount++;
                }
            }
            // The first line holds mass and charge, not a peak, so it is subtracted. A file with
            // only that line, or with no lines, has no peaks and returns false.
            nCount--;

            if (nCount <= 0)
            {
                return false;
            }
            
            // Rewinds so the second pass starts again at the mass/charge line.
            fp.BaseStream.Seek(0, SeekOrigin.Begin);

            string[] line = null;
            var sep = new[] { ' ' };

            // MH value and charge state
            buffer = fp.ReadLine();
            // Splitting at the first space gives ['1234.567890', '2'] for '1234.567890 2'. A line
            // without a space yields one part, and line[1] throws IndexOutOfRangeException.
            // Convert uses the current culture, as ToString does when it writes.
            line = buffer.Split(sep, 2);
            Header.Mass = Convert.ToDouble(line[0]);
            Header.Charge = Convert.ToInt16(line[1]);

            while ((buffer = fp.ReadLine()) != null)
            {
                if (buffer.Length == 0)
                {
                    continue;
                }

                // With the two-part limit, anything after the second number stays attached to the
                // intensity text, so Convert.ToSingle throws on a line like '456.1 789.2 x'.
                line = buffer.Split(sep, 2);
                var dtaPeak = new DtaPeak
                {
                    Mass = Convert.ToSingle(line[0]),
                    Intensity = Convert.ToSingle(line[1])
                };

                Peaks.Add(dtaPeak);
            }

            line = null;
            // The name must be the bare form name.scan1.scan2.charge.dta. 'run1.100.102.2.dta'
            // splits into run1, 100, 102, 2 and dta, so indexes 1 and 2 are the scans. Any earlier
            // dot, in a directory or in the base name, shifts these indexes. The charge field is
            // not read back.
            sep[0] = '.';
            buffer = filename;
            line = buffer.Split(sep, 5);
            ScanNumber1 = Convert.ToInt32(line[1]);
            ScanNumber2 = Convert.ToInt32(line[2]);

            // Set from the list after parsing, so the count also includes any peaks the list held
            // before this call.
            Header.Peaks = Peaks.Count;

            fp.Close();

            return true;
        }

        /// <summary>
        /// Writes ToString's text to filename, replacing any existing file. When there are no peaks
        /// ToString is empty, so nothing is written and the method returns false.
        /// </summary>
        public bool SaveDtaFile(string filename)
        {
            var data = ToString();
            if (data.Length <= 0)
            {
                return false;
            }

            var fp = File.CreateText(filename);
            fp.Write(data);
            fp.Close();
            return true;
        }

        /// <summary>
        /// Produces the layout ReadDtaFile parses: a 'mass charge' line, one 'mass intensity' line
        /// per peak, and a trailing blank line that the reader skips. Example, in a culture using
        /// '.' as the decimal point: mass 1234.5, charge 2 and one peak (500.25, 1000) give
        /// '1234.500000 2\n500.250000 1000.00\n\n'.
        /// </summary>
        public override string ToString()
        {
            var str = string.Empty;

            if ((Peaks == null) || (Peaks.Count == 0))
            {
                return str;
            }

            var line = string.Format("{0:F6} {1}\n", Header.Mass, Header.Charge);
            str += line;

            foreach (var dtaPeak in Peaks)
            {
                // The floats are widened to double before formatting, so F6 shows the float's
                // binary value: a mass stored as 500.1f prints as 500.100006.
                double mass = dtaPeak.Mass;
                double ints = dtaPeak.Intensity;

                line = string.Format(CultureInfo.CurrentCulture,"{0:F6} {1:F2}\n", mass, ints);
                str += line;
            }

            str += "\n";

            return str;
        }

        /// <summary>
        /// Decodes Header.Peaks consecutive little-endian float pairs, mass first, and appends them
        /// to Peaks. The array needs at least Header.Peaks * 8 bytes, or ReadSingle throws
        /// EndOfStreamException.
        /// </summary>
        protected void ConvertPeaks(byte[] array)
        {
            using (var memoryStream = new MemoryStream(array))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    for (var i = 0; i < Header.Peaks; i++)
                    {
                        var peak = new DtaPeak { Mass = reader.ReadSingle(), Intensity = reader.ReadSingle() };

                        Peaks.Add(peak);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Older spectrum header layout, 48 bytes long. ReadDta reads it for versions up to 3 and then
    /// copies it into a DtaHeader.
    /// </summary>
    public class DtaHeaderRev1
    {
        public DtaHeaderRev1()
        {
            Mass = 0.0;
            Intensity = 0.0f;
            Charge = 0;
            DataType = 0;
            MSn = 0;
            Peaks = 0;
            // Convert.ToInt16(true) is 1, so a new header starts active.
            Active = Convert.ToInt16(true);
            Tag = new char[20];
        }

        public short Active { get; set; }
        public short Charge { get; set; }
        public short DataType { get; set; }
        public float Intensity { get; set; }
        public double Mass { get; set; }
        public short MSn { get; set; }
        public int Peaks { get; set; }
        public char[] Tag { get; set; }

        /// <summary>
        /// Buffer order: Mass (double), Intensity (float), Peaks (int), then Charge, MSn, Active
        /// and DataType (shorts), then a 20-char Tag read as one ASCII byte per char. That is 44
        /// bytes, so the last 4 of the 48 Size() bytes are not parsed.
        /// </summary>
        public virtual void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    Mass = reader.ReadDouble();
                    Intensity = reader.ReadSingle();
                    Peaks = reader.ReadInt32();
                    Charge = reader.ReadInt16();
                    MSn = reader.ReadInt16();
                    Active = reader.ReadInt16();
                    DataType = reader.ReadInt16();
                    // The count is the current Tag length, 20 after construction. ReadChars
                    // returns a shorter array if the buffer ends early, and that shorter length
                    // then carries into later calls.
                    Tag = reader.ReadChars(Tag.Length);
                }
            }
        }

        public virtual int Size()
        {
            return 48;
        }
    }

    /// <summary>
    /// Current spectrum header, 56 bytes: the Rev1 fields plus Score and ActivationType, at
    /// different offsets. CompareLevel is held only in memory and is not part of the buffer.
    /// </summary>
    public class DtaHeader : DtaHeaderRev1
    {
        public DtaHeader()
        {
            Score = 0.0;
            // -1 matches no ActivationString entry. Copy uses the same value for headers coming
            // from the old layout.
            ActivationType = -1;
            CompareLevel = CompareInformation.AllInformation;
        }
        /// <summary>
        /// Maps codes 0 to 8 to their labels; any other value, including the default -1, gives an
        /// empty string.
        /// </summary>
        public string ActivationString
        {
            get
            {
                var str = string.Empty;

                if (ActivationType == 0)
                {
                    str = "CID";
                }
                else if (ActivationType == 1)
                {
                    str = "MP";
                }
                else if (ActivationType == 2)
                {
                    str = "ECD";
                }
                else if (ActivationType == 3)
                {
                    str = "PQD";
                }
                else if (ActivationType == 4)
                {
                    str = "ETD";
                }
                else if (ActivationType == 5)
                {
                    str = "HCD";
                }
                else if (ActivationType == 6)
                {
                    str = "Any";
                }
                else if (ActivationType == 7)
                {
                    str = "SA";
                }
                else if (ActivationType == 8)
                {
                    str = "PTR";
                }

                return str;
            }
        }

        public short ActivationType { get; set; }
        public CompareInformation CompareLevel { get; set; }

        public double Score { get; set; }

        /// <summary>
        /// Same null handling as Dta's operators: the object casts keep the null checks from
        /// recursing, and non-null pairs go to Equals.
        /// </summary>
        public static bool operator ==(DtaHeader left, DtaHeader right)
        {
            return (object)left == null ? (object)right == null : (object)right != null && left.Equals(right);
        }

        public static bool operator !=(DtaHeader left, DtaHeader right)
        {
            return (object)left == null ? (object)right != null : (object)right == null || !left.Equals(right);
        }

        /// <summary>
        /// Returns one tab-indented line per differing field, or an empty string when all fields
        /// match. It applies the same tests as Equals, so for a given pair an empty report and
        /// Equals returning true go together.
        /// </summary>
        public string Compare(DtaHeader obj)
        {
            var strTemp = string.Empty;

            // the mass values are different
            var mass1 = Math.Round(obj.Mass, 4);
            var mass2 = Math.Round(Mass, 4);
            // Both masses are rounded to four decimals and must then lie within 0.0001. Example:
            // 500.12341 and 500.12363 round to 500.1234 and 500.1236, which are 0.0002 apart and
            // differ. 500.12341 and 500.12344 both round to 500.1234 and match.
            var eps = 0.0001;

            if ((mass1 < (mass2 - eps)) || (mass1 > (mass2 + eps)))
            {
                // This line prints obj's mass first; every other line prints this header's value
                // first.
                strTemp += string.Format("\t\tThe MH+ mass values are different: {0:F5} {1:F5} \n", mass1, mass2);
            }

            // the score values are different
            if (obj.Score != Score)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe score values are different: {0:F3} {1:F3} \n", Score, obj.Score);
            }

            // the intensity value are different
            if (obj.Intensity != Intensity)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe intensity values are different: {0:F1} {1:F1} \n", Intensity, obj.Intensity);
            }

            // the charge state value are different
            if (obj.Charge != Charge)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe charge state values are different: {0} {1} \n", Charge, obj.Charge);
            }

            // the activation type value are different
            if (obj.ActivationType != ActivationType)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe activation type values are different: {0} {1} \n", ActivationType, obj.ActivationType);
            }

            // the data type value are different
            if (obj.DataType != DataType)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe data type values are different: {0} {1} \n", DataType, obj.DataType);
            }

            // the MSn level value are different
            if (obj.MSn != MSn)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture,"\t\tThe MSn level values are different: {0} {1} \n", MSn, obj.MSn);
            }

            // the number of peaks value are different
            if (obj.Peaks != Peaks)
            {
                strTemp += string.Format(CultureInfo.CurrentCulture, "\t\tThe number of peaks values are different: {0} {1} \n", Peaks, obj.Peaks);
            }

            // the active value are different
            if (obj.Active != Active)
            {
                strTemp += string.Format("\t\tThe active flags are different: {0} {1} \n", Active, obj.Active);
            }

            // the tag value are different
            var strTag = new string(Tag);
            var strTag2 = new string(obj.Tag);
            // Compared as whole strings, so trailing NULs count as characters.
            if (strTag != strTag2)
            {
                strTemp += string.Format("\t\tThe tag values are different: {0} {1} \n", strTag, strTag2);
            }

            return strTemp;
        }

        /// <summary>
        /// Buffer order: Mass and Score (doubles), Intensity (float), Peaks (int), then
        /// ActivationType, Charge, MSn, Active and DataType (shorts), then the 20-char ASCII Tag.
        /// That is 54 bytes, leaving the last 2 of Size()'s 56 unparsed. The offsets differ from
        /// Rev1's, so neither layout can be read with the other's method.
        /// </summary>
        public override void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    Mass = reader.ReadDouble();
                    Score = reader.ReadDouble();
                    Intensity = reader.ReadSingle();
                    Peaks = reader.ReadInt32();
                    ActivationType = reader.ReadInt16();
                    Charge = reader.ReadInt16();
                    MSn = reader.ReadInt16();
                    Active = reader.ReadInt16();
                    DataType = reader.ReadInt16();

                    Tag = reader.ReadChars(Tag.Length);
                }
            }
        }

        /// <summary>
        /// Lifts an old-layout header into this one. Tag takes old's array by reference, so later
        /// changes to the array's contents show in both objects.
        /// </summary>
        public void Copy(DtaHeaderRev1 old)
        {
            Mass = old.Mass;
            Score = 0.0;
            Intensity = old.Intensity;
            ActivationType = -1;
            Charge = old.Charge;
            DataType = old.DataType;
            MSn = old.MSn;
            Peaks = old.Peaks;
            Active = old.Active;
            Tag = old.Tag;
        }

        /// <summary>
        /// obj must be a non-null DtaHeader. Checks the same fields as Compare, with the same mass
        /// tolerance, and compares Tag as a string.
        /// </summary>
        public override bool Equals(object obj)
        {
            var eps = 0.0001;

            var obj1 = (DtaHeader)obj;

            // the mass values are different
            var mass1 = Math.Round(obj1.Mass, 4);
            var mass2 = Math.Round(Mass, 4);

            if ((mass1 < (mass2 - eps))
                || (mass1 > (mass2 + eps))
                || (obj1.Score != Score)
                || (obj1.Intensity != Intensity)
                || (obj1.Charge != Charge)
                || (obj1.ActivationType != ActivationType)
                || (obj1.DataType != DataType)
                || (obj1.MSn != MSn)
                || (obj1.Peaks != Peaks)
                || (obj1.Active != Active))
            {
                return false;
            }

            var tag = new string(Tag);
            var tag2 = new string(obj1.Tag);
            if (tag != tag2)
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override int Size()
        {
            return 56;
        }
        /// <summary>
        /// Human-readable dump with one indented 'label value' line per field and a closing blank
        /// line. Active shows Yes only when it equals 1, and Tag is not printed.
        /// </summary>
        public override string ToString()
        {
            var strTemp = string.Empty;

            // experimental mass
            var line = string.Format(CultureInfo.CurrentCulture, " Experimental mass {0:F5}\n", Mass);
            strTemp += line;

            // Score
            line = string.Format(CultureInfo.CurrentCulture, " Score {0:F3}\n", Score);
            strTemp += line;

            // Intensity
            line = string.Format(CultureInfo.CurrentCulture, " Intensity {0:F1}\n", Intensity);
            strTemp += line;

            // Charge
            line = string.Format(CultureInfo.CurrentCulture, " Charge {0}\n", Charge);
            strTemp += line;

            // Peaks
            line = string.Format(CultureInfo.CurrentCulture," Number of peaks {0}\n", Peaks);
            strTemp += line;

            // Activation
            line = string.Format(" Activation type {0}\n", ActivationString);
            strTemp += line;

            // DataType
            line = string.Format(" Data type {0}\n", DataType);
            strTemp += line;

            // MSn
            line = string.Format(CultureInfo.CurrentCulture," MSn level {0}\n", MSn);
            strTemp += line;

            // Active
            line = string.Format(CultureInfo.CurrentCulture," Active {0}\n", (Active == 1 ? "Yes" : "No"));
            strTemp += line;

            strTemp += "\n";

            return strTemp;
        }

        /// <summary>
        /// Writes the fields in the same order ConvertBuffer reads them. The buffer is a fixed-size
        /// MemoryStream, so it must hold at least Size() bytes. Tag chars are encoded as ASCII,
        /// one byte per char, as ConvertBuffer reads them.
        /// </summary>
        public void WriteBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream, System.Text.Encoding.ASCII))
                {
                    writer.Write(Mass);
                    writer.Write(Score);
                    writer.Write(Intensity);
                    writer.Write(Peaks);
                    writer.Write(ActivationType);
                    writer.Write(Charge);
                    writer.Write(MSn);
                    writer.Write(Active);
                    writer.Write(DataType);
                    // These writes total 54 bytes, so the last 2 bytes of a 56-byte buffer keep
                    // whatever they held before the call.
                    writer.Write(Tag, 0, Tag.Length);
                }
            }
        }
    }

    /// <summary>
    /// One peak: mass then intensity, two floats, 8 bytes in the binary layout.
    /// </summary>
    public class DtaPeak
    {
        public DtaPeak()
        {
            Mass = 0.0f;
            Intensity = 0.0f;
        }
        public float Intensity { get; set; }
        public float Mass { get; set; }

        /// <summary>
        /// Same null handling as Dta's operators; non-null pairs compare through Equals.
        /// </summary>
        public static bool operator ==(DtaPeak left, DtaPeak right)
        {
            return (object)left == null ? (object)right == null : (object)right != null && left.Equals(right);
        }
        public static bool operator !=(DtaPeak left, DtaPeak right)
        {
            return (object)left == null ? (object)right != null : (object)right == null || !left.Equals(right);
        }

        /// <summary>
        /// Reads mass, then intensity, as little-endian floats from the first 8 bytes of the
        /// buffer; no chars are read, so the reader's encoding doesn't matter.
        /// </summary>
        public void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    Mass = reader.ReadSingle();
                    Intensity = reader.ReadSingle();
                }
            }
        }
        /// <summary>
        /// obj must be a non-null DtaPeak. Both floats must match exactly, unlike the header's mass
        /// tolerance, and a NaN field never equals anything, not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            var flag = true;
            var obj1 = (DtaPeak)obj;

            if (obj1.Mass != Mass
                || obj1.Intensity != Intensity)
            {
                flag = false;
            }
            return flag;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public int Size()
        {
            return sizeof(float) * 2;
        }
    }

    /// <summary>
    /// 24-byte index record of six ints, decoded in the order DtaPos, OutPos, DuplicatesPos,
    /// ScanNum1, ScanNum2, Charge, which is not the property order.
    /// </summary>
    public class FileIndexEntry
    {
        public FileIndexEntry()
        {
            DtaPos = 0;
            OutPos = 0;
            DuplicatesPos = 0;
            ScanNum1 = 0;
            ScanNum2 = 0;
            Charge = 0;
        }

        public int Charge { get; set; }
        public int DtaPos { get; set; }
        public int DuplicatesPos { get; set; }
        public int OutPos { get; set; }
        public int ScanNum1 { get; set; }
        public int ScanNum2 { get; set; }

        /// <summary>
        /// bBuffer must hold at least 24 bytes, or ReadInt32 throws EndOfStreamException.
        /// </summary>
        public void ConvertBuffer(byte[] bBuffer)
        {
            using (var memoryStream = new MemoryStream(bBuffer))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    DtaPos = reader.ReadInt32();
                    OutPos = reader.ReadInt32();
                    DuplicatesPos = reader.ReadInt32();
                    ScanNum1 = reader.ReadInt32();
                    ScanNum2 = reader.ReadInt32();
                    Charge = reader.ReadInt32();
                }
            }
        }

        public int Size()
        {
            return 24;
        }
    }

    /// <summary>
    /// Older peptide record of 320 bytes: two 32-byte QuanEntry blocks, 16 bytes of doubles, 24 of
    /// floats, 16 of ints, 20 of shorts, a 100-char Sequence and an 80-char Description, which
    /// exactly fill Size().
    /// </summary>
    public class PeptideEntryRev1
    {
        public PeptideEntryRev1()
        {
            Peak1 = new QuanEntry();
            Peak2 = new QuanEntry();

            Mass = 0.0;
            Probability = 0.0;

            DeltaCn = 0.0f;
            Weight = 0.0f;
            Score1 = 0.0f;
            Score2 = 0.0f;
            Sp = 0.0f;
            Xcorr = 0.0f;

            Database = 0;
            Duplicates = 0;
            EntryId = 0;
            IonsMatched = 0;
            IonsTotal = 0;
            Match = 0;
            QuanType = 0;
            ReadingFrame = 0;
            RSp = 0;
            StartPos = 0;
            EndPos = 0;
            Deleted = 0;
            Merged = 0;
            QuanData = 0;

            Sequence = new char[100];
            Description = new char[80];
        }

        public short Database { get; set; }
        public short Deleted { get; set; }
        public float DeltaCn { get; set; }
        public char[] Description { get; set; }
        public short Duplicates { get; set; }
        public int EndPos { get; set; }
        public int EntryId { get; set; }
        public short IonsMatched { get; set; }
        public short IonsTotal { get; set; }
        public double Mass { get; set; }
        public int Match { get; set; }
        public short Merged { get; set; }
        public float Weight { get; set; }
        public QuanEntry Peak1 { get; set; }
        public QuanEntry Peak2 { get; set; }
        public double Probability { get; set; }
        public short QuanData { get; set; }
        public short QuanType { get; set; }
        public short ReadingFrame { get; set; }
        public short RSp { get; set; }
        public float Score1 { get; set; }
        public float Score2 { get; set; }
        public char[] Sequence { get; set; }
        public float Sp { get; set; }
        public int StartPos { get; set; }
        public float Xcorr { get; set; }

        /// <summary>
        /// Each QuanEntry gets its own 32-byte slice, so how it is decoded can't shift later
        /// fields. The remaining fields are grouped by type, and the two char arrays are read as
        /// one ASCII byte per char, with lengths taken from the current arrays.
        /// </summary>
        public virtual void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    var temp = new byte[32];

                    temp = reader.ReadBytes(32);
                    Peak1.ConvertBuffer(temp);

                    temp = reader.ReadBytes(32);
                    Peak2.ConvertBuffer(temp);

                    Mass = reader.ReadDouble();
                    Probability = reader.ReadDouble();
                    DeltaCn = reader.ReadSingle();
                    Weight = reader.ReadSingle();
                    Score1 = reader.ReadSingle();
                    Score2 = reader.ReadSingle();
                    Sp = reader.ReadSingle();
                    Xcorr = reader.ReadSingle();
                    EntryId = reader.ReadInt32();
                    Match = reader.ReadInt32();
                    StartPos = reader.ReadInt32();
                    EndPos = reader.ReadInt32();
                    Database = reader.ReadInt16();
                    Duplicates = reader.ReadInt16();
                    ReadingFrame = reader.ReadInt16();
                    RSp = reader.ReadInt16();
                    IonsMatched = reader.ReadInt16();
                    IonsTotal = reader.ReadInt16();
                    QuanType = reader.ReadInt16();
                    Deleted = reader.ReadInt16();
                    Merged = reader.ReadInt16();
                    QuanData = reader.ReadInt16();

                    Sequence = reader.ReadChars(Sequence.Length);
                    Description = reader.ReadChars(Description.Length);
                }
            }
        }

        public virtual int Size()
        {
            return 320;
        }
    }

    /// <summary>
    /// Second peptide layout, adding ProteinLength and SearchType. Decoding takes 326 bytes while
    /// Size() reports 328, so the last 2 are not parsed.
    /// </summary>
    public class PeptideEntryRev2 : PeptideEntryRev1
    {
        public PeptideEntryRev2()
        {
            ProteinLength = 0;
            SearchType = 0;
        }

        public int ProteinLength { get; set; }
        public short SearchType { get; set; }

        /// <summary>
        /// Same as the Rev1 decoding apart from two insertions, so every field after EndPos sits at
        /// a different offset than in Rev1.
        /// </summary>
        public override void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    var temp = new byte[32];

                    temp = reader.ReadBytes(32);
                    Peak1.ConvertBuffer(temp);

                    temp = reader.ReadBytes(32);
                    Peak2.ConvertBuffer(temp);

                    Mass = reader.ReadDouble();
                    Probability = reader.ReadDouble();
                    DeltaCn = reader.ReadSingle();
                    Weight = reader.ReadSingle();
                    Score1 = reader.ReadSingle();
                    Score2 = reader.ReadSingle();
                    Sp = reader.ReadSingle();
                    Xcorr = reader.ReadSingle();
                    EntryId = reader.ReadInt32();
                    Match = reader.ReadInt32();
                    StartPos = reader.ReadInt32();
                    EndPos = reader.ReadInt32();
                    ProteinLength = reader.ReadInt32();
                    Database = reader.ReadInt16();
                    Duplicates = reader.ReadInt16();
                    ReadingFrame = reader.ReadInt16();
                    RSp = reader.ReadInt16();
                    // SearchType comes between RSp and IonsMatched, not after the last short.
                    SearchType = reader.ReadInt16();
                    IonsMatched = reader.ReadInt16();
                    IonsTotal = reader.ReadInt16();
                    QuanType = reader.ReadInt16();
                    Deleted = reader.ReadInt16();
                    Merged = reader.ReadInt16();
                    QuanData = reader.ReadInt16();

                    Sequence = reader.ReadChars(Sequence.Length);
                    Description = reader.ReadChars(Description.Length);
                }
            }
        }

        /// <summary>
        /// 320 + 8 = 328.
        /// </summary>
        public override int Size()
        {
            return base.Size() + (sizeof(int) * 2);
        }
    }
    /// <summary>
    /// Current peptide layout: Rev2's fields with a 180-char Description, 432 bytes by Size(), of
    /// which ConvertBuffer parses 426. Adds equality and WriteBuffer.
    /// </summary>
    public class PeptideEntry : PeptideEntryRev2
    {
        public PeptideEntry()
        {
            // Runs after the base constructors and replaces their 80-char Description.
            // ConvertBuffer and WriteBuffer use this array's length, which is what makes this
            // layout 100 bytes longer.
            Description = new char[180];
        }

        public static bool operator ==(PeptideEntry left, PeptideEntry right)
        {
            return (object)left == null ? (object)right == null : (object)right != null && left.Equals(right);
        }

        public static bool operator !=(PeptideEntry left, PeptideEntry right)
        {
            return (object)left == null ? (object)right != null : (object)right == null || !left.Equals(right);
        }

        /// <summary>
        /// Field order is identical to Rev2's; only the Description read is longer, because of the
        /// array set in the constructor.
        /// </summary>
        public override void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    var temp = new byte[32];

                    temp = reader.ReadBytes(32);
                    Peak1.ConvertBuffer(temp);

                    temp = reader.ReadBytes(32);
                    Peak2.ConvertBuffer(temp);

                    Mass = reader.ReadDouble();
                    Probability = reader.ReadDouble();
                    DeltaCn = reader.ReadSingle();
                    Weight = reader.ReadSingle();
                    Score1 = reader.ReadSingle();
                    Score2 = reader.ReadSingle();
                    Sp = reader.ReadSingle();
                    Xcorr = reader.ReadSingle();
                    EntryId = reader.ReadInt32();
                    Match = reader.ReadInt32();
                    StartPos = reader.ReadInt32();
                    EndPos = reader.ReadInt32();
                    ProteinLength = reader.ReadInt32();
                    Database = reader.ReadInt16();
                    Duplicates = reader.ReadInt16();
                    ReadingFrame = reader.ReadInt16();
                    RSp = reader.ReadInt16();
                    SearchType = reader.ReadInt16();
                    IonsMatched = reader.ReadInt16();
                    IonsTotal = reader.ReadInt16();
                    QuanType = reader.ReadInt16();
                    Deleted = reader.ReadInt16();
                    Merged = reader.ReadInt16();
                    QuanData = reader.ReadInt16();

                    Sequence = reader.ReadChars(Sequence.Length);
                    Description = reader.ReadChars(Description.Length);
                }
            }
        }

        /// <summary>
        /// Overloads are chosen by the argument's static type, so a Rev2 object held in a
        /// PeptideEntryRev1 variable comes here and its ProteinLength and SearchType are set to 0.
        /// </summary>
        public void Copy(PeptideEntryRev1 old)
        {
            Peak1 = old.Peak1;
            Peak2 = old.Peak2;
            Mass = old.Mass;
            Probability = old.Probability;
            DeltaCn = old.DeltaCn;
            Weight = old.Weight;
            Score1 = old.Score1;
            Score2 = old.Score2;
            Sp = old.Sp;
            Xcorr = old.Xcorr;
            EntryId = old.EntryId;
            Match = old.Match;
            StartPos = old.StartPos;
            EndPos = old.EndPos;
            ProteinLength = 0;
            Database = old.Database;
            Duplicates = old.Duplicates;
            ReadingFrame = old.ReadingFrame;
            RSp = old.RSp;
            SearchType = 0;
            IonsMatched = old.IonsMatched;
            IonsTotal = old.IonsTotal;
            QuanType = old.QuanType;
            Deleted = old.Deleted;
            Merged = old.Merged;
            QuanData = old.QuanData;

            // Both arrays are taken from old by reference, so Description ends up with old's
            // length, not the 180 chars the constructor set, and WriteBuffer then writes that
            // length.
            Sequence = old.Sequence;
            Description = old.Description;
        }
        /// <summary>
        /// Copies every Rev2 field and shares Sequence and Description by reference in the same
        /// way.
        /// </summary>
        public void Copy(PeptideEntryRev2 old)
        {
            Peak1 = old.Peak1;
            Peak2 = old.Peak2;
            Mass = old.Mass;
            Probability = old.Probability;
            DeltaCn = old.DeltaCn;
            Weight = old.Weight;
            Score1 = old.Score1;
            Score2 = old.Score2;
            Sp = old.Sp;
            Xcorr = old.Xcorr;
            EntryId = old.EntryId;
            Match = old.Match;
            StartPos = old.StartPos;
            EndPos = old.EndPos;
            ProteinLength = old.ProteinLength;
            Database = old.Database;
            Duplicates = old.Duplicates;
            ReadingFrame = old.ReadingFrame;
            RSp = old.RSp;
            SearchType = old.SearchType;
            IonsMatched = old.IonsMatched;
            IonsTotal = old.IonsTotal;
            QuanType = old.QuanType;
            Deleted = old.Deleted;
            Merged = old.Merged;
            QuanData = old.QuanData;

            Sequence = old.Sequence;
            Description = old.Description;
        }

        /// <summary>
        /// obj must be a non-null PeptideEntry. Mass uses the header's four-decimal rounding and
        /// 0.0001 tolerance, and all other numbers must match exactly. Sequence and Description are
        /// compared as whole strings, padding included, and Peak1 and Peak2 are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            const double eps = 0.0001;

            var obj1 = (PeptideEntry)obj;

            // the mass values are different
            var mass1 = Math.Round(obj1.Mass, 4);
            var mass2 = Math.Round(Mass, 4);

            if ((mass1 < (mass2 - eps))
                || (mass1 > (mass2 + eps))
                || (obj1.Probability != Probability)
                || (obj1.DeltaCn != DeltaCn)
                || (obj1.Weight != Weight)
                || (obj1.Score1 != Score1)
                || (obj1.Score2 != Score2)
                || (obj1.Sp != Sp)
                || (obj1.Xcorr != Xcorr)
                || (obj1.EntryId != EntryId)
                || (obj1.Match != Match)
                || (obj1.StartPos != StartPos)
                || (obj1.EndPos != EndPos)
                || (obj1.ProteinLength != ProteinLength)
                || (obj1.Database != Database)
                || (obj1.Duplicates != Duplicates)
                || (obj1.ReadingFrame != ReadingFrame)
                || (obj1.RSp != RSp)
                || (obj1.SearchType != SearchType)
                || (obj1.IonsMatched != IonsMatched)
                || (obj1.IonsTotal != IonsTotal)
                || (obj1.QuanType != QuanType)
                || (obj1.Deleted != Deleted)
                || (obj1.Merged != Merged)
                || (obj1.QuanData != QuanData))
            {
                return false;
            }

            var str = new string(Sequence);
            var str2 = new string(obj1.Sequence);
            if (str != str2)
            {
                return false;
            }

            var desc = new string(Description);
            var desc2 = new string(obj1.Description);
            if (desc != desc2)
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// 328 + 104 = 432.
        /// </summary>
        public override int Size()
        {
            return base.Size() + 104;
        }

        /// <summary>
        /// Field order mirrors ConvertBuffer. The buffer must be at least Size() bytes. Sequence
        /// and Description chars are written as ASCII, one byte each.
        /// </summary>
        public void WriteBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream, System.Text.Encoding.ASCII))
                {
                    // The seven writes for each QuanEntry must total 32 bytes, the slice
                    // ConvertBuffer reads per entry, or every later field lands at the wrong
                    // offset.
                    writer.Write(Peak1.QuanValue);
                    writer.Write(Peak1.StartIntensity);
                    writer.Write(Peak1.EndIntensity);
                    writer.Write(Peak1.StartTime);
                    writer.Write(Peak1.EndTime);
                    writer.Write(Peak1.StartScan);
                    writer.Write(Peak1.EndScan);

                    writer.Write(Peak2.QuanValue);
                    writer.Write(Peak2.StartIntensity);
                    writer.Write(Peak2.EndIntensity);
                    writer.Write(Peak2.StartTime);
                    writer.Write(Peak2.EndTime);
                    writer.Write(Peak2.StartScan);
                    writer.Write(Peak2.EndScan);

                    writer.Write(Mass);
                    writer.Write(Probability);
                    writer.Write(DeltaCn);
                    writer.Write(Weight);
                    writer.Write(Score1);
                    writer.Write(Score2);
                    writer.Write(Sp);
                    writer.Write(Xcorr);
                    writer.Write(EntryId);
                    writer.Write(Match);
                    writer.Write(StartPos);
                    writer.Write(EndPos);
                    writer.Write(ProteinLength);
                    writer.Write(Database);
                    writer.Write(Duplicates);
                    writer.Write(ReadingFrame);
                    writer.Write(RSp);
                    writer.Write(SearchType);
                    writer.Write(IonsMatched);
                    writer.Write(IonsTotal);
                    writer.Write(QuanType);
                    writer.Write(Deleted);
                    writer.Write(Merged);
                    writer.Write(QuanData);

                    // With 32-byte QuanEntry writes and the default arrays, writing ends at byte
                    // 426 of the 432-byte record, and the last 6 buffer bytes stay as they were.
                    writer.Write(Sequence, 0, Sequence.Length);
                    writer.Write(Description, 0, Description.Length);
                }
            }
        }
    }
    /// <summary>
    /// 88-byte protein record: EntryId, Match and an 80-char Description, read and written in the
    /// same order, exactly filling Size().
    /// </summary>
    public class ProteinEntry
    {
        public ProteinEntry()
        {
            EntryId = 0;
            Match = 0;
            Description = new char[80];
        }

        public char[] Description { get; set; }
        public int EntryId { get; set; }
        public int Match { get; set; }

        public static bool operator ==(ProteinEntry left, ProteinEntry right)
        {
            return (object)left == null ? (object)right == null : (object)right != null && left.Equals(right);
        }

        public static bool operator !=(ProteinEntry left, ProteinEntry right)
        {
            return (object)left == null ? (object)right != null : (object)right == null || !left.Equals(right);
        }

        public void ConvertBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(memoryStream, System.Text.Encoding.ASCII))
                {
                    EntryId = reader.ReadInt32();
                    Match = reader.ReadInt32();
                    Description = reader.ReadChars(Description.Length);
                }
            }
        }
        /// <summary>
        /// obj must be a non-null ProteinEntry. Both ints and the whole Description string, padding
        /// included, must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var obj1 = (ProteinEntry)obj;

            if ((obj1.EntryId != EntryId)
                || (obj1.Match != Match))
            {
                return false;
            }

            var desc = new string(Description);
            var desc2 = new string(obj1.Description);
            if (desc != desc2)
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// 4 + 4 + 80 = 88. This holds only while Description has 80 chars, because the reader and
        /// the writer use the array's actual length.
        /// </summary>
        public int Size()
        {
            return (sizeof(int) * 2) + 80;
        }

        /// <summary>
        /// Writes the fields in ConvertBuffer's order. The fixed buffer must hold 88 bytes, and the
        /// description is written as ASCII, so it stays 80 bytes.
        /// </summary>
        public void WriteBuffer(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream, System.Text.Encoding.ASCII))
                {
                    writer.Write(EntryId);
                    writer.Write(Match);
                    writer.Write(Description, 0, Description.Length);
                }
            }
        }
    }
}
