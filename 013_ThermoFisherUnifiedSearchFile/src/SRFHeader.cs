/*
 * Holds one Unified Search File header as typed fields inherited from SRFHeaderRev1 and converts
 * it to and from a flat byte layout. ConvertBuffer fills the fields from a byte array, and
 * WriteBuffer writes them back in exactly the same order, with the text fields as fixed-length
 * ASCII char arrays. The constructor sets the Modifications length to 640, and both buffer methods
 * read that same inherited length, so it fixes the layout. Copy brings an older Rev1 header into
 * this form. Equals, the == and != operators and Compare check two headers field by field, with
 * CompareLevel deciding whether the Date stamp counts. ToString renders a readable summary of a
 * subset of the fields.
 */
using System;
using System.IO;
using System.Text;


namespace ThermoFisher.UnifiedSearchFile
{
	/// <summary>
	/// class to hold header information stored in a Unified Search File (SRF)
	/// </summary>
	public class SRFHeader : SRFHeaderRev1
	{
		#region Constructors

		/// <summary>
		/// default constructor
		/// </summary>
		public SRFHeader () : base ()
		{
			// Equals reads this setting from the header it is called on. With AllInformation, a
			// differing Date makes two headers unequal; with any other level, Date is ignored.
			CompareLevel = CompareInformation.AllInformation;

			// ConvertBuffer and WriteBuffer both take the Modifications field size from this
			// inherited length, so 640 here fixes how many bytes that field occupies in the buffer
			// layout.
			_modificationsLength = 640;
			// Allocated at exactly that length so that WriteBuffer can emit all 640 chars of a
			// fresh header without throwing. This constructor sets no other text array.
			Modifications = new char [_modificationsLength];
		} // end constructor



		#endregion



		#region Attributes


		/// <summary>
		/// holds value used to determine how to compare two headers
		/// </summary>
		public CompareInformation CompareLevel
		{
			// Only Equals consults this value. Copy does not carry it over, and Compare and
			// ToString ignore it.
			get; set;
		} // end property CompareLevel



		#endregion



		#region Operators

		// returns true if left.Equal(right)
		/// <summary>
		/// == operator <br />
		///  also operates on null objects
		/// </summary>
		/// <param name="left">left hand parameter</param>
		/// <param name="right">right hand parameter</param>
		/// <returns>
		///		TRUE - when left == right
		///		FALSE - when left != right
		/// </returns>
		public static bool operator == (SRFHeader left, SRFHeader right)
		{
			// Two nulls are equal, and a null is never equal to a non-null header. Equals is only
			// called when both sides exist, so it never receives null from here. Because Equals
			// uses left's CompareLevel, a == b and b == a can disagree when the two headers have
			// different levels and different dates.
			if (left is null)
				return (right is null);			// if right is null then true, if not null then false
			else
				return (!(right is null) && left.Equals (right));
		} // end operator ==

		/// <summary>
		/// != operator
		///  also operates on null objects
		/// </summary>
		/// <param name="left">left hand parameter</param>
		/// <param name="right">right hand parameter</param>
		/// <returns>
		///		TRUE - when left != right
		///		FALSE - when left == right
		/// </returns>
		public static bool operator != (SRFHeader left, SRFHeader right)
		{
			// Always the negation of left == right for the same arguments, including both null
			// cases. This is why the two operators must be changed together.
			if (left is null)
				return (!(right is null));			// if right is not null then true, if null then false
			else
				return (right is null || !left.Equals (right));
		} // end operator !=

		#endregion



		#region Methods


