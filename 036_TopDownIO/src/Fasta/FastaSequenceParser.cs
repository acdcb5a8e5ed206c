/*
 * Turns FASTA text into FastaSequenceEntry objects one at a time. Both internal entry points wrap
 * a reader and defer to one line loop. The loop collects a header and its sequence lines and emits
 * an entry when a new header, a blank line or the end of input arrives. Each entry's header is
 * then split by a UniProt-style regex, and its sequence loses a trailing '*'.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace TopDown.IO.Fasta
{
    public static class FastaSequenceParser
    {
        /// <summary>
        /// The pattern is unanchored, so it can match anywhere in the header; for "sp|P1|Prot A",
        /// group 1 is "P1" and group 2 is "Prot A".
        /// </summary>
        private static Regex _uniProtRegex = new Regex(@"\w{2}\|([^|]*)\|(.*)");

        internal static IEnumerable<FastaSequenceEntry> ParseNew(string path)
        {
            using (var fileStream = File.OpenRead(path))
            using (var reader = new StreamReader(fileStream))
            {
                foreach (var result in ParseAuxNew(reader))
                {
                    yield return result;
                }
            }
        }

        internal static IEnumerable<FastaSequenceEntry> ParseTextNew(string text)
        {
            using (var reader = new StringReader(text))
            {
                foreach (var result in ParseAuxNew(reader))
                {
                    yield return result;
                }
            }
        }

        private static IEnumerable<FastaSequenceEntry> ParseAuxNew(TextReader reader)
        {
            string? header = null;
            string? sequence = null;

            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                // A blank line also ends the current entry. Traced with ">a", "MKV", "LLA*", "",
                // ">b", "GG": entry a with MKVLLA* is yielded at the blank line, the blank itself
                // then sets the sequence to "", and b ends as "GG" at the end of input.
                if (line.StartsWith(">") || string.IsNullOrEmpty(line))
                {
                    if (header != null && sequence != null)
                    {
                        yield return CreateFastaSequenceEntry(header, sequence);

                        header = null;
                        sequence = null;
                    }
                }

                if (line.StartsWith(">"))
                {
                    header = line.Substring(1);
                }
                else if (sequence == null)
                {
                    sequence = line.Trim();
                }
                else
                {
                    sequence += line.Trim();
                }
            }

            // Flushes the last entry; a header with no lines after it is dropped.
            if (header != null && sequence != null)
            {
                yield return CreateFastaSequenceEntry(header, sequence);
            }
        }

        private static FastaSequenceEntry CreateFastaSequenceEntry(string header, string sequence)
        {
            var match = _uniProtRegex.Match(header);

            string name;
            string? accessionCode = null;
            if (match.Success)
            {
                name = match.Groups[2].Value;
                accessionCode = match.Groups[1].Value;
            }
            else
            {
                name = header;
            }

            sequence = CleanSequence(sequence);

            return new FastaSequenceEntry(accessionCode, name, sequence);
        }

        private static string CleanSequence(string sequence)
        {
            // Only one trailing '*' is removed.
            if (!string.IsNullOrEmpty(sequence) && sequence.EndsWith("*"))
            {
                sequence = sequence.Substring(0, sequence.Length - 1);
            }

            return sequence;
        }
    }
}
