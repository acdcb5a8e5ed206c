/*
 * Wraps another candidate provider and splits each sequence it yields into digested peptides,
 * yielding one wrapped candidate per kept peptide. GetCandidateIsoformSequences builds one
 * ProteinDigestor whose filter keeps a peptide only if its minimum monoisotopic mass is within the
 * precursor limit and it holds a terminus, an endogenous cleavage, a sequence variant or a
 * KnownIncongruent feature. The nested CandidateIsoformSequence takes isoform and applied features
 * from the source candidate, and sequence, possible modifications and positions from the peptide.
 * The method is an iterator, so nothing is read from the source until the result is enumerated.
 */
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Search;
using TopDownProteomics.Chemistry;

namespace TopDown.Digestion;

public class CandidateIsoformSequenceDigestor : ICandidateIsoformSequenceProvider
{
    private TopDown.Search.ICandidateIsoformSequenceProvider _original;
    private ICleavageRule _cleavageRule;
    private int _missedCleavages;
    private ICoreInformationProvider _coreInformationProvider;
    private double _precursorSelectionMaxMass; // highest precursor mass searched (default: the generator's MaximumMassToSearch)

    public CandidateIsoformSequenceDigestor(
        TopDown.Search.ICandidateIsoformSequenceProvider original,
        ICleavageRule cleavageRule,
        int missedCleavages,
        ICoreInformationProvider coreInformationProvider,
        double precursorSelectionMaxMass = 70000)
    {
        _original = original;
        _cleavageRule = cleavageRule;
        _missedCleavages = missedCleavages;
        _coreInformationProvider = coreInformationProvider;
        _precursorSelectionMaxMass = precursorSelectionMaxMass;
    }

    public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(
        IMessenger? messenger = null,
        CancellationToken cancellationToken = default,
        IProgress<double>? progress = null)
    {
        // Only minMass is tested against the limit; maxMass is ignored. With the default limit of
        // 70000, a peptide whose minimum monoisotopic mass is 70000.5 is dropped even if it
        // contains the N-terminus.
        ProteinDigestor proteinDigestor = new ProteinDigestor(_coreInformationProvider, _cleavageRule, _missedCleavages, (peptide, minMass, maxMass) => (minMass.GetMass(MassType.Monoisotopic) <= _precursorSelectionMaxMass) && (peptide.ContainsNTerminus || peptide.ContainsCTerminus || peptide.ContainsEndogenousCleavage || peptide.ContainsSequenceVariant || peptide.Features.Any(f => f.Type == ProteinFeatureType.KnownIncongruent)));
        // The messenger, cancellation token and progress reporter are passed straight to the
        // wrapped provider, so progress reflects the source sequences rather than the peptides.
        foreach (ICandidateIsoformSequence originalSequence in _original.GetCandidateIsoformSequences(messenger, cancellationToken, progress))
        {
            foreach (IPeptide peptide in proteinDigestor.DigestSequence(_cleavageRule, originalSequence.Sequence, originalSequence.PossibleModifications))
            {
                // The digestor's MinMass and MaxMass are read at each yield and handed to the
                // candidate as its mass bounds.
                yield return new CandidateIsoformSequence(originalSequence, peptide, proteinDigestor.MinMass, proteinDigestor.MaxMass);
            }
        }
    }

    /// <summary>
    /// Merges a source candidate with one of its peptides, choosing for each member whether the
    /// source or the peptide supplies it.
    /// </summary>
    private class CandidateIsoformSequence : ICandidateIsoformSequence
    {
        private ICandidateIsoformSequence _original;
        private IPeptide _peptide;
        private IDualMass _minMass;
        private IDualMass _maxMass;

        public CandidateIsoformSequence(ICandidateIsoformSequence original, IPeptide peptide, IDualMass minMass, IDualMass maxMass)
        {
            _original = original;
            _peptide = peptide;
            _minMass = minMass;
            _maxMass = maxMass;
        }

        public IProteinIsoform Isoform
        {
            get { return _original.Isoform; }
        }

        public string Sequence
        {
            get { return _peptide.Sequence; }
        }

        public ICollection<IProteinFeature> AppliedSequenceFeatures
        {
            // A null collection from the source becomes an empty array, so callers can enumerate
            // it without a null check.
            get { return _original.AppliedSequenceFeatures ?? Array.Empty<IProteinFeature>(); }
        }

        public ICollection<IProteinFeature> PossibleModifications
        {
            get { return _peptide.Features; }
        }

        public ICollection<IProteinFeature> AppliedModifications
        {
            get { return _original.AppliedModifications ?? Array.Empty<IProteinFeature>(); }
        }

        public bool IsSubsequence
        {
            // A peptide counts as a subsequence if the source was one or its length differs from the source.
            get {  return _original.IsSubsequence || _peptide.Sequence.Length != _original.Sequence.Length; }
        }

        public bool ContainsNTerminus
        {
            // A terminus counts only if both hold it, so a peptide at the start of a source that
            // lacks the N-terminus reports false.
            get { return _original.ContainsNTerminus && _peptide.ContainsNTerminus; }
        }

        public bool ContainsCTerminus
        {
            get { return _original.ContainsCTerminus && _peptide.ContainsCTerminus; }
        }

        public bool ContainsEndogenousCleavage
        {
            // Endogenous cleavage and variant flags come from the source alone, even when the
            // peptide lies away from those sites.
            get { return _original.ContainsEndogenousCleavage; }
        }

        public bool ContainsSequenceVariant
        {
            get { return _original.ContainsSequenceVariant; }
        }

        public int StartIndex
        {
            // Cut points are relative to the source sequence, so they are shifted by its start.
            // Cut points are 1-based, indices 0-based: a StartIndex of 10 and a cut point of 3 give 12.
            get { return _original.StartIndex + _peptide.NTerminalCutPoint - 1; }
        }

        public int EndIndex
        {
            // Uses the same shift as StartIndex: a StartIndex of 10 and a C-terminal cut point of
            // 8 give 17.
            get { return _original.StartIndex + _peptide.CTerminalCutPoint - 1; }
        }

        /// <summary>
        /// Both mass bounds come from the values given at construction, not from the peptide
        /// sequence.
        /// </summary>
        public double GetMaximumMass(MassType massType)
        {
            return _maxMass.GetMass(massType);
        }

        public double GetMinimumMass(MassType massType)
        {
            return _minMass.GetMass(massType);
        }
    }
}