		/// <summary>
		/// compares this header to the passed in header and returns a string
		/// giving the differences between the two headers
		/// </summary>
		/// <param name="obj"> header used to compare this one with </param>
		/// <returns> string detailing the differences between this header and the passed in header</returns>
		public string Compare (Object obj)
		{
			// Starts empty, so string.Empty means none of the fields checked below differ. Each
			// difference appends a fragment beginning with a space, so the result is one long line
			// rather than separate lines.
			string returnMessage = string.Empty;
			// The argument must be a non-null SRFHeader. Any other type throws
			// InvalidCastException at this cast. A null passes the cast but throws
			// NullReferenceException at the first field access.
			SRFHeader compareTo = (SRFHeader)obj;

			// compare General information
			if (compareTo.FragmentTolerance != FragmentTolerance)
				returnMessage += string.Format (" the fragment tolerance values are different: {0:F4} {1:F4}", FragmentTolerance, compareTo.FragmentTolerance);
			// In every message this header's value comes first and the argument's value second.
			// For example, 0.5 here and 0.25 in the argument append " the fragment tolerance low
			// resolution values are different: 0.5000 0.2500".
			if (compareTo.FragmentToleranceLoRes != FragmentToleranceLoRes)
				returnMessage += string.Format (" the fragment tolerance low resolution values are different: {0:F4} {1:F4}", FragmentToleranceLoRes, compareTo.FragmentToleranceLoRes);
			if (compareTo.FragmentToleranceHiRes != FragmentToleranceHiRes)
				returnMessage += string.Format (" the fragment tolerance high resolution values are different: {0:F4} {1:F4}", FragmentToleranceHiRes, compareTo.FragmentToleranceHiRes);
			if (compareTo.IntensityThreshold != IntensityThreshold)
				returnMessage += string.Format (" the charge intensity threshold values are different: {0:F2} {1:F2}", IntensityThreshold, compareTo.IntensityThreshold);
			// Floats are compared with exact inequality, but the messages print only four
			// decimals. For example, 0.10001 and 0.10002 produce a message whose two numbers both
			// read 0.1000.
			if (compareTo.PeptideTolerance != PeptideTolerance)
				returnMessage += string.Format (" the peptide tolerance values are different: {0:F4} {1:F4}", PeptideTolerance, compareTo.PeptideTolerance);
			if (compareTo.PeptideToleranceLoRes != PeptideToleranceLoRes)
				returnMessage += string.Format (" the peptide tolerance low resolution values are different: {0:F4} {1:F4}", PeptideToleranceLoRes, compareTo.PeptideToleranceLoRes);
			if (compareTo.PeptideToleranceHiRes != PeptideToleranceHiRes)
				returnMessage += string.Format (" the peptide tolerance high resolution values are different: {0:F4} {1:F4}", PeptideToleranceHiRes, compareTo.PeptideToleranceHiRes);
			if (compareTo.PrecursorTolerance != PrecursorTolerance)
				returnMessage += string.Format (" the precursor tolerance values are different: {0:F4} {1:F4}", PrecursorTolerance, compareTo.PrecursorTolerance);
			if (compareTo.PrecursorToleranceLoRes != PrecursorToleranceLoRes)
				returnMessage += string.Format (" the precursor tolerance low resolution values are different: {0:F4} {1:F4}", PrecursorToleranceLoRes, compareTo.PrecursorToleranceLoRes);
			if (compareTo.PrecursorToleranceHiRes != PrecursorToleranceHiRes)
				returnMessage += string.Format (" the precursor tolerance high resolution values are different: {0:F4} {1:F4}", PrecursorToleranceHiRes, compareTo.PrecursorToleranceHiRes);
			if (compareTo.SignalToNoise != SignalToNoise)
				returnMessage += string.Format (" the signal to noise values are different: {0:F4} {1:F4}", SignalToNoise, compareTo.SignalToNoise);
			if (compareTo.LowMass != LowMass)
				returnMessage += string.Format (" the low mass values are different: {0:F4} {1:F4}", LowMass, compareTo.LowMass);
			if (compareTo.LowPi != LowPi)
				returnMessage += string.Format (" the low pI values are different: {0:F4} {1:F4}", LowPi, compareTo.LowPi);
			if (compareTo.HighMass != HighMass)
				returnMessage += string.Format (" the high mass values are different: {0:F4} {1:F4}", HighMass, compareTo.HighMass);
			if (compareTo.HighPi != HighPi)
				returnMessage += string.Format (" the high pI values are different: {0:F4} {1:F4}", HighPi, compareTo.HighPi);
			if (compareTo.QuanMassDifference != QuanMassDifference)
				returnMessage += string.Format (" the quan mass difference values are different: {0:F4} {1:F4}", QuanMassDifference, compareTo.QuanMassDifference);
			if (compareTo.QuanMassTolerance != QuanMassTolerance)
				returnMessage += string.Format (" the quan mass tolerance values are different: {0:F4} {1:F4}", QuanMassTolerance, compareTo.QuanMassTolerance);
			if (compareTo.QuanThreshold != QuanThreshold)
				returnMessage += string.Format (" the quan threshold values are different: {0:F4} {1:F4}", QuanThreshold, compareTo.QuanThreshold);
			if (compareTo.QuanTimeWindow != QuanTimeWindow)
				returnMessage += string.Format (" the quan time window values are different: {0:F4} {1:F4}", QuanTimeWindow, compareTo.QuanTimeWindow);
			// From here on the integer and short fields print with default formatting rather than
			// a fixed number of decimals.
			if (compareTo.Version != Version)
				returnMessage += string.Format (" the version values are different: {0} {1}", Version, compareTo.Version);
			if (compareTo.Entries != Entries)
				returnMessage += string.Format (" the entries values are different: {0} {1}", Entries, compareTo.Entries);
			if (compareTo.NumberOfParamsLines != NumberOfParamsLines)
				returnMessage += string.Format (" the number of params file lines values are different: {0} {1}", NumberOfParamsLines, compareTo.NumberOfParamsLines);
			if (compareTo.NumberOfSNPeaks != NumberOfSNPeaks)
				returnMessage += string.Format (" the number of signal to noise peaks values are different: {0} {1}", NumberOfSNPeaks, compareTo.NumberOfSNPeaks);
			if (compareTo.TypeOfData != TypeOfData)
				returnMessage += string.Format (" the type of data values are different: {0} {1}", TypeOfData, compareTo.TypeOfData);
			if (compareTo.GroupCount != GroupCount)
				returnMessage += string.Format (" the group count values are different: {0} {1}", GroupCount, compareTo.GroupCount);
			if (compareTo.GroupScan != GroupScan)
				returnMessage += string.Format (" the group scan values are different: {0} {1}", GroupScan, compareTo.GroupScan);
			if (compareTo.IonCount != IonCount)
				returnMessage += string.Format (" the ion count values are different: {0} {1}", IonCount, compareTo.IonCount);
			if (compareTo.FirstScan != FirstScan)
				returnMessage += string.Format (" the first scan values are different: {0} {1}", FirstScan, compareTo.FirstScan);
			if (compareTo.LastScan != LastScan)
				returnMessage += string.Format (" the last scan values are different: {0} {1}", LastScan, compareTo.LastScan);
			if (compareTo.FragmentMassMode != FragmentMassMode)
				returnMessage += string.Format (" the fragment mass mode values are different: {0} {1}", FragmentMassMode, compareTo.FragmentMassMode);
			if (compareTo.FragmentMassType != FragmentMassType)
				returnMessage += string.Format (" the fragment mass type values are different: {0} {1}", FragmentMassType, compareTo.FragmentMassType);
			if (compareTo.ParentMassMode != ParentMassMode)
				returnMessage += string.Format (" the parent mass mode values are different: {0} {1}", ParentMassMode, compareTo.ParentMassMode);
			if (compareTo.ParentMassType != ParentMassType)
				returnMessage += string.Format (" the parent mass type values are different: {0} {1}", ParentMassType, compareTo.ParentMassType);
			if (compareTo.SortPeptide != SortPeptide)
				returnMessage += string.Format (" the sort peptide values are different: {0} {1}", SortPeptide, compareTo.SortPeptide);
			if (compareTo.SortProtein != SortProtein)
				returnMessage += string.Format (" the sort protein values are different: {0} {1}", SortProtein, compareTo.SortProtein);
			if (compareTo.PrecursorMassMode != PrecursorMassMode)
				returnMessage += string.Format (" the precursor mass mode values are different: {0} {1}", PrecursorMassMode, compareTo.PrecursorMassMode);
			if (compareTo.ProbabilityPresent != ProbabilityPresent)
				returnMessage += string.Format (" the probability present flag values are different: {0} {1}", ProbabilityPresent, compareTo.ProbabilityPresent);

			// Text fields are compared as whole strings built from the full arrays, so trailing
			// '\0' padding counts. For example, "abc" padded with nulls differs from "abc" padded
			// with spaces, and arrays of different lengths always differ. The padding is copied
			// into the message untrimmed, unlike in ToString.
			string code = new string(Code);
			string cCode = new string(compareTo.Code);
			if (code != cCode)
				returnMessage += string.Format (" the code values are different: {0} {1}", code, cCode);
			string comment = new string(Comment);
			string cComment = new string (compareTo.Comment);
			if (comment != cComment)
				returnMessage += string.Format (" the comment values are different: {0} {1}", comment, cComment);
			string email = new string(Email);
			string cEmail = new string (compareTo.Email);
			if (email != cEmail)
				returnMessage += string.Format (" the e-mail values are different: {0} {1}", email, cEmail);
			string enzyme = new string(Enzyme);
			string cEnzyme = new string (compareTo.Enzyme);
			if (enzyme != cEnzyme)
				returnMessage += string.Format (" the enzyme values are different: {0} {1}", enzyme, cEnzyme);
			string ionSeries = new string(IonSeries);
			string cIonSeries = new string (compareTo.IonSeries);
			if (ionSeries != cIonSeries)
				returnMessage += string.Format (" the ion series values are different: {0} {1}", ionSeries, cIonSeries);
			string instrument = new string(Instrument);
			string cInstrument = new string (compareTo.Instrument);
			if (instrument != cInstrument)
				returnMessage += string.Format (" the instrument values are different: {0} {1}", instrument, cInstrument);
			string modifications = new string(Modifications);
			string cModifications = new string (compareTo.Modifications);
			if (modifications != cModifications)
				returnMessage += string.Format (" the modification values are different: {0} {1}", modifications, cModifications);
			string opperator = new string(Operator);
			string cOpperator = new string (compareTo.Operator);
			if (opperator != cOpperator)
				returnMessage += string.Format (" the operator values are different: {0} {1}", opperator, cOpperator);
			string residue = new string(Residue);
			string cResidue = new string (compareTo.Residue);
			if (residue != cResidue)
				returnMessage += string.Format (" the residue values are different: {0} {1}", residue, cResidue);
			string resultFilters = new string(ResultsFilters);
			string cResultFilters = new string (compareTo.ResultsFilters);
			if (resultFilters != cResultFilters)
				returnMessage += string.Format (" the results filters values are different: {0} {1}", resultFilters, cResultFilters);
			string analysisFile = new string(AnalysisFile);
			string cAnalisysFile = new string (compareTo.AnalysisFile);
			if (analysisFile != cAnalisysFile)
				returnMessage += string.Format (" the analysis file values are different: {0} {1}", analysisFile, cAnalisysFile);
			string database1 = new string(Database1);
			string cDatabase1 = new string (compareTo.Database1);
			if (database1 != cDatabase1)
				returnMessage += string.Format (" the database 1 values are different: {0} {1}", database1, cDatabase1);
			string database2 = new string(Database2);
			string cDatabase2 = new string (compareTo.Database2);
			if (database2 != cDatabase2)
				returnMessage += string.Format (" the database 2 values are different: {0} {1}", database2, cDatabase2);
			string dtaLogFile = new string(DtaLogFile);
			string cDtaLogFile = new string (compareTo.DtaLogFile);
			if (dtaLogFile != cDtaLogFile)
				returnMessage += string.Format (" the dta log file values are different: {0} {1}", dtaLogFile, cDtaLogFile);
			string otherLogFile = new string(OtherLogFile);
			string cOtherLogFile = new string (compareTo.OtherLogFile);
			if (otherLogFile != cOtherLogFile)
				returnMessage += string.Format (" the other log file values are different: {0} {1}", otherLogFile, cOtherLogFile);
			string paramsFile = new string(ParamsFile);
			string cParamsFile = new string (compareTo.ParamsFile);
			if (paramsFile != cParamsFile)
				returnMessage += string.Format (" the params file values are different: {0} {1}", paramsFile, cParamsFile);
			string searchLogFile = new string(SearchLogFile);
			string cSearchLogFile = new string (compareTo.SearchLogFile);
			if (searchLogFile != cSearchLogFile)
				returnMessage += string.Format (" the search log file values are different: {0} {1}", searchLogFile, cSearchLogFile);

			// The file positions, Date, QuanScanWindow, QuanSmoothing, QuanType, Reprocessed and
			// UseZoomScanData are never checked above. An empty result can therefore come back for
			// two headers that Equals still reports as different.
			return returnMessage;
		} // end Compare


