/*
 * Holds the fixed-layout header of one search result record and converts it to and from a byte
 * buffer. ConvertBuffer and WriteBuffer use the same field order, so a buffer filled by
 * WriteBuffer reads back through ConvertBuffer. Equals, the == and != operators and Compare all
 * apply the same rules. The peptide mass is rounded to four decimals and compared with a 0.0001
 * tolerance, and intensity and lowest Sp are rounded to one decimal. Counts and flags must match
 * exactly. Search time, computer and date/time are checked only when the called object's
 * CompareLevel is AllInformation.
 */
using System;
using System.IO;
using System.Text;

namespace ThermoFisher.UnifiedSearchFile
{
    /// <summary>
    /// Mass, intensity, count, flag, Computer and DateTime members come from the base class.
    /// SearchType is serialized; CompareLevel is not.
    /// </summary>
    public class OutHeader : OutHeaderRev1
    {
        #region Constructor

        public OutHeader()
        {
            // These defaults make a new header compare on every field, including search time,
            // computer and date/time.
            SearchType = 0;
            CompareLevel = CompareInformation.AllInformation;
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Only the object on which Equals or Compare is called reads this; the other header's
        /// setting is ignored.
        /// </summary>
        public CompareInformation CompareLevel { get; set; }
        /// <summary>
        /// Stored in the buffer between Peptides and Active, but left out of Equals, Compare, Copy
        /// and ToString.
        /// </summary>
        public short SearchType { get; set; }

        #endregion

        #region "Operator Overloads"

        /// <summary>
        /// Two null references are equal, and a null is never equal to a non-null; otherwise the
        /// result is left.Equals(right).
        /// </summary>
        public static bool operator ==(OutHeader left, OutHeader right)
        {
            if(left is null)
                return right is null;
            return !(right is null) && left.Equals(right);
        }
        /// <summary>
        /// This is the exact negation of == with the same null handling, so exactly one of the two
        /// operators is true for any pair.
        /// </summary>
        public static bool operator !=(OutHeader left, OutHeader right)
        {
            if (left is null)
                return !(right is null);
            return (right is null) || !left.Equals(right);
        }

        #endregion

        #region "Public Functions"

        /// <summary>
        /// Returns an empty string when the headers match on every field Equals checks; otherwise
        /// it returns one tab-indented line per difference, and oObject must not be null. Example:
        /// masses 500.00012 and 500.00048 round to 500.0001 and 500.0005, which are 0.0004 apart,
        /// so a mass line is added. Intensities 12.34 and 12.31 both round to 12.3 and add nothing.
        /// </summary>
        public string Compare(OutHeader oObject)
        {
            string outStr = string.Empty;

            // round the mass values based on how precise the masses are
            double peptideMass1 = Math.Round(oObject.PeptideMass, 4);
            double peptideMass2 = Math.Round(PeptideMass, 4);

            double intensity = Math.Round(oObject.Intensity, 1);
            double intensity2 = Math.Round(Intensity, 1);

            double lowsp = Math.Round(oObject.LowestSp, 1);
            double lowsp2 = Math.Round(LowestSp, 1);

            // Rounded masses count as equal when they lie within 0.0001 of each other, bounds
            // included.
            double toleranceDiff = 0.0001;

            if (peptideMass1 < peptideMass2 - toleranceDiff || peptideMass1 > peptideMass2 + toleranceDiff)
            {
                outStr += string.Format("\t\tThe peptide mass values are different: {0:F5} {1:F5} \n", peptideMass1, peptideMass2);
            }

            if (intensity != intensity2)
            {
                // The message shows the unrounded values with this header's value first, while the
                // mass line puts the other header's value first.
                outStr += string.Format("\t\tThe intensity values are different: {0:F1} {1:F1} \n", Intensity, oObject.Intensity);
            }

            if (lowsp != lowsp2)
            {
                outStr += string.Format("\t\tThe lowest Sp values are different: {0:F1} {1:F1} \n", LowestSp, oObject.LowestSp);
            }

            if (oObject.Charge != Charge)
            {
                outStr += string.Format("\t\tThe charge state values are different: {0} {1} \n", Charge, oObject.Charge);
            }

            if (oObject.Duplicates != Duplicates)
            {
                outStr += string.Format("\t\tThe number of duplicate proteins values are different: {0} {1} \n", Duplicates, oObject.Duplicates);
            }

            if (oObject.MatchedPeptides != MatchedPeptides)
            {
                outStr += string.Format("\t\tThe number of matched peptides are different: {0} {1} \n", MatchedPeptides, oObject.MatchedPeptides);
            }

            if (oObject.NumAminoAcids != NumAminoAcids)
            {
                outStr += string.Format("\t\tThe number of amino acids searched are different: {0} {1} \n", NumAminoAcids, oObject.NumAminoAcids);
            }

            if (oObject.NumProteins != NumProteins)
            {
                outStr += string.Format("\t\tThe number of proteins searched are different: {0} {1} \n", NumProteins, oObject.NumProteins);
            }

            if (oObject.Peptides != Peptides)
            {
                outStr += string.Format("\t\tThe number of peptides matched are different: {0} {1} \n", Peptides, oObject.Peptides);
            }

            if (oObject.Active != Active)
            {
                outStr += string.Format("\t\tThe active flags are different: {0} {1} \n", Active, oObject.Active);
            }

            // Search time is compared exactly here, with no rounding.
            if (CompareLevel == CompareInformation.AllInformation)
            {
                // Turning the char arrays into strings compares every character up to each array's
                // length.
                var oString1 = new string(Computer);

                if (oObject.SearchTime != SearchTime)
                {
                    outStr += string.Format("\t\tThe search times are different: {0:F1} {1:F2} \n", SearchTime, oObject.SearchTime);
                }

                string oString = new string(oObject.Computer);
                if (oString1 != oString)
                {
                    outStr += string.Format("\t\tThe computer used in the searches are different: {0} {1} \n", oString1, oString);
                }

                var oString2 = new string(DateTime);
                var oString3 = new string(oObject.DateTime);
                if (oString2 != oString3)
                {
                    outStr += string.Format("\t\tThe date/time vlaues are different: {0} {1} \n", oString2, oString3);
                }
            }

            return outStr;
        }

        /// <summary>
        /// The buffer holds one double, three singles, three Int32 values and five Int16 values, 42
        /// bytes in all, followed by the Computer and DateTime characters. Both arrays are read
        /// using their current lengths, so they must already be sized before the call. A buffer too
        /// short for the fixed fields throws EndOfStreamException.
        /// </summary>
        public override void ConvertBuffer(byte[] buffer)
        {
            using (var iByte = new MemoryStream(buffer))
            {
                // ASCII decoding reads one byte per character.
                using (var memRead = new BinaryReader(iByte, Encoding.ASCII))
                {
                    PeptideMass = memRead.ReadDouble();
                    Intensity = memRead.ReadSingle();
                    LowestSp = memRead.ReadSingle();
                    SearchTime = memRead.ReadSingle();

                    MatchedPeptides = memRead.ReadInt32();
                    NumAminoAcids = memRead.ReadInt32();
                    NumProteins = memRead.ReadInt32();

                    Charge = memRead.ReadInt16();
                    Duplicates = memRead.ReadInt16();
                    Peptides = memRead.ReadInt16();
                    SearchType = memRead.ReadInt16();
                    Active = memRead.ReadInt16();

                    Computer = memRead.ReadChars(Computer.Length);
                    DateTime = memRead.ReadChars(DateTime.Length);
                }
            }
        }

        /// <summary>
        /// Upgrades a revision-1 header by copying its numeric fields and the Active flag.
        /// SearchType, CompareLevel, Computer and DateTime keep their current values.
        /// </summary>
        public void Copy(OutHeaderRev1 old)
        {
            PeptideMass = old.PeptideMass;
            Intensity = old.Intensity;
            LowestSp = old.LowestSp;
            SearchTime = old.SearchTime;

            Charge = old.Charge;
            Duplicates = old.Duplicates;
            MatchedPeptides = old.MatchedPeptides;
            NumAminoAcids = old.NumAminoAcids;
            NumProteins = old.NumProteins;
            Peptides = old.Peptides;
            Active = old.Active;
        }

        /// <summary>
        /// Returns false at the first difference, using the same rules as Compare. obj is cast to
        /// OutHeader, so it must be a non-null OutHeader.
        /// </summary>
        public override bool Equals(object obj)
        {
            // round the mass values based on how precise the masses are
            OutHeader oObject = (OutHeader)obj;
            double newPeptideMass1 = Math.Round(oObject.PeptideMass, 4);
            double newPeptideMass2 = Math.Round(PeptideMass, 4);

            double oIntensity = Math.Round(oObject.Intensity, 1);
            double newIntensity = Math.Round(Intensity, 1);

            double oLowestSp = Math.Round(oObject.LowestSp, 1);
            double newLowestSp = Math.Round(LowestSp, 1);

            double toleranceDiff = 0.0001;
            // Example: 250.12341 and 250.12344 both round to 250.1234 and pass. 250.1234 against
            // 250.1238 fails because they are 0.0004 apart.
            if (newPeptideMass1 >= newPeptideMass2 - toleranceDiff &&
                newPeptideMass1 <= newPeptideMass2 + toleranceDiff &&
                oIntensity == newIntensity &&
                oLowestSp == newLowestSp &&
                oObject.Charge == Charge &&
                oObject.Duplicates == Duplicates &&
                oObject.MatchedPeptides == MatchedPeptides &&
                oObject.NumAminoAcids == NumAminoAcids &&
                oObject.NumProteins == NumProteins &&
                oObject.Peptides == Peptides &&
                oObject.Active == Active)
            {

                // Any other level returns true here without looking at search time, computer or
                // date/time.
                if (CompareLevel == CompareInformation.AllInformation)
                {
                    if (oObject.SearchTime != SearchTime)
                    {
                        return false;
                    }

                    var oString1 = new string(Computer);
                    var oString = new string(oObject.Computer);
                    if (oString1 != oString)
                    {
                        return false;
                    }

                    var oString2 = new string(DateTime);
                    var oString3 = new string(oObject.DateTime);
                    if (oString2 != oString3)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// UnifiedFile.WriteOut allocates its write buffer from this value, so it must cover every
        /// byte WriteBuffer emits.
        /// </summary>
        public override int Size()
        {
            return base.Size() + 4;  // add one more item
        }

        /// <summary>
        /// Lists mass, intensity, lowest Sp, the counts and the Active flag, one per line, with a
        /// blank line at the end. Search time, search type, computer and date/time are not
        /// included, and Active prints Yes only when it equals 1.
        /// </summary>
        public override string ToString()
        {
            string oStr = string.Empty;
            string oString = string.Format(" Peptide mass {0:F5}\n", PeptideMass);
            oStr += oString;

            oString = string.Format(" Intensity {0:F1}\n", Intensity);
            oStr += oString;

            oString = string.Format(" Lowest Sp {0:F3}\n", LowestSp);
            oStr += oString;

            oString = string.Format(" Charge {0}\n", Charge);
            oStr += oString;

            oString = string.Format(" Number of duplicates {0}\n", Duplicates);
            oStr += oString;

            oString = string.Format("  Number of matched peptides {0}\n", MatchedPeptides);
            oStr += oString;

            oString = string.Format("  Number of amino acids {0}\n", NumAminoAcids);
            oStr += oString;

            oString = string.Format("  Number of proteins {0}\n", NumProteins);
            oStr += oString;

            oString = string.Format("  Number of peptides {0}\n", Peptides);
            oStr += oString;

            oString = string.Format(" Active {0}\n", Active == 1 ? "Yes" : "No");
            oStr += oString;

            oStr += "\n";
            return oStr;
        }

        /// <summary>
        /// The MemoryStream wraps the caller's array and cannot grow, so writing past its end
        /// throws NotSupportedException. Disposing the writer flushes every byte into that array.
        /// </summary>
        public void WriteBuffer(byte[] buffer)
        {
            using (var oStream = new MemoryStream(buffer))
            {
                // Characters outside ASCII are written as '?'.
                using (var memWrite = new BinaryWriter(oStream, Encoding.ASCII))
                {
                    memWrite.Write(PeptideMass);
                    memWrite.Write(Intensity);
                    memWrite.Write(LowestSp);
                    memWrite.Write(SearchTime);

                    memWrite.Write(MatchedPeptides);
                    memWrite.Write(NumAminoAcids);
                    memWrite.Write(NumProteins);

                    memWrite.Write(Charge);
                    memWrite.Write(Duplicates);
                    memWrite.Write(Peptides);
                    memWrite.Write(SearchType);
                    memWrite.Write(Active);

                    // Chars are written as ASCII, so the byte count matches the array length.
                    memWrite.Write(Computer, 0, Computer.Length);
                    memWrite.Write(DateTime, 0, DateTime.Length);
                }
            }
        }
        #endregion
    }
}
