/*
 * Reads FASTA protein databases from a file path or from in-memory text, handing full parsing to
 * FastaSequenceParser and doing a lighter summary pass itself. Parse and ParseText return lazy
 * sequences, so the file opened by Parse stays open until the enumeration ends or is disposed.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TopDown.Proteomics;
using TopDown.Tools;

namespace TopDown.IO.Fasta;

public class FastaParser : IProteinEntryFileParser<FastaSequenceEntry>
{
    public IEnumerable<FastaSequenceEntry> Parse(string path)
    {
        return FastaSequenceParser.ParseNew(path);
    }

    public IEnumerable<FastaSequenceEntry> ParseText(string text)
    {
        return FastaSequenceParser.ParseTextNew(text);
    }

    public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default)
    {
        using (var fileStream = File.OpenRead(path))
            using (var reader = new StreamReader(fileStream))
            {
                return GetSummaryAux(reader, token);
            }
    }

        public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default)
        {
            using (var reader = new StringReader(text))
            {
                return GetSummaryAux(reader, token);
            }
        }
    
        /// <summary>
        /// Counts entries by counting lines that start with '&gt;', without reading any sequence.
        /// On cancellation it stops and returns the count reached so far. The other summary fields
        /// are always an empty list and zeros.
        /// </summary>
        private static ProteinDatabaseSummary GetSummaryAux(TextReader reader, CancellationToken token = default)
        {
            var numPeptides = 0;
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                if (line.StartsWith(('>')))
                {
                    numPeptides++;
                }
            }

            return new ProteinDatabaseSummary(numPeptides, new List<string>(), 0, 0);
        }
}