		/// <summary>
		/// populates the class from a buffer read from a file
		/// </summary>
		/// <param name="buffer">buffer read from a file</param>
		public override void ConvertBuffer (byte [] buffer)
		{
			// BinaryReader decodes numbers as little-endian on every platform. With ASCII
			// encoding, each char field consumes one byte per char, and bytes above 0x7F decode as
			// '?'. The read order below is the layout itself and must match WriteBuffer step for
			// step, since nothing in the data marks where a field ends.
			using (MemoryStream ms = new MemoryStream (buffer))
			using (BinaryReader br = new BinaryReader (ms, Encoding.ASCII))
			{
				// Nineteen 4-byte floats come first and occupy bytes 0 through 75 of the buffer.
				FragmentTolerance = br.ReadSingle();
				FragmentToleranceLoRes = br.ReadSingle();
				FragmentToleranceHiRes = br.ReadSingle();
				IntensityThreshold = br.ReadSingle();
				PeptideTolerance = br.ReadSingle();
				PeptideToleranceLoRes = br.ReadSingle();
				PeptideToleranceHiRes = br.ReadSingle();
				PrecursorTolerance = br.ReadSingle();
				PrecursorToleranceLoRes = br.ReadSingle();
				PrecursorToleranceHiRes = br.ReadSingle();
				SignalToNoise = br.ReadSingle();
				LowMass = br.ReadSingle();
				LowPi = br.ReadSingle();
				HighMass = br.ReadSingle();
				HighPi = br.ReadSingle();
				QuanMassDifference = br.ReadSingle();
				QuanMassTolerance = br.ReadSingle();
				QuanThreshold = br.ReadSingle();
				QuanTimeWindow = br.ReadSingle();
				// Sixteen 4-byte integers follow at bytes 76 through 139, starting with the five
				// file positions.
				FilePosDtaLog = br.ReadInt32();
				FilePosOtherLog = br.ReadInt32();
				FilePosIndex = br.ReadInt32();
				FilePosSequestLog = br.ReadInt32();
				FilePosSequestParams = br.ReadInt32();
				Version = br.ReadInt32();
				// Date is read as a raw 32-bit integer, and ToString prints it only as that
				// number.
				Date = br.ReadInt32();
				Entries = br.ReadInt32();
				NumberOfParamsLines = br.ReadInt32();
				NumberOfSNPeaks = br.ReadInt32();
				TypeOfData = br.ReadInt32();
				GroupCount = br.ReadInt32();
				GroupScan = br.ReadInt32();
				IonCount = br.ReadInt32();
				FirstScan = br.ReadInt32();
				LastScan = br.ReadInt32();
				// Thirteen 2-byte shorts occupy bytes 140 through 165, so the first text field,
				// Code, starts at byte 166.
				FragmentMassMode = br.ReadInt16();
				FragmentMassType = br.ReadInt16();
				ParentMassMode = br.ReadInt16();
				ParentMassType = br.ReadInt16();
				PrecursorMassMode = br.ReadInt16();
				QuanScanWindow = br.ReadInt16();
				QuanSmoothing = br.ReadInt16();
				QuanType = br.ReadInt16();
				SortPeptide = br.ReadInt16();
				SortProtein = br.ReadInt16();
				ProbabilityPresent = br.ReadInt16();
				Reprocessed = br.ReadInt16();
				UseZoomScanData = br.ReadInt16();
				// Each text field takes as many bytes as its inherited length. If the buffer ends
				// early, ReadChars returns shorter arrays, possibly empty, instead of throwing.
				// The numeric reads above throw EndOfStreamException in the same situation.
				Code = br.ReadChars (_codeLength);
				Comment = br.ReadChars (_commentLength);
				Email = br.ReadChars (_emailLength);
				Enzyme = br.ReadChars (_enzymeLength);
				IonSeries = br.ReadChars (_ionSeriesLength);
				Instrument = br.ReadChars (_instrumentLength);
				// Reads exactly _modificationsLength chars. If that length changes between writing
				// a buffer and reading it back, every field after this one is misaligned.
				Modifications = br.ReadChars (_modificationsLength);
				Operator = br.ReadChars (_operatorLength);
				Residue = br.ReadChars (_residueLength);
				ResultsFilters = br.ReadChars (_resultsFiltersLength);
				// The seven file-name fields share one length and sit back to back in this order,
				// ending with SearchLogFile.
				AnalysisFile = br.ReadChars (_fileLength);
				Database1 = br.ReadChars (_fileLength);
				Database2 = br.ReadChars (_fileLength);
				DtaLogFile = br.ReadChars (_fileLength);
				OtherLogFile = br.ReadChars (_fileLength);
				ParamsFile = br.ReadChars (_fileLength);
				SearchLogFile = br.ReadChars (_fileLength);
			}
		} // end ConvertBuffer


