/*
 * Loads a FASTA reference file into a lookup by accession and reports where a given sequence lies
 * within the stored protein for that accession. Initialize must run before
 * GetUpdatedProteinInformation; otherwise the lookup is null and a TopDownException is thrown.
 * Each lookup returns a MinimalIsoformInfo holding the full stored sequence, the matched start and
 * end positions, and an identifier taken from the FASTA description.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.IO.Fasta;
using TopDown.Reporting;

namespace TopDown.IO
{
    public class FastaAccessionMapper : IAccessionMapper
    {
        public FastaAccessionMapper(string referenceFilePath)
        {
            _referenceFilePath = referenceFilePath;
        }

        public IAccessionMapperIsoformInfo GetUpdatedProteinInformation(string accession, string sequence)
        {
            if(_map == null)
            {
                throw new TopDown.TopDownException("Mapping not Initialized.");
            }

            // The dictionary indexer throws KeyNotFoundException for an accession that was not
            // loaded.
            var id = this._map[accession];
            // Ordinal search takes the first match: "PEP" in "MPEPT" gives index 1, so StartIndex
            // is 1 and the inclusive EndIndex is 1 + 3 - 1 = 3.
            var index = id.Sequence.IndexOf(sequence, StringComparison.Ordinal);

            if(index >= 0)
            {
                var strIndex = id.Description.IndexOf(' ');
                string? uniprotId = null;

                // A description with no space, or one that starts with a space, leaves UniprotId
                // null.
                if(strIndex > 0)
                {
                    // Takes the text before the first space, so "ABC12 x"
                    // gives "ABC12".
                    uniprotId = id.Description.Substring(0, strIndex);
                }

                return new FastaAccessionMapper.MinimalIsoformInfo(id.AccessionNumber, id.Sequence)
                {
                    UniprotId = uniprotId,
                    TaxonId = 9606,
                    StartIndex = index,
                    EndIndex = index + sequence.Length - 1,
                    // Just return no new features.
                };
            }
            else
            {
                throw new TopDown.TopDownException("Couldn't find correct sequence for " + accession + ".");
            }
        }

        public void Initialize(IEnumerable<string> accessionsToInclude, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // Each call discards any earlier map and rebuilds it from the file.
            _map = new Dictionary<string, FastaSequenceEntry>();

            FastaParser fp = new FastaParser();

            foreach(FastaSequenceEntry e in fp.Parse(this._referenceFilePath))
            {
                if(e.AccessionNumber != null)
                {
                    // Entries without an accession are skipped, and a repeated accession makes
                    // Dictionary.Add throw ArgumentException.
                    this._map.Add(e.AccessionNumber, e);
                }
            }
        }

        private readonly string _referenceFilePath;

        /// <summary>
        /// Null until Initialize runs, which GetUpdatedProteinInformation checks first.
        /// </summary>
        private Dictionary<string, FastaSequenceEntry>? _map;

        /// <summary>
        /// Result type returned by GetUpdatedProteinInformation, carrying the stored accession and
        /// the full stored sequence rather than the matched fragment.
        /// </summary>
        private class MinimalIsoformInfo : IAccessionMapperIsoformInfo
        {
            public MinimalIsoformInfo(string accession, string isoformSequence)
            {
                this.Accession = accession;
                this.IsoformSequence = isoformSequence;
            }

            public string Accession { get; set; }

            public string? UniprotId { get; set; }

            public int TaxonId { get; set; }

            public string IsoformSequence { get; set; }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public ICollection<TopDown.Proteomics.IProteinFeature> AppliedSequenceFeatures { get; set; }
        }
    }
}
