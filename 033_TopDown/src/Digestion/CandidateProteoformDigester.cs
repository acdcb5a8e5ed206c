/*
 * Re-digests every candidate proteoform from a wrapped provider into peptide-level candidates.
 * GetCandidates asks the wrapped provider for all candidates by passing null targets. It cuts each
 * sequence with the configured cleavage rule and missed-cleavage limit through ProteinDigestor,
 * then rebuilds each peptide as a ChemicalProteoform carrying the modifications that fall inside
 * it. Each peptide becomes a SubCandidateProteoform of its parent with its computed mass, kept
 * only if no targets were given or some target accepts it through the inherited
 * IsCandidateValidForTarget. Results are produced lazily, so nothing is digested until the caller
 * enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Digestion
{
    public class CandidateProteoformDigester : SlidingCandidateProteoformProvider
    {
        /// <summary>
        /// Wrapped provider whose candidates are digested; it is always asked for all candidates,
        /// never filtered by target.
        /// </summary>
        private ICandidateProteoformProvider _original;
        private ICleavageRule _cleavageRule;
        /// <summary>
        /// Upper bound on missed cleavages handed to DigestProtein; 0 yields only peptides between
        /// adjacent cut points.
        /// </summary>
        private int _missedCleavages;
        private ICoreInformationProvider _coreInformationProvider;

        public CandidateProteoformDigester(ICandidateProteoformProvider original, ICleavageRule cleavageRule, int missedCleavages, Parameters parameters, ICoreInformationProvider coreInformationProvider) : base(parameters)
        {
            _original = original;
            _cleavageRule = cleavageRule;
            _missedCleavages = missedCleavages;
            _coreInformationProvider = coreInformationProvider;
        }

        public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger = null,
            CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            // Created with the default average mass type, so the 1 to 10000 window below is in
            // average mass.
            var proteinDigestor = new ProteinDigestor(_coreInformationProvider);
            foreach (ICandidateProteoform candidateProteoform in _original.GetCandidates(null, messenger, cancellationToken, progress))
            {
                // Null when the proteoform has no modification list; DigestProtein then attaches
                // no features.
                IEnumerable<IProteinFeature> features = candidateProteoform.Proteoform.Modifications?.Select(m => ProteinFeature.CreatePtm(m.Index, m));
                // Only peptides whose average mass lies in [1, 10000] come back. The PTM features
                // only shape peptide features, while the modifications below are copied straight
                // from the parent proteoform.
                foreach (var peptide in proteinDigestor.DigestProtein(candidateProteoform.Proteoform.Sequence, _cleavageRule, features, _missedCleavages, 1, 10000))
                {
                    // Both cut points are 1-based and inclusive: sc is the first residue of the
                    // peptide, ec the last.
                    int sc = peptide.NTerminalCutPoint;
                    int ec = peptide.CTerminalCutPoint;
                    ChemicalProteoform newProteoform = new ChemicalProteoform(peptide.Sequence);

                    // Assign the modifications.
                    if (candidateProteoform.Proteoform.Modifications != null)
                    {
                        foreach (IIndexedModificationIdentifier ptm in candidateProteoform.Proteoform.Modifications)
                        {
                            // Modification indices are 0-based, so the peptide covers indices sc-1
                            // through ec-1. Example: sc = 5 and ec = 12 keep indices 4 to 11,
                            // index 4 becomes 0 and index 11 becomes 7, while index 12 is dropped.
                            if (ptm.Index >= sc - 1 && ptm.Index < ec)
                            {
                                newProteoform.AddModification(ptm.Index - (sc - 1), ptm);
                            }
                        }
                    }

                    // Assign the N-terminal modification.
                    if (peptide.ContainsNTerminus && candidateProteoform.Proteoform.NTerminalModification != null)
                    {
                        // A terminal modification goes only to a peptide that keeps that end of
                        // the parent sequence.
                        newProteoform.NTerminalModification = candidateProteoform.Proteoform.NTerminalModification;
                    }

                    // Assign the C-terminal modification.
                    if (peptide.ContainsCTerminus && candidateProteoform.Proteoform.CTerminalModification != null)
                    {
                        newProteoform.CTerminalModification = candidateProteoform.Proteoform.CTerminalModification;
                    }

                    // Compute the proteoform mass.
                    IDualMass mass = ProteomicsUtilityExtended.GetProteoformMass(newProteoform, _coreInformationProvider);

                    // Compute the new proteoform.
                    ICandidateProteoform peptideCandidate = new SubCandidateProteoform(candidateProteoform,
                        peptide.NTerminalCutPoint - 1, peptide.CTerminalCutPoint - 1, mass);

                    // The sub-candidate above records the parent span as 0-based sc-1 and ec-1.
                    // Null targets accept every peptide; otherwise one accepting target is enough.
                    if (targets == null || targets.Any(t => IsCandidateValidForTarget(peptideCandidate, t)))
                    {
                        yield return peptideCandidate;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a per-proteoform PTM cap, stored under MaximumPTMsPerProteoformKey, to the
        /// precursor tolerance kept by the base class.
        /// </summary>
        public class Parameters : SlidingParameters
        {
            public const string MaximumPTMsPerProteoformKey = "maximum_ptms_per_proteoform";

            public Parameters(ITolerance precursorTolerance, int maximumPtmsPerProteoform = 4) : base(precursorTolerance)
            {
                MaximumPTMsPerProteoform = maximumPtmsPerProteoform;
            }

            /// <summary>
            /// Read from and written to the base parameter store under the key, so it returns
            /// whatever was last set, including the fallback from EnsureDefaultValues.
            /// </summary>
            public int MaximumPTMsPerProteoform { get { return GetParameter<int>(MaximumPTMsPerProteoformKey); } set { SetParameter(MaximumPTMsPerProteoformKey, value); } }

            public override void EnsureDefaultValues()
            {
                base.EnsureDefaultValues();
                // overwriteValue: false keeps any value already set; 4 only fills a missing entry.
                SetParameter(MaximumPTMsPerProteoformKey, 4, overwriteValue: false);
            }
        }
    }
}