		/// <summary>
		/// copies an older header format into this header
		/// </summary>
		/// <param name="old">older header to copy from</param>
		public void Copy (SRFHeaderRev1 old)
		{
			// Copies every numeric field and eight of the text fields from the Rev1 header, and
			// throws NullReferenceException if old is null. IonSeries, Modifications, Residue,
			// ResultsFilters and the five file fields other than the databases are not assigned.
			// They keep whatever this header already held, such as the 640-char Modifications
			// array from the constructor.
			FragmentTolerance = old.FragmentTolerance;
			FragmentToleranceLoRes = old.FragmentToleranceLoRes;
			FragmentToleranceHiRes = old.FragmentToleranceHiRes;
			IntensityThreshold = old.IntensityThreshold;
			PeptideTolerance = old.PeptideTolerance;
			PeptideToleranceLoRes = old.PeptideToleranceLoRes;
			PeptideToleranceHiRes = old.PeptideToleranceHiRes;
			PrecursorTolerance = old.PrecursorTolerance;
			PrecursorToleranceLoRes = old.PrecursorToleranceLoRes;
			PrecursorToleranceHiRes = old.PrecursorToleranceHiRes;
			SignalToNoise = old.SignalToNoise;
			LowMass = old.LowMass;
			LowPi = old.LowPi;
			HighMass = old.HighMass;
			HighPi = old.HighPi;
			QuanMassDifference = old.QuanMassDifference;
			QuanMassTolerance = old.QuanMassTolerance;
			QuanThreshold = old.QuanThreshold;
			QuanTimeWindow = old.QuanTimeWindow;
			FilePosDtaLog = old.FilePosDtaLog;
			FilePosOtherLog = old.FilePosOtherLog;
			FilePosIndex = old.FilePosIndex;
			FilePosSequestLog = old.FilePosSequestLog;
			FilePosSequestParams = old.FilePosSequestParams;
			Date = old.Date;
			Entries = old.Entries;
			Version = old.Version;
			NumberOfParamsLines = old.NumberOfParamsLines;
			NumberOfSNPeaks = old.NumberOfSNPeaks;
			TypeOfData = old.TypeOfData;
			GroupCount = old.GroupCount;
			GroupScan = old.GroupScan;
			IonCount = old.IonCount;
			FirstScan = old.FirstScan;
			LastScan = old.LastScan;
			FragmentMassMode = old.FragmentMassMode;
			FragmentMassType = old.FragmentMassType;
			ParentMassMode = old.ParentMassMode;
			ParentMassType = old.ParentMassType;
			PrecursorMassMode = old.PrecursorMassMode;
			QuanScanWindow = old.QuanScanWindow;
			QuanSmoothing = old.QuanSmoothing;
			QuanType = old.QuanType;
			SortPeptide = old.SortPeptide;
			SortProtein = old.SortProtein;
			ProbabilityPresent = old.ProbabilityPresent;
			Reprocessed = old.Reprocessed;
			UseZoomScanData = old.UseZoomScanData;
			// The copied arrays keep the lengths they had in old. WriteBuffer later writes each
			// one using this class's length field, and it throws ArgumentException for any array
			// shorter than that length.
			Code = old.Code;
			Comment = old.Comment;
			Database1 = old.Database1;
			Database2 = old.Database2;
			Email = old.Email;
			Enzyme = old.Enzyme;
			Instrument = old.Instrument;
			Operator = old.Operator;
		}


