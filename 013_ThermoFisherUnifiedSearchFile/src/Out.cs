/*
 * Holds one spectrum's search result in the text .out layout: a summary header, a ranked peptide
 * list, and a protein list whose entries point back to peptide rows by match number. Data comes in
 * one of two ways. From binary records, ReadOut fills the header and peptides, and ReadDuplicates
 * then appends as many protein records as the header's Duplicates field gives. Alternatively,
 * ReadOutFile parses an existing .out text file. ToString renders the object back to .out text,
 * using an SRFHeader for file-wide settings, and SaveOutFile writes that text to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ThermoFisher.UnifiedSearchFile
{
	//
	// SEQUEST .OUT file 
	//
	// Description:
	//		The .out file is a text file containing SEQUEST results. 
	//		Files have 3 sections: 
	//		#1 Text block containing summary of the search.  
	//		#2 List of peptides found by SEQUEST. 
	//		#3 List of proteins linked to each peptide (can be a one-to-many relationship because of redundant proteins and digestions). 
	//
	public class Out
	{
		/// <summary>
		/// Starts with empty lists and a fresh header. The display limits default to 10 peptides
		/// and 5 proteins, though ToString replaces PeptidesReported with the header's peptide
		/// count before it prints.
		/// </summary>
		public Out(int version)
		{
			this.PeptideList			= new List<PeptideEntry>();
			this.ProteinList			= new List<ProteinEntry>();
			this.Header					= new OutHeader();
			this.IonCutoff				= 0.0;
			this.Charge					= 0;
			this.PeptidesReported		= 10;
			this.ProteinsReported		= 5;
			this.ScanNumber1			= 0;
			this.ScanNumber2			= 0;
			this.Version				= version;
			this.CompareLevel			= CompareInformation.AllInformation;
		}

		public int Charge { get; set; }

		public CompareInformation CompareLevel { get; set; }

		public OutHeader Header { get; set; }

		public double IonCutoff { get; set; }

		public List<PeptideEntry> PeptideList { get; set; }

		/// <summary>
		/// Caps the number of peptide rows ToString writes.
		/// </summary>
		public int PeptidesReported { get; set; }

		public List<ProteinEntry> ProteinList { get; set; }

		/// <summary>
		/// Caps the number of trailing reference lines ToString writes, which are taken from the
		/// peptide list.
		/// </summary>
		public int ProteinsReported { get; set; }

		public int ScanNumber1 { get; set; }

		public int ScanNumber2 { get; set; }

		/// <summary>
		/// Selects the binary record layout in ReadOut (3 or lower, 4, or 5) and the banner line in
		/// ToString (below 3 or not).
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Two null references compare equal and exactly one null compares unequal; Object.Equals
		/// gives this without calling the instance Equals on a null reference.
		/// </summary>
		public static bool operator== (Out left, Out right)
		{
			if ((object)left is null || (object)right is null)
			{
				return Object.Equals(left, right);
			}

			return left.Equals(right);
		}

		/// <summary>
		/// Mirrors operator== so the two operators always give opposite answers.
		/// </summary>
		public static bool operator!= (Out left, Out right)
		{
			if ((object)left is null || (object)right is null)
			{
				return !Object.Equals(left, right);
			}

			return !left.Equals(right);
		}

		/// <summary>
		/// Pushes this object's CompareLevel into both headers before comparing, so both headers
		/// keep that level afterwards. The cheap scalar and count checks run first, and equal
		/// counts keep the index loops below inside both lists. IonCutoff and Version take no part
		/// in the comparison.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var compare = (Out)obj;
			this.Header.CompareLevel = this.CompareLevel;
			compare.Header.CompareLevel = this.CompareLevel;

			if (compare.Charge != this.Charge || compare.PeptidesReported != this.PeptidesReported || compare.ProteinsReported != this.ProteinsReported
				|| compare.ScanNumber1 != this.ScanNumber1 ||
				compare.ScanNumber2 != this.ScanNumber2 || compare.PeptideList.Count != this.PeptideList.Count || compare.ProteinList.Count != this.ProteinList.Count)
			{ return false; }

			// The header comparison goes through the header type's own != operator, after
			// CompareLevel has been set on both headers above.
			if (compare.Header != this.Header)
			{ return false; }

			// compare PeptideList
			for (int i = 0; i < this.PeptideList.Count; i++)
			{
				var pep1 = this.PeptideList[i];
				var pep2 = compare.PeptideList[i];

				// Entries are matched by position, so the same peptides in a different order make
				// the objects unequal.
				if (pep1 != pep2)
				{ return false; }
			}

			// compare ProteinList
			for (int i = 0; i < this.ProteinList.Count; i++)
			{
				var pro1 = this.ProteinList[i];
				var pro2 = compare.ProteinList[i];

				if (pro1 != pro2)
				{ return false; }
			}

			return true;
		}

		/// <summary>
		/// Builds the .out name from the analysis file path. Null padding is trimmed from the ends
		/// of the fixed char array, the directory and last extension are dropped, then scans and
		/// charge are appended. For example, a path ending in run1.raw with scans 100 and 100 at
		/// charge 2 gives run1.100.100.2.out, the pattern ReadOutFile splits back apart.
		/// </summary>
		public string Filename(SRFHeader header)
		{
			var filename = new string(header.AnalysisFile);
			filename = filename.Trim('\0');  // remove null characters
			filename = Path.GetFileName(filename);
			filename = Path.GetFileNameWithoutExtension(filename);

			return String.Format("{0}.{1}.{2}.{3}.out", filename, this.ScanNumber1, this.ScanNumber2, this.Charge);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Appends Header.Duplicates fixed-size protein records from the reader's current position,
		/// so it depends on ReadOut having filled the header first. A count of zero or less reads
		/// nothing and returns true. A short read returns false, with the records read so far
		/// already added.
		/// </summary>
		public bool ReadDuplicates(BinaryReader srfReader)
		{
			// read protein duplicates from SRF
			int byteCount	= 0;
			// One buffer, sized from a throwaway entry, is reused for every read.
			var protein		= new ProteinEntry();
			var protSize	= protein.Size();
			var buffer		= new byte[protSize];

			// how many protein duplicates
			var dupes = this.Header.Duplicates;
			for (int i = 0; i < dupes; i++)
			{
				// read protein
				byteCount = srfReader.Read(buffer, 0, protSize);
				if (byteCount != protSize)
				{ return false; }

				// A new entry per record keeps each list element a separate object, since the list
				// holds references.
				protein = new ProteinEntry();
				protein.ConvertBuffer(buffer);
				this.ProteinList.Add(protein);
			}

			return true;
		}

		/// <summary>
		/// Reads one header record, then Header.Peptides peptide records, choosing the layouts by
		/// Version. Version 3 or lower uses the Rev1 header with Rev1 peptides, and 4 uses the Rev1
		/// header with Rev2 peptides; both are copied into the current types. Version 5 decodes the
		/// current types directly. Any other version returns false without reading. A short read
		/// returns false and leaves whatever was already added in place.
		/// </summary>
		public bool ReadOut(BinaryReader srfReader)
		{
			// read .out records from SRF
			int byteCount = 0;

			if (this.Version <= 3)
			{
				// read out header
				var outHeader	= new OutHeaderRev1();
				var hSize		= this.Header.Size();
				var buffer		= new byte[hSize];
				byteCount = srfReader.Read(buffer, 0, hSize);
				if (byteCount != hSize)
				{ return false; }

				outHeader.ConvertBuffer(buffer);
				// The older header is decoded into its own type and then copied, so Header keeps
				// the current type whatever the file version.
				this.Header.Copy(outHeader);

				// read peptide entries
				var pepInt		= this.Header.Peptides;
				var pepRev1		= new PeptideEntryRev1();
				var pepSize		= pepRev1.Size();
				var buffer1		= new byte[pepSize];
				for (int i = 0; i < pepInt; i++)
				{
					// read peptide
					byteCount = srfReader.Read(buffer1, 0, pepSize);
					if (byteCount != pepSize)
					{ return false; }

					// The one Rev1 instance is decoded anew on each pass, and a fresh PeptideEntry
					// is created for each record and filled from it.
					pepRev1.ConvertBuffer(buffer1);
					var pep = new PeptideEntry();
					pep.Copy(pepRev1);
					this.PeptideList.Add(pep);
				}
			}
			else if (this.Version == 4)
			{
				// read out header
				var outHeader	= new OutHeaderRev1();
				var hSize		= this.Header.Size();
				var buffer		= new byte[hSize];
				byteCount = srfReader.Read(buffer, 0, hSize);
				if (byteCount != hSize)
				{ return false; }

				outHeader.ConvertBuffer(buffer);
				this.Header.Copy(outHeader);

				// read peptide entries
				var pepInt = this.Header.Peptides;
				var pepRev2 = new PeptideEntryRev2();
				var pepSize = pepRev2.Size();
				var buffer1 = new byte[pepSize];
				for (int i = 0; i < pepInt; i++)
				{
					// read peptide
					byteCount = srfReader.Read(buffer1, 0, pepSize);
					if (byteCount != pepSize)
					{ return false; }

					pepRev2.ConvertBuffer(buffer1);
					var pep = new PeptideEntry();
					pep.Copy(pepRev2);
					this.PeptideList.Add(pep);
				}
			}
			else if (this.Version == 5)
			{
				// read out header
				var hSize		= this.Header.Size();
				var buffer		= new byte[hSize];
				byteCount = srfReader.Read(buffer, 0, hSize);
				if (byteCount != hSize)
				{ return false; }

				// Version 5 header bytes decode straight into Header, with no intermediate type.
				this.Header.ConvertBuffer(buffer);

				// read peptide entries
				var pepInt = this.Header.Peptides;
				var pepRev2 = new PeptideEntry();
				var pepSize = pepRev2.Size();
				var buffer1 = new byte[pepSize];
				for (int i = 0; i < pepInt; i++)
				{
					// read peptide
					byteCount = srfReader.Read(buffer1, 0, pepSize);
					if (byteCount != pepSize)
					{ return false; }

					pepRev2 = new PeptideEntry();
					pepRev2.ConvertBuffer(buffer1);
					// Only in this layout, records with a mass of 1.0 or less are dropped, so
					// PeptideList can end up shorter than Header.Peptides.
					if (pepRev2.Mass > 1.0)
					{
						this.PeptideList.Add(pepRev2);
					}
				}
			}
			else
			{ return false; }

			return true;
		}

		/// <summary>
		/// Parses a text .out file in order: scans and charge from the file name, summary values
		/// from the header lines, then peptide and protein rows up to the first blank line. Paths
		/// that fail with an I/O error print a message and return false.
		/// </summary>
		public bool ReadOutFile(string filename)
		{
			StreamReader stream;
			try
			{
				stream = File.OpenText(filename);
			}
			catch (FileNotFoundException)
			{
				Console.WriteLine("The specified file {0} couldn't be found", filename);
				return false;
			}
			catch (IOException)
			{
				Console.WriteLine("Invalid path or filename {0}", filename);
				return false;
			}

			// get scan number from filename
			var header = Path.GetFileName(filename);
			if (header.Length > 0)
			{
				string[] values = null;
				char[] delimiters = { '.' };
				values = header.Split(delimiters, 5);

				if (values != null)
				{
					this.ScanNumber1 = Convert.ToInt32(values[1]);
					this.ScanNumber2 = Convert.ToInt32(values[2]);
					this.Charge = Convert.ToInt32(values[3]);
				}
			}

			bool headerStart = false;
			string buffer;

			// read header information
			while ((buffer = stream.ReadLine()) != null)
			{
				if (buffer.Length > 0)
				{
					// A line repeating the file name is matched and ignored by the empty block.
					// The banner lines skipped below are the ones ToString writes.
					if (buffer.Contains(header))
					{ }
					else if (buffer.Contains("SEQUEST"))
					{
						continue;
					}
					else if(buffer.Contains("SageNResearch"))
					{
						continue;
					}
					else if(buffer.Contains("Molecular Biotechnology"))
					{
						continue;
					}
					else if (buffer.Contains("Licensed to"))
					{
						continue;
					}
					else if (buffer.Contains("sec on"))
					{
						continue;
					}
					else if (buffer.Contains("(M+H)+ mass"))
					{
						string tmp1 = ExtractValue(buffer, "(M+H)+ mass = ", "~");
						// Here and below, a parsed value must be longer than one character to be
						// stored, so a one-character value leaves the header field unchanged.
						if (tmp1.Length > 1)
						{
							this.Header.PeptideMass = Convert.ToDouble(tmp1);
						}
					}
					else if (buffer.Contains("total inten"))
					{
						string tmp = ExtractValue(buffer, "total inten = ", ",");
						if (tmp.Length > 1)
						{
							this.Header.Intensity = Convert.ToSingle(tmp);
						}

						tmp = ExtractValue(buffer, "lowest Sp = ", ",");
						if (tmp.Length > 1)
						{
							this.Header.LowestSp = Convert.ToSingle(tmp);
						}

						// With an empty end marker, the matched-peptide count runs to the end of
						// the line, which is where ToString puts it.
						tmp = ExtractValue(buffer, "# matched peptides = ", String.Empty);
						if (tmp.Length > 1)
						{
							this.Header.MatchedPeptides = Convert.ToInt32(tmp);
						}
					}
					else if (buffer.Contains("# amino acids"))
					{
						string tmp = ExtractValue(buffer, "# amino acids = ", ",");
						if (tmp.Length > 1)
						{
							this.Header.NumAminoAcids = Convert.ToInt32(tmp);
						}

						// The database name follows the protein count after a comma, so the comma
						// is the end marker here.
						tmp = ExtractValue(buffer, "# proteins = ", ",");
						if (tmp.Length > 1)
						{
							this.Header.NumProteins = Convert.ToInt32(tmp);
						}
					}
					else if (buffer.Contains("ion series"))
					{
						continue;
					}
					else if (buffer.Contains("display top"))
					{
						continue;
					}
					else if (buffer.Contains("Rank/Sp"))  // now start reading peptide entries
					{
						// Peptide rows are only parsed when the column heading carries Sf, which
						// ToString writes only when some Score2 is positive. Otherwise peptide
						// rows are skipped, while protein rows are still added.
						if (buffer.Contains("Sf"))
						{
							headerStart = true;
						}
					}
					else if (buffer.Contains("--- "))  // end of header information
					{
						// The dashed rule under the column headings ends the header, so the next
						// line read is the first result row.
						break;
					}
				}
			}

			// read .out peptides
			int value = 0;
			// A blank line ends the results, so the reference lines ToString writes after one are
			// never read back.
			while ((buffer = stream.ReadLine()) != null)
			{
				string[] values = null;
				char[] delimiters = { ' ', '/' };

				if (buffer.Length == 0)
				{ break; }

				// Splitting on '/' as well as spaces turns "Rank / Sp" and "matched/total" into
				// separate tokens. A row of fewer than eight tokens is taken as a protein line.
				values = buffer.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
				if (values != null)
				{
					if (values.Length < 8)
					{
						// protein entry
						var protein = new ProteinEntry();
						protein.EntryId = Convert.ToInt32(values[0]);
						// A protein takes the Match value of the most recent peptide row, or 0 if
						// none came before it. Only the first word of its description is kept.
						protein.Match = value;
						protein.Description = values[1].ToCharArray();
						this.ProteinList.Add(protein);
					}
					else
					{
						// peptide entry
						var peptide = new PeptideEntry();
						if (headerStart)
						{
							// Token 0 is the row number with its dot and is ignored. For "1.   1 /
							// 2   12345  1234.567800  0.1000  3.1234   456.7   0.85 12/ 28 ref1
							// K.PEPTIDE.R", tokens 1 to 11 are match, rank by Sp, id, mass,
							// deltCn, XCorr, Sp, Sf, ions matched, ions total and reference.
							value = Convert.ToInt32(values[1]);
							peptide.Match = Convert.ToInt32(values[1]);
							peptide.RSp = Convert.ToInt16(values[2]);
							peptide.EntryId = Convert.ToInt32(values[3]);
							peptide.Mass = Convert.ToDouble(values[4]);
							peptide.DeltaCn = Convert.ToSingle(values[5]);
							peptide.Xcorr = Convert.ToSingle(values[6]);
							peptide.Sp = Convert.ToSingle(values[7]);
							peptide.Score2 = Convert.ToSingle(values[8]);
							peptide.IonsMatched = Convert.ToInt16(values[9]);
							peptide.IonsTotal = Convert.ToInt16(values[10]);
							peptide.Description = values[11].ToCharArray();

							// check to see if index is a duplicate
							if (values[12].StartsWith("+"))
							{
								// The "+N" token is the duplicate marker ToString writes, and
								// Convert.ToInt16 accepts its leading plus; the sequence then
								// moves to the next token.
								peptide.Duplicates = Convert.ToInt16(values[12]);
								peptide.Sequence = values[13].ToCharArray();
							}
							else
							{
								peptide.Sequence = values[12].ToCharArray();
							}

							this.PeptideList.Add(peptide);
						}
					}
				}
			}

			stream.Close();

			return true;
		}

		/// <summary>
		/// Writes nothing and returns false when ToString yields an empty string, that is, when
		/// there is no header or the precursor mass is zero. Otherwise the file is created or
		/// overwritten with the full text.
		/// </summary>
		public bool SaveOutFile(SRFHeader header, string filename)
		{
			string outBuffer = this.ToString(header);
			if (outBuffer.Length > 0)
			{
				var outFile = File.CreateText(filename);
				outFile.Write(outBuffer);
				outFile.Close();
				return true;
			}
			else
			{ return false; }
		}

		/// <summary>
		/// Renders .out text in one of two layouts chosen by Header.SearchType. Type 2 gets a short
		/// banner and columns for probability and Score2. Any other type gets the banner, summary
		/// lines and Rank/Sp columns that ReadOutFile parses. As a side effect it sets
		/// PeptidesReported from the header's peptide count, so peptides are printed up to that
		/// count.
		/// </summary>
		public string ToString(SRFHeader fileHeader)
		{
			// get output
			this.PeptidesReported = this.Header.Peptides;
			string tmp = String.Empty;
			string outBuffer = String.Empty;

			// An empty return here is what SaveOutFile treats as nothing to write.
			if ((this.Header == null) || (this.Header.PeptideMass == 0.0))
			{
				// no search results
				return outBuffer;
			}

			if (this.Header.SearchType == 2)		// Agilent
			{
				// calc length of output for description field
				int		cLength = 0;
				string	filename;
				string	computer;
				string	dateTime;
				string	database;
				string	enzyme;
				string	modifications;


				// The reference column width is the largest position of the first whitespace
				// within the first 40 characters of any description. For "ref123 abc" and
				// "sp12345678 x" that is 6 and 10, so 10. Descriptions with no whitespace in that
				// range add nothing, and if none qualify the width falls back to 40.
				if (this.PeptideList.Count > 0)
				{
					foreach (PeptideEntry e in this.PeptideList)
					{
						if (e.Description.Length == 0)
						{
							continue;
						}

						int scanLen = Math.Min(e.Description.Length, 40);
						for (int i = 0; i < scanLen; i++)
						{
							if (((e.Description[i] == ' ') || (e.Description[i] == '\n') || (e.Description[i] == '\r')) || (e.Description[i] == '\t'))
							{
								if (i > cLength)
								{
									cLength = i;
								}
								break;
							}
						}
					}
				}

				if (cLength == 0)
				{
					cLength = 40;
				}

				// have peptide entries

				// write .out file header
				outBuffer += "\n";
				filename = new string(fileHeader.AnalysisFile);
				filename = filename.Trim('\0');  // remove null characters
				filename = Path.GetFileName(filename);
				filename = Path.GetFileNameWithoutExtension(filename);
				// Same name pattern that Filename builds and ReadOutFile splits.
				tmp = String.Format(" {0}.{1}.{2}.{3}.out\n", filename, this.ScanNumber1, this.ScanNumber2, this.Charge);
				outBuffer += tmp;
				outBuffer += " Zcore v.1 (rev. 1), (c) 2006-2008\n";

				// date and computer
				computer = new string(this.Header.Computer);
				dateTime = new string(this.Header.DateTime);
				computer = computer.Trim('\0');  // remove null characters
				dateTime = dateTime.Trim('\0');
				// A date-time that already contains a comma is followed by a space only; otherwise
				// ", " separates it from the search time.
				if (dateTime.IndexOf(',') > 0)
				{
					tmp = String.Format(" {0} {1:F1} sec on {2}\n", dateTime, this.Header.SearchTime, computer);
				}
				else
				{
					tmp = String.Format(" {0}, {1:F1} sec on {2}\n", dateTime, this.Header.SearchTime, computer);
				}
				outBuffer += tmp;

				// precursor mass
				tmp = String.Format(" (M+H)+ mass = {0:F6} ~ {1:F4} (+{2}) fragment_tol = {3:F4}, ", this.Header.PeptideMass, fileHeader.PeptideTolerance, this.Charge, fileHeader.FragmentTolerance);
				// Mass type 0 prints AVG and any other value MONO, parent type first, giving for
				// example AVG/MONO.
				if (fileHeader.ParentMassType == (ushort)0)
				{
					tmp += "AVG/";
				}
				else
				{
					tmp += "MONO/";
				}

				if (fileHeader.FragmentMassType == (ushort)0)
				{
					tmp += "AVG\n";
				}
				else
				{
					tmp += "MONO\n";
				}
				outBuffer += tmp;

				// amino acid info
				tmp = String.Format(" amino acids # matched peptides = {0}, # amino acids = {1}, # proteins = {2}\n", this.Header.MatchedPeptides, this.Header.NumAminoAcids, this.Header.NumProteins);
				outBuffer += tmp;

				// DB
				database = new string(fileHeader.Database1);
				database = database.Trim('\0');  // remove null characters
				tmp = String.Format(" Database: {0}\n", database);
				outBuffer += tmp;

				// Enzyme
				enzyme = new string(fileHeader.Enzyme);
				enzyme = enzyme.Trim('\0');  // remove null characters
				enzyme = enzyme.Replace("Enzyme:", String.Empty);  // can be a duplicate
				tmp = String.Format("Enzyme: {0}\n", enzyme);
				outBuffer += tmp;

				// Modifications
				modifications = new string(fileHeader.Modifications);
				modifications = modifications.Trim('\0');  // remove null characters
				tmp = String.Format(" Modifications: {0}\n", modifications);
				outBuffer += tmp;

				outBuffer += "\n";
				outBuffer += "\n";

				// results found
				if (this.PeptideList.Count > 0)
				{
					tmp = "  #   Rank      Id#      (M+H)+     Delta      P         E     Ions   Count    Reference";
					// Pads the heading by cLength - 9 spaces, "Reference" being nine characters,
					// so Peptide lines up after a reference field of cLength characters. A width
					// under 9 adds no padding.
					for (int i = 0; i < (cLength - 9); i++)
					{
						tmp += " ";
					}
					tmp += "  Peptide\n";
					outBuffer += tmp;

					tmp = " ---  ----   --------  ----------   ------  -------   -------  -----  -----    ---------";
					for (int i = 0; i < (cLength - 9); i++)
					{
						tmp += " ";
					}
					tmp += "  -------\n";
					outBuffer += tmp;

					int index = 0;
					foreach (PeptideEntry e in this.PeptideList)
					{
						index++;
						// Rows stop after PeptidesReported entries. The 1-based index is also the
						// number protein lines are matched against.
						if (index > this.PeptidesReported)
						{
							break;
						}

						// Mass is printed with six decimals, and Score2 in exponent form with one
						// decimal under the E heading.
						tmp = String.Format("{0,3:D}. {1,4:D}   {2,9:D} {3,11:F6}   {4,6:F4}  {5,7:F4}  {6,6:e1} ", index, e.Match, e.EntryId, e.Mass, e.DeltaCn, e.Probability, e.Score2);
						tmp += String.Format("{0,2:D}/{1,2:D}   {2,3:D}     ", e.IonsMatched, e.IonsTotal, e.Duplicates);

						// cut description string at column number calculated above
						string desc = new string(e.Description, 0, Math.Min(cLength, e.Description.Length));

						// now trim trailing spaces
						// some readers fail on tabs as delimiter so use spaces only
						if (desc.IndexOf(' ') > 0)
						{
							// Keeps only the text before the first space, then PadRight restores
							// the fixed width. A space at position 0 leaves the cut text as it is.
							desc = desc.Substring(0, desc.IndexOf(' '));
						}
						desc = desc.PadRight(cLength);
						tmp += String.Format("{0} ", desc);

						// sequence
						string seq = new string(e.Sequence);
						// The sequence array is cut at its first null; a null at position 0, or
						// none at all, keeps the whole array.
						if (seq.IndexOf('\0') > 0)
						{
							seq = seq.Substring(0, seq.IndexOf('\0'));
						}
						tmp += String.Format(" {0}\n", seq);
						outBuffer += tmp;

						// proteins
						if (this.ProteinList.Count > 0)
						{
							foreach (ProteinEntry p in this.ProteinList)
							{
								// Protein lines follow the peptide whose 1-based row number equals
								// their Match, and the whole protein list is scanned for each
								// peptide row.
								if (p.Match == index)
								{
									// Nulls are trimmed from both ends before carriage returns,
									// and only then do interior nulls become spaces, so trailing
									// padding is dropped rather than printed as blanks.
									string desc1 = new string(p.Description);
									desc1 = desc1.Trim('\0');  // remove null characters
									desc1 = desc1.Trim('\r');  // remove carriage returns
									desc1 = desc1.Replace('\0', ' ');  // remove any nulls within string
									tmp = String.Format("         {0,9:D}   {1}\n", p.EntryId, desc1);
									outBuffer += tmp;
								}
							}
						}
					} // done with .out entries
				}
			}
			else if (this.Header.SearchType != 2)		// Sequest or Mascot
			{
				// calc length of output for description field
				double maxScore = 0.0;
				int maxDuplicate = 0;
				int cLength = 0;
				// Width of the widest "+N" duplicate marker, zero when no peptide has duplicates;
				// a largest count of 12 gives "+12" and 3.
				int sLength = 0;
				string version, computer, dateTime, ionSeries, code, enzyme, database, modifications;


				// One pass finds three things: the largest Score2, which switches on the Sf
				// column; the largest duplicate count; and the reference width, computed as in the
				// type-2 layout.
				if (this.PeptideList.Count > 0)
				{
					foreach (PeptideEntry e in this.PeptideList)
					{
						if (e.Score2 > maxScore)
						{
							maxScore = e.Score2;		// for deciding whether this is a mix-term search or not
						}

						if (e.Duplicates > maxDuplicate)
						{
							maxDuplicate = e.Duplicates;
						}

						if (e.Description.Length == 0)
						{
							continue;
						}

						int scanLen = Math.Min(e.Description.Length, 40);
						for (int i = 0; i < scanLen; i++)
						{
							if (((e.Description[i] == ' ') || (e.Description[i] == '\n') || (e.Description[i] == '\r')) || (e.Description[i] == '\t'))
							{
								if (i > cLength)
								{
									cLength = i;
								}

								break;
							}
						}
					}
				}

				if (cLength == 0)
				{
					cLength = 40;
				}

				if (maxDuplicate > 0)
				{
					tmp = String.Format("+{0}", maxDuplicate);
					sLength = tmp.Length;
				}

				// have peptide entries

				// write .out file header
				outBuffer += "\n";
				// filename
				string fileName = new string(fileHeader.AnalysisFile);
				fileName = fileName.Trim('\0');  // remove null characters
				fileName = Path.GetFileName(fileName);
				fileName = Path.GetFileNameWithoutExtension(fileName);
				tmp = String.Format(" {0}.{1}.{2}.{3}.out\n", fileName, this.ScanNumber1, this.ScanNumber2, this.Charge);
				outBuffer += tmp;

				// version info
				if (this.Version < 3)
				{
					if (maxScore > 0.0)
					{
						outBuffer += " SEQUEST v.27 (rev. 13), (c) 1998-2008\n";
					}
					else
					{
						outBuffer += " SEQUEST v.27 (rev. 12), (c) 1998-2008\n";
					}
				}
				else
				{
					if (maxScore > 0.0)
					{
						outBuffer += " SEQUEST v.28 (rev. 13), (c) 1998-2008\n";	// has mix-term
					}
					else
					{
						outBuffer += " SEQUEST v.28 (rev. 12), (c) 1998-2008\n";
					}
				}

				// These fixed banner lines are among those ReadOutFile recognises and skips.
				outBuffer += " Molecular Biotechnology, Sample Institute, A.Smith/B.Jones/C.Brown\n";
				outBuffer += " Licensed to Thermo Fisher Scientific Inc.\n";

				// date and computer
				computer = new string(this.Header.Computer);
				dateTime = new string(this.Header.DateTime);
				computer = computer.Trim('\0');  // remove null characters
				dateTime = dateTime.Trim('\0');
				if (dateTime.IndexOf(',') > 0)
				{
					tmp = String.Format(" {0} {1:F1} sec on {2}\n", dateTime, this.Header.SearchTime, computer);
				}
				else
				{
					tmp = String.Format(" {0}, {1:F1} sec on {2}\n", dateTime, this.Header.SearchTime, computer);
				}
				outBuffer += tmp;

				// precursor mass
				tmp = String.Format(" (M+H)+ mass = {0:F6} ~ {1:F4} (+{2}) fragment_tol = {3:F4}, ", this.Header.PeptideMass, fileHeader.PeptideTolerance, this.Charge, fileHeader.FragmentTolerance);
				if (fileHeader.ParentMassType == (ushort)0)
				{
					tmp += "AVG/";
				}
				else
				{
					tmp += "MONO/";
				}

				if (fileHeader.FragmentMassType == (ushort)0)
				{
					tmp += "AVG\n";
				}
				else
				{
					tmp += "MONO\n";
				}
				outBuffer += tmp;

				// total intensity, lowest sp, number of matched peptides
				tmp = String.Format(" total inten = {0:F1}, lowest Sp = {1:F1}, # matched peptides = {2}\n", this.Header.Intensity, this.Header.LowestSp, this.Header.MatchedPeptides);
				outBuffer += tmp;

				// amino acid info
				database = new string(fileHeader.Database1);
				database = database.Trim('\0');  // remove null characters
				tmp = String.Format(" # amino acids = {0}, # proteins = {1}, {2}\n", this.Header.NumAminoAcids, this.Header.NumProteins, database);
				outBuffer += tmp;

				// ionseries
				ionSeries = new string(fileHeader.IonSeries);
				ionSeries = ionSeries.Trim('\0');  // remove null characters
				tmp = String.Format(" ion series nABY ABCDVWXYZ: {0}\n", ionSeries);
				outBuffer += tmp;

				// PeptidesReported      ProteinsReported
				code = new string(fileHeader.Code);
				code = code.Trim('\0');  // remove null characters
				// PeptidesReported here is the header's peptide count, set at the top of this
				// method.
				tmp = String.Format(" display top {0}/{1}, ion % = {2:F1}, CODE = {3}\n", this.PeptidesReported, this.ProteinsReported, this.IonCutoff, code);
				outBuffer += tmp;

				// MODS, ENZYME
				modifications = new string(fileHeader.Modifications);
				enzyme = new string(fileHeader.Enzyme);
				modifications = modifications.Trim('\0');  // remove null characters
				enzyme = enzyme.Trim('\0');  // remove null characters
				tmp = String.Format(" {0} {1}\n", modifications, enzyme);
				outBuffer += tmp;

				outBuffer += "\n";

				// results found
				if (this.PeptideList.Count > 0)
				{
					// Display2 with mix-term search
					if (maxScore > 0.0)
					{
						// The heading, rule and rows must agree on whether Sf is present, and
						// ReadOutFile reads peptide rows only under this Sf heading.
						tmp = "  #   Rank/Sp      Id#     (M+H)+    deltCn  XCorr     Sp     Sf    Ions   Reference";
					}
					else
					{
						tmp = "  #   Rank/Sp      Id#     (M+H)+    deltCn  XCorr     Sp    Ions   Reference";
					}

					for (int i = 0; i < (cLength - 9); i++)
					{
						tmp += " ";
					}

					for (int i = 0; i < sLength; i++)
					{
						tmp += " ";
					}

					tmp += "  Peptide\n";
					outBuffer += tmp;

					// Display2 with mix-term search
					if (maxScore > 0.0)
					{
						tmp = " ---  --------  --------  ---------  ------  ------   -----  -----  -----  ---------";
					}
					else
					{
						tmp = " ---  --------  --------  ---------  ------  ------   -----  -----  ---------";
					}

					for (int i = 0; i < (cLength - 9); i++)
					{
						tmp += " ";
					}

					for (int i = 0; i < sLength; i++)
					{
						tmp += " ";
					}

					tmp += "  -------\n";
					outBuffer += tmp;

					int index = 0;
					foreach (PeptideEntry e in this.PeptideList)
					{
						index++;
						if (index > this.PeptidesReported)
						{
							break;
						}

						// Display2 with mix-term search
						if (maxScore > 0.0)
						{
							tmp = String.Format("{0,3:D}. {1,3:D} / {2,3:D} {3,9:D} {4,10:F6}  {5,6:F4} {6,7:F4}  {7,6:F1} {8,6:F2} ", index, e.Match, e.RSp, e.EntryId, e.Mass, e.DeltaCn, e.Xcorr, e.Sp, e.Score2);
						}
						else
						{
							tmp = String.Format("{0,3:D}. {1,3:D} / {2,3:D} {3,9:D} {4,10:F6} {5,6:F4} {6,7:F4}  {7,6:F1} ", index, e.Match, e.RSp, e.EntryId, e.Mass, e.DeltaCn, e.Xcorr, e.Sp);
						}

						// Both ion formats are eight characters wide: "{0,3}/{1,3} " is 3+1+3+1
						// and "{0,3}/{1,2}  " is 3+1+2+2, so totals above 99 keep the following
						// columns aligned.
						if (e.IonsTotal > 99)
						{
							tmp += String.Format("{0,3:D}/{1,3:D} ", e.IonsMatched, e.IonsTotal);
						}
						else
						{
							tmp += String.Format("{0,3:D}/{1,2:D}  ", e.IonsMatched, e.IonsTotal);
						}

						// cut description string at column number calculated above
						string desc = new string(e.Description, 0, Math.Min(cLength, e.Description.Length));

						// now trim trailing spaces
						// some readers fail on tabs as delimiter so use spaces only
						if (desc.IndexOf(' ') > 0)
						{
							desc = desc.Substring(0, desc.IndexOf(' '));
						}
						desc = desc.PadRight(cLength);
						tmp += String.Format("{0} ", desc);

						// check to see if index is a duplicate
						if (e.Duplicates > 0)
						{
							// The " +N" marker is the token ReadOutFile detects by its plus sign.
							// Rows without duplicates get sLength + 1 spaces instead.
							tmp += String.Format(" +{0}", e.Duplicates);
						}
						else
						{
							for (int i = 0; i < (sLength + 1); i++)
							{
								tmp += " ";
							}
						}

						// sequence
						string seq = new string(e.Sequence);
						if (seq.IndexOf('\0') > 0)
						{
							seq = seq.Substring(0, seq.IndexOf('\0'));
						}
						tmp += String.Format(" {0}\n", seq);
						outBuffer += tmp;

						// proteins
						if (this.ProteinList.Count > 0)
						{
							foreach (ProteinEntry p in this.ProteinList)
							{
								if (p.Match == index)
								{
									string desc1 = new string(p.Description);
									desc1 = desc1.Trim('\0');  // remove null characters
									desc1 = desc1.Trim('\r');  // remove carriage returns
									desc1 = desc1.Replace('\0', ' ');  // remove any nulls within string
									tmp = String.Format("         {0,9:D}   {1}\n", p.EntryId, desc1);
									outBuffer += tmp;
								}
							}
						}
					} // done with .out entries
				}
			}

			// The trailing reference lines are capped by ProteinsReported rather than
			// PeptidesReported. Each prints the peptide's full description, cleaned the same way
			// as protein lines.
			if (this.PeptideList.Count > 0)
			{
				// Info lines
				outBuffer += "\n";

				// calc length of reference to allow for variable length databases
				int index = 0;
				foreach (PeptideEntry e in this.PeptideList)
				{
					index++;
					if (index > this.ProteinsReported)
					{
						break;
					}

					// reference line
					string desc = new string(e.Description);
					desc = desc.Trim('\0');  // remove null characters
					desc = desc.Trim('\r');  // remove carriage returns
					desc = desc.Replace('\0', ' ');  // remove any nulls within string
					outBuffer += String.Format("{0,3:D}.   {1,9:D}  {2}\n", index, e.EntryId, desc);
				}
			}

			// Every non-empty result ends with a blank line.
			outBuffer += "\n";

			// finished
			return outBuffer;
		}

		/// <summary>
		/// Returns the text between the first occurrence of field1 and the next occurrence of
		/// field2, or up to the end of the line when field2 is empty. Because field2 is searched
		/// from the end of field1, an occurrence before the value is passed over.
		/// </summary>
		private string ExtractValue(string buffer, string field1, string field2)
		{
			string value = String.Empty;

			if ((field1.Length > 0) && (field2.Length > 0))
			{
				// now starts at the 1st one instead of last one.
				if (buffer.Contains(field1) && buffer.Contains(field2))
				{
					int start = buffer.IndexOf(field1) + field1.Length;
					// Searching from start skips a field2 that lies before the value. If field2
					// occurs only there, IndexOf returns -1, the length is negative and the result
					// stays empty. For "total inten = 1234.5, lowest Sp" with "total inten = " and
					// ",", the result is "1234.5".
					int end = buffer.IndexOf(field2, start);

					if ((end - start) > 0)
					{
						value = buffer.Substring(start, (end - start));
					}
				}
			}
			else if ((field1.Length > 0) && (field2.Length == 0))
			{
				// now starts at the 1st one instead of last one
				if (buffer.Contains(field1))
				{
					int start = buffer.IndexOf(field1) + field1.Length;
					// With no end marker the value runs to the end of the line; a field1 at the
					// very end gives an empty result.
					int end = buffer.Length;

					if ((end - start) > 0)
					{
						value = buffer.Substring(start, (end - start));
					}
				}
			}

			return value;
		}
	}
}
