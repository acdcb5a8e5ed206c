/*
 * Holds one protein isoform's identity and sequence, together with flags and weights the search
 * can set later. Features stay null until the first AddFeature call or until something assigns the
 * Features property. Every AddFeature overload funnels into one private list, and Features is a
 * live read-only view of that list. Construction starts the isoform as a full-length sequence with
 * prior weight 1.0 and no candidate sequences.
 */
using System.Collections.ObjectModel;
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    public class ProteinIsoform : IProteinIsoform
    {
        private List<IProteinFeature> _features;

        /// <summary>
        /// Both termini flags start true and PriorWeight starts at 1.0, so a new isoform counts as
        /// a full, unweighted sequence until a caller says otherwise; Features is deliberately left
        /// null here.
        /// </summary>
        public ProteinIsoform(string accessionNumber, IProteinEntry proteinEntry, string description, string sequence)
        {
            AccessionNumber = accessionNumber;
            ProteinEntry = proteinEntry;
            Description = description;
            Sequence = sequence;
            ContainsNTerminus = true;
            ContainsCTerminus = true;
            PriorWeight = 1.0;
            CandidateIsoformSequences = new List<ICandidateIsoformSequence>();
        }

        public int Id { get; set; }

        public string AccessionNumber { get; }

        public IProteinEntry ProteinEntry { get; }

        /// <summary>
        /// The explicit interface member lets callers that only see the summary interface get the
        /// same entry, typed as its summary.
        /// </summary>
        IProteinEntrySummary IProteinIsoformSummary.ProteinEntry => ProteinEntry;

        public string Description { get; }

        public string Sequence { get; }

        public IReadOnlyCollection<IProteinFeature> Features { get; set; }

        public bool IsAlternateIsoform { get; set; }

        public double PriorWeight { get; set; }

        public ICollection<ICandidateIsoformSequence> CandidateIsoformSequences { get; set; }

        public bool ContainsNTerminus { get; set; }

        public bool ContainsCTerminus { get; set; }

        public bool IsModified { get; set; }

        public bool IsSubsequence { get; set; }

        public bool IsCanonical { get; set; }

        public void AddFeature(int index, IModificationIdentifier modification)
        {
            // Unpacks the identifier's set id and numeric id and hands them to the overload that
            // builds the PTM feature.
            AddFeature(index, modification.ModificationSetId, modification.ModificationId);
        }

        public void AddFeature(int index, string modificationSetId, int modificationId)
        {
            EnsureFeatureCollections();
            _features.Add(ProteinFeature.CreatePtm(index, modificationSetId, modificationId));
        }

        public void AddFeature(IProteinFeature feature)
        {
            EnsureFeatureCollections();
            _features.Add(feature);
        }

        /// <summary>
        /// Same as the three-argument overload, but the created PTM carries its own prior weight
        /// instead of the default.
        /// </summary>
        public void AddFeature(int index, string modificationSetId, int modificationId, double priorWeight)
        {
            EnsureFeatureCollections();
            _features.Add(ProteinFeature.CreatePtm(index, modificationSetId, modificationId, priorWeight));
        }

        /// <summary>
        /// The list and its ReadOnlyCollection wrapper are made together and only once, so later
        /// Adds appear through Features without a new wrapper being made.
        /// </summary>
        private void EnsureFeatureCollections()
        {
            if (_features == null)
            {
                _features = new List<IProteinFeature>();
                Features = new ReadOnlyCollection<IProteinFeature>(_features);
            }
        }
    }
}