		/// <summary>
		/// compares this header to the passed in header
		/// </summary>
		/// <param name="obj">header used to compare this one with</param>
		/// <returns>
		///		TRUE - headers are equal
		///		FALSE - headers are different
		/// </returns>
		public override bool Equals (Object obj)
		{
			// Same precondition as Compare: obj must be a non-null SRFHeader, or this cast or the
			// first field access throws instead of returning false. The == and != operators screen
			// out nulls before calling here.
			SRFHeader compareTo = (SRFHeader)obj;

			// Every field except Date takes part, including the file positions. The char array
			// fields are compared by their contents.
			if ((compareTo.FragmentTolerance == FragmentTolerance) &&
				(compareTo.FragmentToleranceLoRes == FragmentToleranceLoRes) &&
				(compareTo.FragmentToleranceHiRes == FragmentToleranceHiRes) &&
				(compareTo.IntensityThreshold == IntensityThreshold) &&
				(compareTo.PeptideTolerance == PeptideTolerance) &&
				(compareTo.PeptideToleranceLoRes == PeptideToleranceLoRes) &&
				(compareTo.PeptideToleranceHiRes == PeptideToleranceHiRes) &&
				(compareTo.PrecursorTolerance == PrecursorTolerance) &&
				(compareTo.PrecursorToleranceLoRes == PrecursorToleranceLoRes) &&
				(compareTo.PrecursorToleranceHiRes == PrecursorToleranceHiRes) &&
				(compareTo.SignalToNoise == SignalToNoise) &&
				(compareTo.LowMass == LowMass) &&
				(compareTo.LowPi == LowPi) &&
				(compareTo.HighMass == HighMass) &&
				(compareTo.HighPi == HighPi) &&
				(compareTo.QuanMassDifference == QuanMassDifference) &&
				(compareTo.QuanMassTolerance == QuanMassTolerance) &&
				(compareTo.QuanThreshold == QuanThreshold) &&
				(compareTo.QuanTimeWindow == QuanTimeWindow) &&
				(compareTo.FilePosDtaLog == FilePosDtaLog) &&
				(compareTo.FilePosOtherLog == FilePosOtherLog) &&
				(compareTo.FilePosIndex == FilePosIndex) &&
				(compareTo.FilePosSequestLog == FilePosSequestLog) &&
				(compareTo.FilePosSequestParams == FilePosSequestParams) &&
				(compareTo.Version == Version) &&
				(compareTo.Entries == Entries) &&
				(compareTo.NumberOfParamsLines == NumberOfParamsLines) &&
				(compareTo.NumberOfSNPeaks == NumberOfSNPeaks) &&
				(compareTo.TypeOfData == TypeOfData) &&
				(compareTo.GroupCount == GroupCount) &&
				(compareTo.GroupScan == GroupScan) &&
				(compareTo.IonCount == IonCount) &&
				(compareTo.FirstScan == FirstScan) &&
				(compareTo.LastScan == LastScan) &&
				(compareTo.FragmentMassMode == FragmentMassMode) &&
				(compareTo.FragmentMassType == FragmentMassType) &&
				(compareTo.ParentMassMode == ParentMassMode) &&
				(compareTo.ParentMassType == ParentMassType) &&
				(compareTo.PrecursorMassMode == PrecursorMassMode) &&
				(compareTo.QuanScanWindow == QuanScanWindow) &&
				(compareTo.QuanSmoothing == QuanSmoothing) &&
				(compareTo.QuanType == QuanType) &&
				(compareTo.SortPeptide == SortPeptide) &&
				(compareTo.SortProtein == SortProtein) &&
				(compareTo.ProbabilityPresent == ProbabilityPresent) &&
				(compareTo.Reprocessed == Reprocessed) &&
				(compareTo.UseZoomScanData == UseZoomScanData) &&
				SameChars (compareTo.Code, Code) &&
				SameChars (compareTo.Comment, Comment) &&
				SameChars (compareTo.Email, Email) &&
				SameChars (compareTo.Enzyme, Enzyme) &&
				SameChars (compareTo.IonSeries, IonSeries) &&
				SameChars (compareTo.Instrument, Instrument) &&
				SameChars (compareTo.Modifications, Modifications) &&
				SameChars (compareTo.Operator, Operator) &&
				SameChars (compareTo.Residue, Residue) &&
				SameChars (compareTo.ResultsFilters, ResultsFilters) &&
				SameChars (compareTo.AnalysisFile, AnalysisFile) &&
				SameChars (compareTo.Database1, Database1) &&
				SameChars (compareTo.Database2, Database2) &&
				SameChars (compareTo.DtaLogFile, DtaLogFile) &&
				SameChars (compareTo.OtherLogFile, OtherLogFile) &&
				SameChars (compareTo.ParamsFile, ParamsFile) &&
				SameChars (compareTo.SearchLogFile, SearchLogFile))
			{
				// The level consulted is this header's, not the argument's. When the levels and
				// dates differ, a.Equals(b) can be false while b.Equals(a) is true.
				if (CompareLevel == CompareInformation.AllInformation)
				{
					// the date stamp is only compared when comparing all information
					if (compareTo.Date != Date)
						return false;
				} // end  if got this far then they are equal

				return true;
			} // end if compareTo.FragmentTolerance

			// Reached when any field in the condition differs. Floats use exact equality, so a NaN
			// in any float field makes even a header compared with itself end up here.
			return false;
		} // end Equals


