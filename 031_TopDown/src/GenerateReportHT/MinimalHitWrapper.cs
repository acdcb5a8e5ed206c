using TopDown.ResultReport;
using System;
using System.Collections.Generic;
using TopDown.Database;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Proteomics;
using TopDown.Reporting;
using TopDown;
using TopDown;

namespace GenerateReportHT
{
    /// <summary>
    /// Metadata classs that wraps a minimal hit and it's data.
    /// </summary>
    public class MinimalHitWrapper : IMinimalHitWrapper
    {
        public MinimalHitWrapper(IMinimalHit minimalHit)
        {
            MinimalHit = minimalHit;
            // The list starts empty and non-null so the CreateAndAdd methods can append without a
            // null check.
            QualitativeConfidences = new List<IQualitativeConfidence>();
        }

        public IMinimalHit MinimalHit { get; set; }
        public DataFile DataFile { get; set; }
        public ChemicalProteoform ChemicalProteoform { get; set; }

        // A minimal hit carries no hit hash; the FDR groups it by the string keys below, through their hash codes.
        IHitHash IMinimalHitWrapper.HitHash => null;
        int IMinimalHitWrapper.ProteoformHash => ProteoformHash.GetHashCode();
        int IMinimalHitWrapper.IsoformAccession => IsoformAccession.GetHashCode();
        int IMinimalHitWrapper.EntryAccession => EntryAccession.GetHashCode();
        public ICollection<Spectrum> Spectra { get; set; }
        public ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }

        public string ProteoformHash
        {
            // Terminal modifications contribute "set:id" only when the set id is non-empty,
            // otherwise an empty segment, so a hit with accession "P1", sequence "AB", hash 7 and
            // only an N-terminal "S:2" yields "P1-AB-7-S:2-".
            get { return string.Format("{0}-{1}-{2}-{3}-{4}", MinimalHit.Accession, MinimalHit.Sequence, MinimalHit.ModificationHashCode, !string.IsNullOrEmpty(MinimalHit.NTerminalModificationSetId) ? string.Format("{0}:{1}", MinimalHit.NTerminalModificationSetId, MinimalHit.NTerminalModificationId) : "", !string.IsNullOrEmpty(MinimalHit.CTerminalModificationSetId) ? string.Format("{0}:{1}", MinimalHit.CTerminalModificationSetId, MinimalHit.CTerminalModificationId) : ""); }
        }

        public string IsoformAccession
        {
            get { return MinimalHit.Accession; }
        }

        public string EntryAccession
        {
            // An isoform accession such as "P12345-2" maps to the entry accession "P12345"; an
            // accession without a hyphen is returned unchanged. Only the first hyphen counts.
            get { return MinimalHit.Accession.Contains("-") ? MinimalHit.Accession.Substring(0, MinimalHit.Accession.IndexOf("-", StringComparison.Ordinal)) : MinimalHit.Accession; }
        }

        /// <summary>
        /// Keeping track of the scores for the use of decoy return condition.
        /// </summary>
        public double ScoreForDecoy { get; set; }

        /// <summary>
        /// For figuring out if this is a better report than a current best report.
        /// </summary>
        /// <param name="currentBest">IMinimalHitWrapper to determine if this wrapper is better than this parameter</param>
        /// <returns></returns>
        public bool IsBetterThan(IMinimalHitWrapper currentBest)
        {
            // Any wrapper beats an absent current best, so the first candidate always wins.
            if (currentBest == null)
                return true;

            // Compares the minimal hits' scores, not this wrapper's own ScoreForDecoy property.
            // Ties return false, so the earlier best is kept.
            return MinimalHit.ScoreForDecoy > currentBest.MinimalHit.ScoreForDecoy;
        }

        /// <summary>
        /// Creates and returns the local QualitativeConfidence at the provided aggregation level.
        /// </summary>
        /// <param name="pValue">P value.</param>
        /// <param name="qValue">Q value.</param>
        /// <param name="aggregationLevel">Aggregation level of the target.</param>
        public IQualitativeConfidence CreateAndAddLocalQualitativeConfidence(double pValue, double qValue, AggregationLevel aggregationLevel)
        {
            // Local confidences carry p and q values but leave the global q value unset.
            var qc = new FdrCalculator.QualitativeConfidence
            {
                AggregationLevel = aggregationLevel,
                Pvalue = pValue,
                Qvalue = qValue
            };
            QualitativeConfidences.Add(qc);
            return qc;
        }

        /// <summary>
        /// Creates and returns the global QualitativeConfidence at the provided aggregation level.
        /// </summary>
        /// <param name="globalQValue">Global Q value.</param>
        /// <param name="aggregationLevel">Aggregation level of the measurement.</param>
        public IQualitativeConfidence CreateAndAddGlobalQualitativeConfidence(double globalQValue, AggregationLevel aggregationLevel)
        {
            // Global confidences set only the global q value; the p and q values stay at their
            // defaults.
            var qc = new FdrCalculator.QualitativeConfidence
            {
                AggregationLevel = aggregationLevel,
                GlobalQvalue = globalQValue
            };
            QualitativeConfidences.Add(qc);
            return qc;
        }

        /// <summary>
        /// Takes information from the minimal hit and populates a chemical proteoform.
        /// </summary>
        /// <param name="provider">The source of modification information.</param>
        public void PopulateChemicalProteoform(ICoreInformationProvider provider)
        {
            // A fresh entry and isoform are built on every call, so deduplication against stored
            // proteins is left to the bulk insert.
            var entry = new ProteinEntry(EntryAccession, null, MinimalHit.EntryDescription, MinimalHit.TaxonId)
            {
                UniProtId = MinimalHit.UniProtId,
            };

            var isoform = entry.CreateIsoform(IsoformAccession, MinimalHit.IsoformDescription, MinimalHit.IsoformSequence);

            var proteoform = ChemicalProteoform.Create(provider, MinimalHit.Sequence, MinimalHit.ModificationHashCode, MinimalHit.NTerminalModificationSetId, MinimalHit.NTerminalModificationId, MinimalHit.CTerminalModificationSetId, MinimalHit.CTerminalModificationId);

            // The trailing zero is passed as a fixed argument to AddIsoform for every hit.
            var biologicalProteoform = proteoform.AddIsoform(isoform, MinimalHit.AppliedSequenceFeatures, MinimalHit.StartIndex, MinimalHit.EndIndex, 0);
            biologicalProteoform.IsEndogenousCleavage = MinimalHit.IsEndogenousCleavage;
            biologicalProteoform.Description = MinimalHit.ProteoformDescription;

            // Assigned last, so ChemicalProteoform stays unchanged if any earlier step throws.
            ChemicalProteoform = proteoform;
        }
    }
}
