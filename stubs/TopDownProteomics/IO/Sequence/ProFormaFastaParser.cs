// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TopDownProteomics.ProForma;

namespace TopDownProteomics.IO.Sequence
{
    /// <summary>
    /// Reads FASTA-style files whose sequence lines are ProForma text (lines of one record are
    /// joined). Headers "xx|ACCESSION|description" give the accession; other headers are the
    /// description only. Entries are read lazily, one enumeration reads the file once.
    /// </summary>
    public class ProFormaFastaParser
    {
        private static readonly Regex _uniProtHeader = new Regex(@"^\w{2}\|([^|]*)\|(.*)$");

        public IEnumerable<ProFormaSequenceEntry> ParseNew(string path)
        {
            using var reader = new StreamReader(path);
            foreach (var entry in Parse(reader))
                yield return entry;
        }

        public IEnumerable<ProFormaSequenceEntry> ParseTextNew(string text)
        {
            using var reader = new StringReader(text);
            foreach (var entry in Parse(reader))
                yield return entry;
        }

        private static IEnumerable<ProFormaSequenceEntry> Parse(TextReader reader)
        {
            var parser = new ProFormaParser();
            string? header = null;
            var sequence = new StringBuilder();
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line[0] == '>')
                {
                    if (header != null)
                        yield return Create(parser, header, sequence.ToString());
                    header = line.Substring(1).Trim();
                    sequence.Clear();
                }
                else if (header != null)
                {
                    sequence.Append(line);
                }
            }
            if (header != null)
                yield return Create(parser, header, sequence.ToString());
        }

        private static ProFormaSequenceEntry Create(ProFormaParser parser, string header, string sequence)
        {
            string? accession = null;
            string description = header;
            var match = _uniProtHeader.Match(header);
            if (match.Success)
            {
                accession = match.Groups[1].Value;
                description = match.Groups[2].Value;
            }
            return new ProFormaSequenceEntry(accession, description, parser.ParseString(sequence));
        }
    }
}
