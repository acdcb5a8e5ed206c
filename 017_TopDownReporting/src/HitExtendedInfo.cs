/*
 * Carries a hit's identifying hash together with its confidences, scores, precursor mass data,
 * matched ions and scan numbers as settable properties. The constructor fills only the hash,
 * confidences and score array. Mass, ions and scan numbers stay null or default until they are
 * assigned, and the given collection and array are stored by reference.
 */
using System.Collections.Generic;
using TopDownProteomics.Chemistry;
using TopDown.ResultReport;

namespace TopDown.Reporting
{
    public class HitExtendedInfo : IHitExtendedInfo
    {
        public HitExtendedInfo(IHitHash hitHash, ICollection<IQualitativeConfidence> qualitativeConfidences, double[] scores)
        {
            HitHash = hitHash;
            QualitativeConfidences = qualitativeConfidences;
            Scores = scores;
        }

        public IHitHash HitHash { get; set; }

        public ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }

        public double? ObservedPrecursorMass { get; set; }
        public MassType ObservedPrecursorMassType { get; set; }
        public ICollection<IMatchingIon> MatchingFragmentIons { get; set; }

        public double[] Scores { get; set; }

        public ICollection<int> PrecursorScanNumbers { get; set; }

        public ICollection<int> FragmentScanNumbers { get; set; }
    }
}
