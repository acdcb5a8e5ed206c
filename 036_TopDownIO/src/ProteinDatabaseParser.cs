/*
 * Chooses a FASTA or UniProt XML parser by looking only at how the input begins and turns its
 * entries into protein entry information. Input starting with ">" is treated as FASTA, input
 * starting with "<?xml" as UniProt XML, and anything else raises a TopDownException. The
 * path-based methods open the file just to read its first line, then pass the path itself to the
 * chosen parser. ParseText and Parse are lazy iterators that build each entry through
 * CreateEntryInfo, which reports and drops entries that fail in three known ways and lets other
 * exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TopDown.IO.Fasta;
using TopDown.IO.UniProt;
using TopDown.Proteomics;
using TopDown.Search;

namespace TopDown.IO
{
    /// <summary>
    /// Class used to parse protein files.
    /// </summary>
    public class ProteinDatabaseParser
    {
        #region Events

        /// <summary>
        /// Event raised when an invalid parsed entry is encountered.
        /// </summary>
        public event EventHandler<InvalidParseEventArgs> InvalidParse;

        #endregion

        #region Methods

        /// <summary>
        /// Gets summary for a protein database.
        /// </summary>
        public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default)
        {
            string firstLine;

            using (FileStream fileStream = File.OpenRead(path))
            using (StreamReader reader = new(fileStream))
            {
                // ReadLine returns null only when the stream has no content, so a zero-byte file
                // ends up in the check below.
                firstLine = reader.ReadLine();

                reader.Dispose();
            }

            // An empty file fails here with InvalidDataException, before GetParserText would call
            // StartsWith on a null string.
            if (firstLine is null)
            {
                throw new InvalidDataException("Couldn't read first line.");
            }

            // Only the first line decides the format, so a FASTA file that begins with a blank
            // line or leading spaces is rejected as not a valid protein entry file.
            IProteinEntryFileParser parser = GetParserText(firstLine);

            return parser.GetSummary(path, token);
        }

        /// <summary>
        /// Gets summary for text (path, therefore, not being used).
        /// </summary>
        public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default)
        {
            // The whole text is passed for detection, but StartsWith only looks at its opening
            // characters, so this matches the first-line check used for files.
            IProteinEntryFileParser parser = GetParserText(text);

            return parser.GetSummaryText(text, token);
        }

        /// <summary>
        /// Parses text and returns protein entry information.
        /// </summary>
        public IEnumerable<IProteinEntryInfo> ParseText(string text, ICoreInformationProvider informationProvider, IUniprotModificationMapper mapper, bool ensureInitialMethionine)
        {
            // Because this method is an iterator, the format check and the exception below run on
            // the first MoveNext, not when ParseText is called.
            if (IsFastaText(text))
            {
                FastaParser parser = new();

                foreach (FastaSequenceEntry entry in parser.ParseText(text))
                {
                    IProteinEntryInfo info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, ensureInitialMethionine));

                    // A null result means creation threw one of the exceptions handled in
                    // CreateEntryInfo, so the entry is skipped and enumeration moves on to the
                    // next one.
                    if (info is not null)
                    {
                        yield return info;
                    }
                }
            }
            else if (IsUniProtXmlText(text))
            {
                UniProtXmlParser parser = new();

                foreach (UniProtEntry entry in parser.ParseText(text))
                {
                    IProteinEntryInfo info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, informationProvider, mapper, ensureInitialMethionine));

                    if (info is not null)
                    {
                        yield return info;
                    }
                }
            }
            else
            {
                // Reached when the text starts with neither ">" nor "<?xml".
                throw new TopDownException("Not a valid UniProt XML file.");
            }
        }

        /// <summary>
        /// Parses a path and returns protein entry information.
        /// </summary>
        public IEnumerable<IProteinEntryInfo> Parse(string path, ICoreInformationProvider informationProvider, IUniprotModificationMapper mapper, bool ensureInitialMethionine)
        {
            // IsFasta and, if it returns false, IsUniProtXml each reopen the file to read its
            // first line, and the chosen parser then opens it again to parse it.
            if (IsFasta(path))
            {
                FastaParser parser = new();

                foreach (FastaSequenceEntry entry in parser.Parse(path))
                {
                    IProteinEntryInfo info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, ensureInitialMethionine));

                    if (info is not null)
                    {
                        yield return info;
                    }
                }
            }
            else if (IsUniProtXml(path))
            {
                UniProtXmlParser parser = new();

                foreach (UniProtEntry entry in parser.Parse(path))
                {
                    IProteinEntryInfo info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, informationProvider, mapper, ensureInitialMethionine));

                    if (info is not null)
                    {
                        yield return info;
                    }
                }
            }
            else
            {
                throw new TopDownException("Not a valid UniProt XML file.");
            }
        }

        /// <summary>
        /// Creates entry information from a given operation.
        /// </summary>
        private IProteinEntryInfo CreateEntryInfo(Func<IProteinEntryInfo> create)
        {
            // Stays null when one of the caught exceptions is thrown, which tells the callers to
            // skip the entry.
            IProteinEntryInfo info = null;

            try
            {
                // Any exception other than the three caught below escapes here and ends the
                // calling enumeration.
                info = create.Invoke();
            }
            catch (UnknownResidException ex)
            {
                // With no InvalidParse subscribers, the failing entry is dropped without any
                // notice.
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(ex.Message));
            }
            catch (InvalidSequenceException ex)
            {
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(ex.Message));
            }
            catch (InvalidIsoformException ex)
            {
                // Unlike the two cases above, the event arguments also carry the isoform taken
                // from the exception.
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(ex.Message, ex.Isoform));
            }

            return info;
        }

        /// <summary>
        /// Gets an appropriate protein entry file parser.
        /// </summary>
        private IProteinEntryFileParser GetParserText(string firstLine)
        {
            // The two prefixes cannot both match, so the order of these checks does not change the
            // result.
            if (IsFastaText(firstLine))
            {
                return new FastaParser();
            }
            else if (IsUniProtXmlText(firstLine))
            {
                return new UniProtXmlParser();
            }
            else
            {
                throw new TopDownException("Not a valid protein entry file.");
            }
        }

        /// <summary>
        /// Determines if the path given references a valid FASTA file.
        /// </summary>
        private bool IsFasta(string path)
        {
            string firstLine;

            using (FileStream fileStream = File.OpenRead(path))
            using (StreamReader reader = new(fileStream))
            {
                firstLine = reader.ReadLine();

                reader.Dispose();
            }

            if (firstLine is null)
            {
                throw new InvalidDataException("Couldn't read first line.");
            }

            // For example, a first line of ">sp|P1|NAME" returns true, and the same line read by
            // IsUniProtXml returns false.
            return IsFastaText(firstLine);
        }

        /// <summary>
        /// Determines if the text given references a valid FASTA file.
        /// </summary>
        private bool IsFastaText(string text)
        {
            return text.StartsWith(">");
        }

        /// <summary>
        /// Determines if the path given references a valid UniProt XML file.
        /// </summary>
        private bool IsUniProtXml(string path)
        {
            string firstLine;

            using (FileStream fileStream = File.OpenRead(path))
            using (StreamReader reader = new(fileStream))
            {
                firstLine = reader.ReadLine();

                reader.Dispose();
            }

            if (firstLine is null)
            {
                throw new InvalidDataException("Couldn't read first line.");
            }

            return IsUniProtXmlText(firstLine);
        }

        /// <summary>
        /// Determines if the text given references a valid UniProt XML file.
        /// </summary>
        private bool IsUniProtXmlText(string text)
        {
            // The comparison is case-sensitive, so a document beginning with "<?XML" or with
            // whitespace before the declaration is not recognized.
            return text.StartsWith("<?xml");
        }

        #endregion
    }
}