		/// <summary>
		/// compares two char arrays by their contents
		/// </summary>
		private static bool SameChars (char [] a, char [] b)
		{
			// The same reference, including both arrays being null, counts as equal before any
			// length check.
			if (ReferenceEquals (a, b))
				return true;
			// One null side or different lengths means unequal. For example, a 10-char and a
			// 12-char array differ even if the extra two chars are '\0'.
			if (a == null || b == null || a.Length != b.Length)
				return false;
			// Ordinal char-by-char comparison with no trimming; the first mismatch returns false
			// at once.
			for (int i = 0; i < a.Length; i++)
				if (a [i] != b [i])
					return false;
			return true;
		} // end SameChars


		/// <summary>
		/// returns hash value for class
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode ()
		{
			return base.GetHashCode();
		} // end GetHashCode


		/// <summary>
		/// returns the size of the class
		/// </summary>
		/// <returns>size of the class</returns>
		public override int Size ()
		{
			// A buffer passed to WriteBuffer must hold every byte written there. A MemoryStream
			// over a fixed array cannot grow, and a write past its end throws
			// NotSupportedException.
			return base.Size() + 384;
		} // end Size


		/// <summary>
		/// returns a string containing the header information
		/// </summary>
		/// <returns>header information as text</returns>
		public override string ToString ()
		{
			// Builds the text by concatenation. The text opens with one blank line, and every line
			// after it starts with a space and ends with '\n'.
			string printString = string.Empty;

			printString += "\n";
			string output = string.Format (" File version: {0}\n", Version);
			printString += output;
			output = string.Format (" Entries in file: {0}\n", Entries);
			printString += output;
			output = string.Format (" Date: {0}\n", Date);
			printString += output;

			// Trims '\0' from both ends first and '\r' second. So "abc\r\0\0" becomes "abc", but
			// "abc\0\r" becomes "abc\0", because the '\r' was still outermost when the nulls were
			// trimmed.
			string database1 = new string (Database1);
			database1 = database1.Trim ('\0');
			database1 = database1.Trim ('\r');
			output = string.Format (" Database 1: {0}\n", database1);
			printString += output;

			string database2 = new string (Database2);
			database2 = database2.Trim ('\0');
			database2 = database2.Trim ('\r');
			output = string.Format (" Database 2: {0}\n", database2);
			printString += output;

			string opperator = new string (Operator);
			opperator = opperator.Trim ('\0');
			opperator = opperator.Trim ('\r');
			output = string.Format (" Operator: {0}\n", opperator);
			printString += output;

			string email = new string (Email);
			email = email.Trim ('\0');
			email = email.Trim ('\r');
			output = string.Format (" E-mail: {0}\n", email);
			printString += output;

			string instrumentString = new string (Instrument);
			instrumentString = instrumentString.Trim ('\0');
			instrumentString = instrumentString.Trim ('\r');
			output = string.Format (" Instrument: {0}\n", instrumentString);
			printString += output;

			string modificationsString = new string (Modifications);
			modificationsString = modificationsString.Trim ('\0');
			modificationsString = modificationsString.Trim ('\r');
			output = string.Format (" Modifications: {0}\n", modificationsString);
			printString += output;

			string enzyme = new string (Enzyme);
			enzyme = enzyme.Trim ('\0');
			enzyme = enzyme.Trim ('\r');
			output = string.Format (" Enzyme: {0}\n", enzyme);
			printString += output;

			string code = new string (Code);
			code = code.Trim ('\0');
			code = code.Trim ('\r');
			output = string.Format (" Code: {0}\n", code);
			printString += output;

			// FragmentMassMode 0 prints the tolerance in AMU with three decimals, 1 in MMU with
			// two, and 2 in PPM with two. For example, mode 2 with 10.0 prints " Fragment
			// tolerance (PPM): 10.00".
			if (FragmentMassMode == 0)
				output = string.Format (" Fragment tolerance (AMU): {0:F3}\n", FragmentTolerance);
			else if (FragmentMassMode == 1)
				output = string.Format (" Fragment tolerance (MMU): {0:F2}\n", FragmentTolerance);
			else if (FragmentMassMode == 2)
				output = string.Format (" Fragment tolerance (PPM): {0:F2}\n", FragmentTolerance);
			printString += output;

			// The low and high resolution tolerances always print with three decimals, whatever
			// the mass mode.
			output = string.Format (" Fragment tolerance (low resolution): {0:F3}\n", FragmentToleranceLoRes);
			printString += output;
			output = string.Format (" Fragment tolerance (high resolution): {0:F3}\n", FragmentToleranceHiRes);
			printString += output;

			// Only the value 1 prints Monoisotopic; 0 or any other value prints Average.
			if (FragmentMassType == 1)
				output = string.Format (" Fragment mass type: {0}\n", "Monoisotopic");
			else
				output = string.Format (" Fragment mass type: {0}\n", "Average");
			printString += output;

			// The unit of the peptide tolerance follows ParentMassMode, using the same 0, 1 and 2
			// mapping as the fragment line.
			if (ParentMassMode == 0)
				output = string.Format (" Peptide tolerance (AMU): {0:F3}\n", PeptideTolerance);
			else if (ParentMassMode == 1)
				output = string.Format (" Peptide tolerance (MMU): {0:F2}\n", PeptideTolerance);
			else if (ParentMassMode == 2)
				output = string.Format (" Peptide tolerance (PPM): {0:F2}\n", PeptideTolerance);
			printString += output;

			output = string.Format (" Peptide tolerance (low resolution): {0:F3}\n", PeptideToleranceLoRes);
			printString += output;
			output = string.Format (" Peptide tolerance (high resolution): {0:F3}\n", PeptideToleranceHiRes);
			printString += output;

			if (ParentMassType == 1)
				output = string.Format (" Peptide mass type: {0}\n", "Monoisotopic");
			else
				output = string.Format (" Peptide mass type: {0}\n", "Average");
			printString += output;

			// The precursor tolerance unit follows PrecursorMassMode with the same mapping, not
			// ParentMassMode.
			if (PrecursorMassMode == 0)
				output = string.Format (" Precursor tolerance (AMU): {0:F3}\n", PrecursorTolerance);
			else if (PrecursorMassMode == 1)
				output = string.Format (" Precursor tolerance (MMU): {0:F2}\n", PrecursorTolerance);
			else if (PrecursorMassMode == 2)
				output = string.Format (" Precursor tolerance (PPM): {0:F2}\n", PrecursorTolerance);
			printString += output;

			output = string.Format (" Precursor tolerance (low resolution): {0:F3}\n", PrecursorToleranceLoRes);
			printString += output;
			output = string.Format (" Precursor tolerance (high resolution): {0:F3}\n", PrecursorToleranceHiRes);
			printString += output;

			output = string.Format (" Intensity threshold :{0:F2}\n", IntensityThreshold);
			printString += output;
			// Combines two fields on one line: the signal-to-noise threshold with two decimals,
			// then the number of peaks.
			output = string.Format (" S/N threshold and # of peaks:: {0:F2}, {1}\n", SignalToNoise, NumberOfSNPeaks);
			printString += output;

			output = string.Format (" Mass range: {0:F3} - {1:F3}\n", LowMass, HighMass);
			printString += output;
			output = string.Format (" pI range: {0:F3} - {1:F3}\n", LowPi, HighPi);
			printString += output;
			output = string.Format (" scan range: {0} - {1}\n", FirstScan, LastScan);
			printString += output;
			output = string.Format (" Group count: {0}\n", GroupCount);
			printString += output;
			output = string.Format (" Group scan: {0}\n", GroupScan);
			printString += output;
			output = string.Format (" Mininum ion count: {0}\n", IonCount);
			printString += output;

			// File positions print as raw integers in the order index, dta log, other log, search
			// log, parameters. This differs from their order in the buffer, where the index comes
			// third.
			output = string.Format (" File position - index: {0}\n", FilePosIndex);
			printString += output;
			output = string.Format (" File position - dta log: {0}\n", FilePosDtaLog);
			printString += output;
			output = string.Format (" File position - other log: {0}\n", FilePosOtherLog);
			printString += output;
			output = string.Format (" File position - search log: {0}\n", FilePosSequestLog);
			printString += output;
			output = string.Format (" File position - parameters file: {0}\n", FilePosSequestParams);
			printString += output;

			// Only the value 1 prints True; 0 and every other value print False.
			if (Reprocessed == 1)
				output = string.Format (" Reprocessed: {0}\n", "True");
			else
				output = string.Format (" Reprocessed: {0}\n", "False");
			printString += output;

			// Same rule as Reprocessed: only 1 counts as present.
			if (ProbabilityPresent == 1)
				output = string.Format (" Probabilities are present: {0}\n", "True");
			else
				output = string.Format (" Probabilities are present: {0}\n", "False");
			printString += output;

			// Type of data and the two sort settings print as raw numbers; no mapping to names is
			// applied.
			output = string.Format (" Number of lines in paraemeters file: {0}\n", NumberOfParamsLines);
			printString += output;
			output = string.Format (" Type of data in file: {0}\n", TypeOfData);
			printString += output;
			output = string.Format (" Sort proteins: {0}\n", SortProtein);
			printString += output;
			output = string.Format (" Sort peptides: {0}\n", SortPeptide);
			printString += output;

			// IonSeries, Residue, ResultsFilters, Comment, the non-database file fields, the quan
			// settings and UseZoomScanData do not appear in this text.
			return printString;
		} // end ToString


		/// <summary>
		/// writes this class to a byte array (buffer is assumed to be allocated)
		/// </summary>
		/// <param name="buffer">buffer to write the header into</param>
		public  void WriteBuffer (byte [] buffer)
		{
			// Writes over the caller's array from offset 0, in the order ConvertBuffer reads, so
			// reading the buffer back restores the same values for ASCII text. The array cannot
			// grow, so it must be long enough for every field written below. Otherwise the write
			// that crosses its end throws NotSupportedException. Bytes after the last field are
			// left untouched.
			using (MemoryStream ms = new MemoryStream (buffer))
			using (BinaryWriter bw = new BinaryWriter (ms, Encoding.ASCII))
			{
				// Each Write must keep the order and width of the matching read in ConvertBuffer.
				// The layout has no markers, so one mismatch shifts every later field.
				bw.Write (FragmentTolerance);
				bw.Write (FragmentToleranceLoRes);
				bw.Write (FragmentToleranceHiRes);
				bw.Write (IntensityThreshold);
				bw.Write (PeptideTolerance);
				bw.Write (PeptideToleranceLoRes);
				bw.Write (PeptideToleranceHiRes);
				bw.Write (PrecursorTolerance);
				bw.Write (PrecursorToleranceLoRes);
				bw.Write (PrecursorToleranceHiRes);
				bw.Write (SignalToNoise);
				bw.Write (LowMass);
				bw.Write (LowPi);
				bw.Write (HighMass);
				bw.Write (HighPi);
				bw.Write (QuanMassDifference);
				bw.Write (QuanMassTolerance);
				bw.Write (QuanThreshold);
				bw.Write (QuanTimeWindow);
				bw.Write (FilePosDtaLog);
				bw.Write (FilePosOtherLog);
				bw.Write (FilePosIndex);
				bw.Write (FilePosSequestLog);
				bw.Write (FilePosSequestParams);
				bw.Write (Version);
				bw.Write (Date);
				bw.Write (Entries);
				bw.Write (NumberOfParamsLines);
				bw.Write (NumberOfSNPeaks);
				bw.Write (TypeOfData);
				bw.Write (GroupCount);
				bw.Write (GroupScan);
				bw.Write (IonCount);
				bw.Write (FirstScan);
				bw.Write (LastScan);
				bw.Write (FragmentMassMode);
				bw.Write (FragmentMassType);
				bw.Write (ParentMassMode);
				bw.Write (ParentMassType);
				bw.Write (PrecursorMassMode);
				bw.Write (QuanScanWindow);
				bw.Write (QuanSmoothing);
				bw.Write (QuanType);
				bw.Write (SortPeptide);
				bw.Write (SortProtein);
				bw.Write (ProbabilityPresent);
				bw.Write (Reprocessed);
				bw.Write (UseZoomScanData);
				// Each text field writes exactly its length in chars from the start of its array.
				// A longer array is cut off, and a shorter or null array throws. ASCII encoding
				// writes one byte per char and turns chars above 0x7F into '?'.
				bw.Write (Code, 0, _codeLength);
				bw.Write (Comment, 0, _commentLength);
				bw.Write (Email, 0, _emailLength);
				bw.Write (Enzyme, 0, _enzymeLength);
				bw.Write (IonSeries, 0, _ionSeriesLength);
				bw.Write (Instrument, 0, _instrumentLength);
				// Uses the length set in the constructor, so Modifications must still hold at
				// least 640 chars when this runs.
				bw.Write (Modifications, 0, _modificationsLength);
				bw.Write (Operator, 0, _operatorLength);
				bw.Write (Residue, 0, _residueLength);
				bw.Write (ResultsFilters, 0, _resultsFiltersLength);
				bw.Write (AnalysisFile, 0, _fileLength);
				bw.Write (Database1, 0, _fileLength);
				bw.Write (Database2, 0, _fileLength);
				bw.Write (DtaLogFile, 0, _fileLength);
				bw.Write (OtherLogFile, 0, _fileLength);
				bw.Write (ParamsFile, 0, _fileLength);
				bw.Write (SearchLogFile, 0, _fileLength);
			}
		} // end WriteBuffer

		#endregion
	} // end class SRFHeader
} // end namespace ThermoFisher.UnifiedSearchFile
