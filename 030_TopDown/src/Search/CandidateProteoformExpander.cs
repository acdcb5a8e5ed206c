/*
 * Expands each candidate protein isoform sequence from a provider into many candidate proteoforms.
 * The order is: disulfide-bond variants, then mandatory applied modifications, then combinations
 * of optional modifications up to a PTM limit, then N- and C-terminal modification variants, plus
 * a first-residue-removed variant for sequences starting with M. Each variant is a wrapper around
 * the version it was derived from: it carries its own residues and mass and delegates
 * CanApplyModification down that chain, so features that collide with earlier ones are rejected.
 * GetCandidates either drops isoforms whose possible mass range, widened by the precursor
 * tolerance, matches no target precursor, or, in subsequence mode, hands every expanded candidate
 * to the inherited GetCandidates overload with a deduplicating comparer. The nested Parameters
 * class stores the settings under string keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.Messaging;
using TopDown.Partitioners;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using IResidue = TopDownProteomics.Biochemistry.IResidue;

namespace TopDown.Search
{
    /// <summary>
    /// The same Parameters object is passed to the sliding base class, whose GetCandidates overload
    /// taking candidates, targets, the core information provider and a comparer is used in
    /// subsequence mode.
    /// </summary>
    public class CandidateProteoformExpander : SlidingCandidateProteoformProvider, ICandidateProteoformProvider
    {       
        #region Public Constructors

        /// <summary>
        /// The tolerance, subsequence flag, PTM limit and minimum length are copied once here, so
        /// later changes to the Parameters object do not reach this instance; the terminal
        /// modification lists, by contrast, are read from _parameters on every expansion.
        /// </summary>
        public CandidateProteoformExpander(ICandidateIsoformSequenceProvider candidateIsoformSequenceProvider,
            ICoreInformationProvider coreInformationProvider, Parameters parameters) : base(parameters)
        {
            _candidateIsoformSequenceProvider = candidateIsoformSequenceProvider;
            _coreInformationProvider = coreInformationProvider;
            _parameters = parameters;

            _precursorTolerance = parameters.PrecursorTolerance;

            _onlyConsiderSubsequences = parameters.OnlyConsiderSubsequences;
            _maxPtmsPerProteoform = parameters.MaximumPTMsPerProteoform;
            _minimumSequenceLength = parameters.MinimumSequenceLength;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Indicate total number of precursor mass targets searched. 
        /// </summary>
        /// <returns>Number of precursor mass targets.</returns>
        public int GetProteoformsSearchedCount()
        {
            return 0;
        }

        /// <summary>
        /// Indicate total number of proteoforms in database. 
        /// </summary>
        /// <returns>Number of proteoforms.</returns>
        public int GetNumProteoformsInDatabase()
        {
            return GetProteoformsSearchedCount();
        }

        private IEnumerable<ICandidateProteoform> GetCandidateProteoformsAux(ICandidateIsoformSequence proteinIsoform)
        {
            // The terminal lists are read once per isoform and shared by every base candidate and
            // removal variant built below.
            ICollection<IModificationIdentifier> nTerminalModifications = _parameters.NTerminalModifications;
            ICollection<IModificationIdentifier> cTerminalModifications = _parameters.CTerminalModifications;

            string sequence = proteinIsoform.Sequence;

            // if the sequence is too short, no candidates are produced
            if (sequence.Length < _minimumSequenceLength)
            {
                // With the default minimum of 4, a three-residue sequence ends the enumeration
                // here before any candidate is built.
                yield break;
            }

            // This is an iterator, so no expansion work happens until the caller enumerates; each
            // base candidate's terminal variants are yielded before the next base candidate is
            // built.
            foreach (var baseCandidate in GetCandidateProteoforms(proteinIsoform))
            {
                foreach(var candidate in ApplyTerminalMods(baseCandidate, nTerminalModifications, cTerminalModifications))
                {
                    yield return candidate;
                }

                // The test uses the isoform's own sequence and is case-sensitive; every base
                // candidate of such an isoform gets a removal attempt, and Create returns null
                // when a modification sits on residue 0.
                if (sequence.StartsWith("M"))
                {
                    var firstAaRemovedVersion = FirstAARemovalCandidateProteoform.Create(baseCandidate, _coreInformationProvider);
                    if (firstAaRemovedVersion != null)
                    {
                        // Terminal modifications are applied after the removal, so the shortened
                        // candidate can still receive an N-terminal modification on its new first
                        // residue.
                        foreach (var candidate in ApplyTerminalMods(firstAaRemovedVersion, nTerminalModifications, cTerminalModifications))
                        {
                            yield return candidate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forms the cartesian product of N-terminal and C-terminal options, each including "no
        /// modification"; with 2 N-terminal and 1 C-terminal modification this yields up to 3 × 2 =
        /// 6 candidates, the first being baseCandidate itself.
        /// </summary>
        private IEnumerable<IModifyableResultCandidateProteoform> ApplyTerminalMods(IModifyableResultCandidateProteoform baseCandidate, IEnumerable<IModificationIdentifier> nTerminalModifications, IEnumerable<IModificationIdentifier> cTerminalModifications)
        {
            foreach (var nTermMod in ApplyTerminalMods(baseCandidate, nTerminalModifications, Terminus.N))
            {
                foreach (var bothTermMod in ApplyTerminalMods(nTermMod, cTerminalModifications, Terminus.C))
                {
                    yield return bothTermMod;
                }
            }
        }

        /// <summary>
        /// The unmodified candidate is yielded first, so a terminal modification is always
        /// optional; a null or empty list yields only that candidate.
        /// </summary>
        private IEnumerable<IModifyableResultCandidateProteoform> ApplyTerminalMods(IModifyableResultCandidateProteoform baseCandidate, IEnumerable<IModificationIdentifier> terminalModifications, Terminus terminus)
        {
            yield return baseCandidate;
            if (terminalModifications.IsNotNullAndAny())
            {
                foreach (var terminalMod in terminalModifications)
                {
                    // When the provider resolves an identifier to null, Create hands back
                    // baseCandidate unchanged, and it is yielded again here.
                    var safeTerminalMod = _coreInformationProvider.GetModification(terminalMod);
                    var nTerminallyModifiedProteoform = TerminallyModifiedCandidateProteoform.Create(baseCandidate, terminus, safeTerminalMod);

                    if (nTerminallyModifiedProteoform != null)
                    {
                        yield return nTerminallyModifiedProteoform;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a single unmodified BaseCandidateProteoform and, for each disulfide-bond
        /// feature, adds a bonded copy of every version built so far that accepts the bond. Two
        /// non-colliding bonds give 1, 2, then 4 versions; if the second bond collides with the
        /// first, the result is 1, 2, then 3. A null PossibleModifications returns just the base
        /// version.
        /// </summary>
        private IEnumerable<IModifyableResultCandidateProteoform> ApplyDisulfideBonds(ICandidateIsoformSequence baseCandidate, IModification halfDisulfideBond)
        {
            IList<IModifyableResultCandidateProteoform> allCurrentProteoformVersions = new List<IModifyableResultCandidateProteoform>()
            {
                BaseCandidateProteoform.Create(baseCandidate, _coreInformationProvider)
            };
            // New versions are collected separately because allCurrentProteoformVersions cannot be
            // modified while it is being enumerated; the buffer is cleared after each bond.
            var toBeAdded = new List<IModifyableResultCandidateProteoform>();

            if (baseCandidate.PossibleModifications != null)
            {
                foreach (var disulfidePossibility in baseCandidate.PossibleModifications.Where(m => m.Type == ProteinFeatureType.DisulfideBond))
                {
                    foreach (var proteoform in allCurrentProteoformVersions)
                    {
                        var newProteoform = DisulfideBondCandidateProteoform.Create(proteoform, disulfidePossibility, halfDisulfideBond);
                        if (newProteoform != null)
                        {
                            toBeAdded.Add(newProteoform);
                        }
                    }

                    allCurrentProteoformVersions.AddRange(toBeAdded);
                    toBeAdded.Clear();
                }
            }

            return allCurrentProteoformVersions;
        }

        /// <summary>
        /// Builds the full list of body-modified versions in three stages, each feeding the next:
        /// disulfide variants, mandatory applied modifications, then optional possible
        /// modifications grouped by residue index. The result is materialized, so
        /// GetCandidateProteoformsAux can enumerate it once per base candidate.
        /// </summary>
        private IEnumerable<IModifyableResultCandidateProteoform> GetCandidateProteoforms(ICandidateIsoformSequence proteinIsoform)
        {
            IList<IModifyableResultCandidateProteoform> allProteoforms = new List<IModifyableResultCandidateProteoform>();
            IList<IModifyableResultCandidateProteoform> recentlyAdded = new List<IModifyableResultCandidateProteoform>();

            // This list is materialized before the disulfide features are filtered out.
            var possibleModifications = proteinIsoform.PossibleModifications?.ToList();

            // The half-bond modification is looked up by identifier and placed at both ends of
            // each bond, so every bond adds twice its delta mass.
            allProteoforms = ApplyDisulfideBonds(proteinIsoform, _coreInformationProvider.GetModification(new ModificationIdentifier("PSI-MOD", 798))).ToList();

            // Disulfide features were already expanded above, so they are removed here and are not
            // reused as optional modifications.
            possibleModifications = possibleModifications?.Where(f => f.Type != ProteinFeatureType.DisulfideBond).ToList();

            // 1. add in proteoforms with specific modifications already applied
            if (proteinIsoform.AppliedModifications.IsNotNullAndAny())
            {
                // Each applied modification is mandatory: allProteoforms is replaced by only the
                // versions that accepted it, and versions where it collides or falls out of range
                // are dropped instead of kept unmodified.
                foreach (var appliedMod in proteinIsoform.AppliedModifications)
                {
                    IModification safeMod;
                    // Custom-mass and custom-formula features build their modification from the
                    // feature itself; every other type is resolved through the core information
                    // provider.
                    if (appliedMod.Type == ProteinFeatureType.ModifiedResidueCustomMass)
                    {
                        safeMod = CustomMassModification.CreateFromFeature(appliedMod);
                    } 
                    else if (appliedMod.Type == ProteinFeatureType.ModifiedResidueCustomFormula)
                    {
                        safeMod = CustomFormulaModification.CreateFromFeature(appliedMod, _coreInformationProvider);
                    }
                    else
                    {
                        safeMod = _coreInformationProvider.GetModification(appliedMod);
                    }
                    foreach (var proteoform in allProteoforms)
                    {
                        // Passing false keeps mandatory modifications from counting toward
                        // MaximumPTMsPerProteoform.
                        var newProteoform = ModifiedCandidateProteoform.Create(proteoform, appliedMod, safeMod, false);
                        if (newProteoform != null)
                        {
                            recentlyAdded.Add(newProteoform);
                        }
                    }

                    // For example, if 4 disulfide versions exist and the applied modification
                    // collides with a bond in 2 of them, 2 remain. If none accept it, the list
                    // becomes empty and the isoform yields no candidates.
                    allProteoforms = recentlyAdded;
                    // A new list is needed rather than Clear, because allProteoforms now refers to
                    // the old recentlyAdded list.
                    recentlyAdded = new List<IModifyableResultCandidateProteoform>();
                }
            }

            // 2. Iterate through combinations of proteoforms with optional possible modifications
            IPartitioner<IProteinFeature> partitioner = new GreedyPartitioner<IProteinFeature>((l, i) => l[0].Index == i.Index);

            // Sorting by Index lets the partitioner, whose predicate compares a feature's Index
            // with the first member of the current group, gather features that share a residue
            // index into one partition; a null list becomes an empty sequence.
            var possibleModsByIndex = possibleModifications?.OrderBy(m => m.Index);
            // Within a partition, every modification is applied only to versions that existed
            // before the partition, because recentlyAdded is merged after the inner loop.
            // Alternatives at the same residue are therefore not stacked onto each other. For
            // example, A and B at index 3 and C at index 7, starting from one base, give base, +A
            // and +B, then +C, +A+C and +B+C, for 6 versions.
            foreach (var partition in partitioner.PartitionOrderedEnumerable(possibleModsByIndex ?? Enumerable.Empty<IProteinFeature>()))
            {
                foreach (var uncastModification in partition)
                {
                    IModification safeMod;
                    if (uncastModification.Type == ProteinFeatureType.ModifiedResidueCustomMass)
                    {
                        safeMod = CustomMassModification.CreateFromFeature(uncastModification);
                    } 
                    else if (uncastModification.Type == ProteinFeatureType.ModifiedResidueCustomFormula)
                    {
                        safeMod = CustomFormulaModification.CreateFromFeature(uncastModification, _coreInformationProvider);
                    }
                    else
                    {
                        safeMod = _coreInformationProvider.GetModification(uncastModification);
                    }
                    foreach (var proteoform in allProteoforms)
                    {
                        // Only optional modifications raise NumPTMs, so with the default limit of
                        // 4, a version already carrying 4 optional modifications is not extended,
                        // whatever disulfides or applied modifications it has; a limit of 0
                        // disables optional modifications.
                        if (proteoform.NumPTMs < _maxPtmsPerProteoform)
                        {
                            var newProteoform = ModifiedCandidateProteoform.Create(proteoform, uncastModification, safeMod, true);
                            if (newProteoform != null)
                            {
                                recentlyAdded.Add(newProteoform);
                            }
                        }
                    }
                }

                allProteoforms.AddRange(recentlyAdded);
                recentlyAdded.Clear();
            }

            // The list includes the unmodified disulfide and applied-modification versions as well
            // as every combination added above.
            return allProteoforms;
        }

        /// <summary>
        /// Retrieve list of candidate proteoforms.
        /// </summary>
        /// <param name="targets">List of precursor mass targets, or null if sequence tags are supposed to be used instead.</param>
        /// <param name="messenger">Event messenger provider.</param>
        /// <param name="cancellationToken">Cancellation token for database search.</param>
        /// <param name="progress">Progress provider.</param>
        /// <returns>List of candidate proteoforms.</returns>
        public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets,
            IMessenger messenger = default,
            CancellationToken cancellationToken = default,
            IProgress<double> progress = default)
        {
            // Resolved once per call and used only for the search-space count and the mass filter;
            // a null parameter list stays null and counts as 0 terminal modifications.
            var nTermMods = _parameters.NTerminalModifications?.Select(_coreInformationProvider.GetModification).ToList();
            var cTermMods = _parameters.CTerminalModifications?.Select(_coreInformationProvider.GetModification).ToList();

            // Isoforms are streamed from the provider, which alone receives the cancellation token
            // and progress reporter.
            foreach (var proteinIsoform in _candidateIsoformSequenceProvider.GetCandidateIsoformSequences(messenger, cancellationToken, progress))
            {
                // Comparing with true makes a null messenger, whose null-conditional result is
                // null, skip the count entirely.
                if (true == messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>())
                {
                    // The count is computed from the isoform and the numbers of terminal
                    // modifications, not by expanding the isoform, so it costs nothing when no one
                    // listens.
                    var proteoformCount = ProteomicsUtility.GetProteoformCount(proteinIsoform, nTermMods?.Count ?? 0, cTermMods?.Count ?? 0);
                    messenger.Send(new TotalSearchSpaceIncreasedMessage(proteoformCount));
                }

                // In subsequence mode the mass filter below is not applied here; the expanded
                // candidates, the targets and the comparer go to the inherited overload, and
                // continue moves to the next isoform.
                if (_onlyConsiderSubsequences)
                {
                    // If we only want to consider the subsequences that are passed to this method, 
                    // this use case is different enough from the default that we return from the middle of the method here
                    var candidateProteoforms = GetCandidateProteoformsAux(proteinIsoform);
                    foreach (var proteoform in GetCandidates(candidateProteoforms, targets, _coreInformationProvider, new ProteoformCandidateEqualityComparer()))
                    {
                        yield return proteoform;
                    }
                    continue;
                }

                // Otherwise the whole isoform is skipped unless its possible mass range reaches
                // some target, and surviving isoforms are expanded without any further mass check
                // here.
                if (IsCandidateIsoformSequenceValidForAnyTarget(proteinIsoform, targets, nTermMods, cTermMods))
                {
                    foreach (var proteoform in GetCandidateProteoformsAux(proteinIsoform))
                    {
                        yield return proteoform;
                    }
                } 
            }
        }   

        #endregion

        #region Private Methods

        /// <summary>
        /// Decides, before expansion, whether any proteoform of this isoform could match a target.
        /// The minimum mass is lowered by one methionine when the sequence starts with M, then the
        /// minimum and maximum terminal shifts are added, and both ranges are widened by the
        /// precursor tolerance for monoisotopic and average mass separately. Null targets accept
        /// every isoform, and an empty target collection accepts none.
        /// </summary>
        private bool IsCandidateIsoformSequenceValidForAnyTarget(ICandidateIsoformSequence candidateIsoformSequence, IEnumerable<ITarget> targets,
            IEnumerable<IModification> nTermMods, IEnumerable<IModification> cTermMods)
        {
            if (targets == null)
            {
                return true;
            }

            IDualMass minMass = new MassPair(candidateIsoformSequence.GetMinimumMass(MassType.Monoisotopic), candidateIsoformSequence.GetMinimumMass(MassType.Average));
            IDualMass maxMass = new MassPair(candidateIsoformSequence.GetMaximumMass(MassType.Monoisotopic), candidateIsoformSequence.GetMaximumMass(MassType.Average));

            // the initial methionine may be removed
            if (candidateIsoformSequence.Sequence[0] == 'M')
            {
                var methionine = _coreInformationProvider.GetResidue('M');
                // Only the lower bound moves, because removing the first residue can only make a
                // proteoform lighter.
                minMass = ProteomicsUtility.Subtract(minMass, methionine.GetChemicalFormula());
            }

            // Item1 is the most negative combined terminal shift and Item2 the most positive; each
            // is zero when no terminal modification pushes the range that way.
            var shifts = FindMinMaxTermModShifts(nTermMods, cTermMods);
            minMass = ProteomicsUtility.Add(minMass, shifts.Item1);
            maxMass = ProteomicsUtility.Add(maxMass, shifts.Item2);

            var monoRange = _precursorTolerance.MassRangeFromTheoreticalRange(
                new Range(minMass.GetMass(MassType.Monoisotopic), maxMass.GetMass(MassType.Monoisotopic)));
            var avRange = _precursorTolerance.MassRangeFromTheoreticalRange(
                new Range(minMass.GetMass(MassType.Average), maxMass.GetMass(MassType.Average)));

            // One matching target is enough; Any stops at the first match.
            return targets.Any(t => IsCandidateIsoformSequenceValidForTarget(t, monoRange, avRange));
        }

        /// <summary>
        /// A target without precursors matches every isoform. Otherwise each precursor is checked
        /// against the range for its own mass type, and the first precursor in range is enough.
        /// </summary>
        private bool IsCandidateIsoformSequenceValidForTarget(ITarget target, Range monoRange, Range avRange)
        {
            if (!target.Precursors.IsNotNullAndAny())
            {
                return true;
            }

            foreach (var precursor in target.Precursors)
            {
                var range = precursor.MassType == MassType.Monoisotopic ? monoRange : avRange;
                if (range.IsInRange(precursor.Mass))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The lower shift sums the smallest non-positive N-terminal and C-terminal deltas and the
        /// upper shift sums the largest non-negative ones, because the unmodified terminus is
        /// always an option as well. Example: N-terminal deltas {+28, +42} leave the minimum at 0
        /// and set the maximum to 42; adding C-terminal deltas {−1, +1} gives a minimum of −1 and a
        /// maximum of 43.
        /// </summary>
        private Tuple<IDualMass, IDualMass> FindMinMaxTermModShifts(IEnumerable<IModification> nTermMods, IEnumerable<IModification> cTermMods)
        {
            IDualMass minShift = new MassPair(0.0, 0.0);
            IDualMass maxShift = new MassPair(0.0, 0.0);
            // Entries the provider resolved to null are dropped, so Min and Max never see them.
            nTermMods = nTermMods?.Where(m => m != null);
            cTermMods = cTermMods?.Where(m => m != null);

            if (nTermMods.IsNotNullAndAny())
            {
                IDualMass nTermMin = new MassPair(nTermMods.Min(m => m.GetDeltaMass(MassType.Monoisotopic)), nTermMods.Min(m => m.GetDeltaMass(MassType.Average)));
                // Only the monoisotopic sign is tested, and both components of the chosen pair
                // then come from the same per-type minimum.
                if (nTermMin.GetMass(MassType.Monoisotopic) <= 0.0)
                {
                    minShift = nTermMin;
                }

                IDualMass nTermMax = new MassPair(nTermMods.Max(m => m.GetDeltaMass(MassType.Monoisotopic)), nTermMods.Max(m => m.GetDeltaMass(MassType.Average)));
                if (nTermMax.GetMass(MassType.Monoisotopic) >= 0.0)
                {
                    maxShift = nTermMax;
                }
            }

            if (cTermMods.IsNotNullAndAny())
            {
                IDualMass cTermMin = new MassPair(cTermMods.Min(m => m.GetDeltaMass(MassType.Monoisotopic)), cTermMods.Min(m => m.GetDeltaMass(MassType.Average)));
                if (cTermMin.GetMass(MassType.Monoisotopic) <= 0.0)
                {
                    minShift = ProteomicsUtility.Add(minShift, cTermMin);
                }

                IDualMass cTermMax = new MassPair(cTermMods.Max(m => m.GetDeltaMass(MassType.Monoisotopic)), cTermMods.Max(m => m.GetDeltaMass(MassType.Average)));
                if (cTermMax.GetMass(MassType.Monoisotopic) >= 0.0)
                {
                    maxShift = ProteomicsUtility.Add(maxShift, cTermMax);
                }
            }

            return Tuple.Create(minShift, maxShift);
        }

        // This is used to dedupe candidate proteoforms
        private class ProteoformCandidateEqualityComparer : IEqualityComparer<ICandidateProteoform>
        {
            /// <summary>
            /// Two candidates are equal when they have the same sequence, the same N- and
            /// C-terminal modifications under ==, and the same hash of their indexed modifications;
            /// residues and masses are not compared, and a null on either side compares unequal.
            /// </summary>
            public bool Equals(ICandidateProteoform? x, ICandidateProteoform? y)
            {
                if (x == null || y == null)
                {
                    return false;
                }
                return x.Proteoform.Sequence == y.Proteoform.Sequence
                    && x.Proteoform.NTerminalModification == y.Proteoform.NTerminalModification
                    && x.Proteoform.CTerminalModification == y.Proteoform.CTerminalModification
                    && ProteomicsUtility.CreateHashFromModifications(x.Proteoform.Modifications) == ProteomicsUtility.CreateHashFromModifications(y.Proteoform.Modifications);
                    
            }

            /// <summary>
            /// Combines the same four values Equals compares, so equal candidates always hash
            /// alike; obj is dereferenced without a null check.
            /// </summary>
            public int GetHashCode(ICandidateProteoform obj)
            {
                var hash = new HashCode();
                hash.Add(obj.Proteoform.Sequence);
                hash.Add(obj.Proteoform.NTerminalModification);
                hash.Add(obj.Proteoform.CTerminalModification);
                hash.Add(ProteomicsUtility.CreateHashFromModifications(obj.Proteoform.Modifications));
                return hash.ToHashCode();
            }
        }

        /// <summary>
        /// Common shape of every layer in a variant chain, which ends at BaseCandidateProteoform.
        /// CanApplyModification tells whether a feature may be added to this version, and NumPTMs
        /// counts only the optional modifications on it.
        /// </summary>
        private interface IModifyableResultCandidateProteoform : ICandidateProteoform, IDualMass, IResultChemicalProteoform, IChemicalProteoform
        {
            bool CanApplyModification(IProteinFeature modification);

            int NumPTMs { get; }
        }

        /// <summary>
        /// The root of every chain: the plain sequence with no terminal or indexed modifications
        /// and zero PTMs; the only rule it enforces is that a feature lies inside the sequence.
        /// </summary>
        private class BaseCandidateProteoform : IModifyableResultCandidateProteoform
        {
            private BaseCandidateProteoform(IResidue[] residues, string sequence, IDualMass mass)
            {
                Residues = residues;
                Sequence = sequence;
                Mass = mass;
            }

            #region Public Properties
            /// <summary>
            /// Each layer serves as its own result proteoform.
            /// </summary>
            public IResultChemicalProteoform Proteoform => this;

            public Memory<IResidue> Residues { get; }

            public IBiologicalProteoform BiologicalProteoform { get; private set; }

            public IModificationIdentifier? NTerminalModification => null;
            public IModificationIdentifier? CTerminalModification => null;

            public ICollection<IIndexedModificationIdentifier>? Modifications => null;

            #endregion

            private IDualMass Mass { get; } 

            public string Sequence { get; }

            public int NumPTMs => 0;

            #region Public Methods
            public double GetMass(MassType massType)
            {
                return Mass.GetMass(massType);
            }

            public bool CanApplyModification(IProteinFeature modification)
            {
                // For a sequence of length 10, a feature with StartIndex 0 and EndIndex 9 passes,
                // and EndIndex 10 fails.
                return modification.StartIndex >= 0 && modification.EndIndex < Sequence.Length;
            }


            /// <summary>
            /// Builds one residue per sequence character through the provider and computes the mass
            /// from those residues. The biological proteoform needs a reference to the finished
            /// proteoform, so it is created afterwards and assigned through the private setter.
            /// </summary>
            public static BaseCandidateProteoform Create(ICandidateIsoformSequence candidateIsoformSequence, ICoreInformationProvider coreInformationProvider)
            {
                var residues = new IResidue[candidateIsoformSequence.Sequence.Length];
                for (int i = 0; i < candidateIsoformSequence.Sequence.Length; i++)
                {
                    residues[i] = coreInformationProvider.GetResidue(candidateIsoformSequence.Sequence[i]);
                }
                var mass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, coreInformationProvider);
                mass.GetMass(MassType.Monoisotopic);
                mass.GetMass(MassType.Average);

                var proteoform = new BaseCandidateProteoform(residues, candidateIsoformSequence.Sequence, mass);
                var biologicalProteoform = new BiologicalProteoform(candidateIsoformSequence.Isoform, proteoform, candidateIsoformSequence.AppliedSequenceFeatures, candidateIsoformSequence.StartIndex, candidateIsoformSequence.EndIndex, null);
                proteoform.BiologicalProteoform = biologicalProteoform;
                return proteoform;
            }
            #endregion
        }

        /// <summary>
        /// A layer adding one indexed modification at a feature's Index; it remembers the feature
        /// so that later features colliding with it are rejected.
        /// </summary>
        private class ModifiedCandidateProteoform : IModifyableResultCandidateProteoform
        {
            private IModifyableResultCandidateProteoform _original;
            private IDualMass _mass;
            private IProteinFeature _appliedFeature;
            /// <summary>
            /// False for mandatory applied modifications and true for optional ones, which decides
            /// whether NumPTMs grows by one.
            /// </summary>
            private bool _modCountsTowardsLimit;

            private ModifiedCandidateProteoform(IModifyableResultCandidateProteoform original, IResidue[] residues, ICollection<IIndexedModificationIdentifier>? allMods, IDualMass mass, IProteinFeature appliedFeature, bool modCountsTowardsLimit)
            {
                _original = original;
                Residues = residues;
                Modifications = allMods;
                _mass = mass;
                _appliedFeature = appliedFeature;
                _modCountsTowardsLimit = modCountsTowardsLimit;
            }

            #region Public Properties
            public IResultChemicalProteoform Proteoform => this;

            public Memory<IResidue> Residues { get; }

            public IBiologicalProteoform BiologicalProteoform { get; private set; }

            public string Sequence => _original.Proteoform.Sequence;

            public IModificationIdentifier? NTerminalModification => _original.Proteoform.NTerminalModification;
            public IModificationIdentifier? CTerminalModification => _original.Proteoform.CTerminalModification;

            public ICollection<IIndexedModificationIdentifier>? Modifications { get; }

            public int NumPTMs => _original.NumPTMs + (_modCountsTowardsLimit ? 1 : 0);

            #endregion

            #region Public Methods

            /// <summary>
            /// The original's rules come first, so a feature is checked for collision against every
            /// feature applied further down the chain, not just this one.
            /// </summary>
            public bool CanApplyModification(IProteinFeature modification)
            {
                return _original.CanApplyModification(modification) &&
                    !ProteinFeatureUtility.CollidesWith(_appliedFeature, modification);
            }

            public double GetMass(MassType massType)
            {
                return _mass.GetMass(massType);
            }

            /// <summary>
            /// Returns null when the original rejects the feature. Otherwise it copies the
            /// residues, so the original keeps its own array, wraps the residue at Index in a
            /// ModifiedResidue, adds the modification's delta to both masses, and appends an
            /// indexed entry to a copy of the modification list. For example, a mono mass of
            /// 10000.0 with a delta of 80.0 becomes 10080.0.
            /// </summary>
            public static ModifiedCandidateProteoform? Create(IModifyableResultCandidateProteoform original, IProteinFeature proteinFeature, IModification modification, bool modCountsTowardsLimit)
            {
                if (original.CanApplyModification(proteinFeature))
                {
                    var residues = new IResidue[original.Residues.Length];
                    original.Residues.CopyTo(residues);

                    var currResidue = residues[proteinFeature.Index];
                    residues[proteinFeature.Index] = new ModifiedResidue(currResidue, modification);
                    var mass = new MassPair(original.GetMass(MassType.Monoisotopic) + modification.GetDeltaMass(MassType.Monoisotopic), original.GetMass(MassType.Average) + modification.GetDeltaMass(MassType.Average));

                    var allMods = original.Proteoform.Modifications?.ToList() ?? new List<IIndexedModificationIdentifier>();
                    allMods.Add(new IndexedModification(modification, proteinFeature.Index));
                    var proteoform = new ModifiedCandidateProteoform(original, residues, allMods, mass, proteinFeature, modCountsTowardsLimit);
                    var biologicalProteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, proteoform, original.BiologicalProteoform.AppliedSequenceFeatures, original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
                    proteoform.BiologicalProteoform = biologicalProteoform;
                    return proteoform;
                }

                return null;
            }
            #endregion
        }

        /// <summary>
        /// A layer adding an N- or C-terminal modification; the indexed Modifications list and
        /// NumPTMs pass through from the original unchanged.
        /// </summary>
        private class TerminallyModifiedCandidateProteoform : IModifyableResultCandidateProteoform
        {
            private IModifyableResultCandidateProteoform _original;
            private IDualMass _mass;

            private TerminallyModifiedCandidateProteoform(IModifyableResultCandidateProteoform original, IResidue[] residues, IModification terminalMod, Terminus terminus, IDualMass mass)
            {
                _original = original;
                Residues = residues;
                // The other terminus is carried over from the original, so applying N and then C
                // leaves both set.
                if (terminus == Terminus.N)
                {
                    NTerminalModification = terminalMod;
                    CTerminalModification = original.Proteoform.CTerminalModification;
                }
                else
                {
                    NTerminalModification = original.Proteoform.NTerminalModification;
                    CTerminalModification = terminalMod;
                }
                _mass = mass;
            }

            #region Public Properties
            public IResultChemicalProteoform Proteoform => this;

            public Memory<IResidue> Residues { get; }

            public IBiologicalProteoform BiologicalProteoform { get; private set; }

            public string Sequence => _original.Proteoform.Sequence;

            public IModificationIdentifier? NTerminalModification { get; }
            public IModificationIdentifier? CTerminalModification { get; }

            public ICollection<IIndexedModificationIdentifier>? Modifications => _original.Proteoform.Modifications;

            public int NumPTMs => _original.NumPTMs;

            #endregion

            #region Public Methods

            public bool CanApplyModification(IProteinFeature modification)
            {
                return _original.CanApplyModification(modification);
            }

            public double GetMass(MassType massType)
            {
                return _mass.GetMass(massType);
            }

            /// <summary>
            /// A null modification returns the input object itself rather than a new layer.
            /// Otherwise the first residue, for N, or the last residue via ^1, for C, is wrapped in
            /// a ModifiedResidue in a copied array, and the modification's delta is added to both
            /// masses.
            /// </summary>
            public static IModifyableResultCandidateProteoform Create(IModifyableResultCandidateProteoform original, Terminus terminus, IModification modification)
            {
                if (modification == null)
                {
                    return original;
                }

                var residues = new IResidue[original.Residues.Length];
                original.Residues.CopyTo(residues);

                double updatedMonoMass = original.GetMass(MassType.Monoisotopic);
                double updatedAvgMass = original.GetMass(MassType.Average);

                if (terminus == Terminus.N)
                {
                    residues[0] = new ModifiedResidue(residues[0], modification);
                }
                else
                {
                    residues[^1] = new ModifiedResidue(residues[^1], modification);
                }

                updatedAvgMass += modification.GetDeltaMass(MassType.Average);

                var mass = new MassPair(updatedMonoMass + modification.GetDeltaMass(MassType.Monoisotopic), updatedAvgMass);
                var proteoform = new TerminallyModifiedCandidateProteoform(original, residues, modification, terminus, mass);
                var biologicalProteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, proteoform, original.BiologicalProteoform.AppliedSequenceFeatures, original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
                proteoform.BiologicalProteoform = biologicalProteoform;
                return proteoform;
            }
            #endregion
        }

        /// <summary>
        /// A layer that drops the first residue, shifting later modification indices down by one
        /// and recording a biological start index one higher.
        /// </summary>
        private class FirstAARemovalCandidateProteoform : IModifyableResultCandidateProteoform
        {
            private IModifyableResultCandidateProteoform _original;
            private IDualMass _mass;

            private FirstAARemovalCandidateProteoform(IModifyableResultCandidateProteoform original, Memory<IResidue> residues, string sequence, ICollection<IIndexedModificationIdentifier>? modifications, IDualMass mass)
            {
                _original = original;
                Residues = residues;
                Sequence = sequence;
                Modifications = modifications;
                _mass = mass;
            }

            #region Public Properties
            public IResultChemicalProteoform Proteoform => this;

            public Memory<IResidue> Residues { get; }

            public IBiologicalProteoform BiologicalProteoform { get; private set; }

            public string Sequence { get; }

            /// <summary>
            /// Any N-terminal modification of the original is not carried over, while the
            /// C-terminal one is.
            /// </summary>
            public IModificationIdentifier? NTerminalModification => null;
            public IModificationIdentifier? CTerminalModification => _original.Proteoform.CTerminalModification;

            public ICollection<IIndexedModificationIdentifier>? Modifications { get; }

            public int NumPTMs => _original.NumPTMs;

            #endregion

            #region Public Methods

            /// <summary>
            /// Besides the original's rules, features starting at index 0 are rejected.
            /// </summary>
            public bool CanApplyModification(IProteinFeature modification)
            {
                return _original.CanApplyModification(modification) && modification.StartIndex > 0;
            }

            public double GetMass(MassType massType)
            {
                return _mass.GetMass(massType);
            }

            /// <summary>
            /// Subtracts the first residue's masses, drops the first character and slices the
            /// residues. Modifications at index 0 are discarded and the rest are shifted down by
            /// one. For example, modifications at 3 and 5 become 2 and 4.
            /// </summary>
            public static FirstAARemovalCandidateProteoform? Create(IModifyableResultCandidateProteoform original, ICoreInformationProvider coreInformationProvider)
            {
                var toRemove = original.Residues.Span[0];

                var updatedMonoMass = original.GetMass(MassType.Monoisotopic) - toRemove.GetMass(MassType.Monoisotopic);

                var updatedAvgMass = original.GetMass(MassType.Average) - toRemove.GetMass(MassType.Average);

                var sequence = original.Proteoform.Sequence;
                var updatedSequence = sequence.Substring(1, sequence.Length - 1);

                // Slicing a Memory shares the original's storage instead of copying it.
                var updatedResidues = original.Residues[1..];

                ICollection<IIndexedModificationIdentifier>? shiftedMods = original.Proteoform.Modifications?
                    .Where(m => m.Index != 0)
                    .Select(m => new ShiftedModificationIdentifier(m)).ToArray();

                // A modification dropped at index 0 makes the shifted list shorter, so no variant
                // is built: modifications at 0 and 5 give 1 < 2 and return null. With no
                // modifications, both sides are null, the lifted comparison is false, and the
                // variant is kept.
                if (shiftedMods?.Count < original.Proteoform.Modifications?.Count)
                {
                    return null;
                }

                var proteoform = new FirstAARemovalCandidateProteoform(original, updatedResidues, updatedSequence, shiftedMods, new MassPair(updatedMonoMass, updatedAvgMass));
                // StartIndex grows by one because the proteoform now begins one residue later in
                // the isoform.
                var biologicalProteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, proteoform,
                    original.BiologicalProteoform.AppliedSequenceFeatures, original.BiologicalProteoform.StartIndex + 1, original.BiologicalProteoform.EndIndex, null);
                proteoform.BiologicalProteoform = biologicalProteoform;
                return proteoform;
            }

            /// <summary>
            /// Wraps an indexed modification and reports an index one lower; set id, modification
            /// id, comparisons and lookup all come from the wrapped entry.
            /// </summary>
            private class ShiftedModificationIdentifier : IIndexedModificationIdentifier
            {
                private IIndexedModificationIdentifier _original;

                public ShiftedModificationIdentifier(IIndexedModificationIdentifier original)
                {
                    _original = original;
                }

                public int Index => _original.Index - 1;

                public string ModificationSetId => _original.ModificationSetId;

                public int ModificationId => _original.ModificationId;

                public int CompareTo(object obj)
                {
                    return _original.CompareTo(obj);
                }

                public int CompareTo(IIndexedModificationIdentifier? other)
                {
                    return _original.CompareTo(other);
                }

                public bool TryGetModification(out IModification? modification)
                {
                    return _original.TryGetModification(out modification);
                }
            }
            #endregion
        }

        /// <summary>
        /// A layer holding one disulfide bond, which puts the half-bond modification on both of the
        /// bond's residues and blocks later features that collide with the bond.
        /// </summary>
        private class DisulfideBondCandidateProteoform : IModifyableResultCandidateProteoform
        {
            private IModifyableResultCandidateProteoform _original;
            private IDualMass _mass;
            private IProteinFeature _disulfideBond;

            public DisulfideBondCandidateProteoform(IModifyableResultCandidateProteoform original, Memory<IResidue> residues, ICollection<IIndexedModificationIdentifier>? modifications, IDualMass mass, IProteinFeature disulfideBond)
            {
                _original = original;
                Residues = residues;
                Modifications = modifications;
                _mass = mass;
                _disulfideBond = disulfideBond;
            }

            #region Public Properties
            public IResultChemicalProteoform Proteoform => this;

            public Memory<IResidue> Residues { get; }

            public IBiologicalProteoform BiologicalProteoform { get; private set; }

            public string Sequence => _original.Proteoform.Sequence;

            public IModificationIdentifier? NTerminalModification => _original.Proteoform.NTerminalModification;
            public IModificationIdentifier? CTerminalModification => _original.Proteoform.CTerminalModification;

            public ICollection<IIndexedModificationIdentifier>? Modifications { get; }

            public int NumPTMs => _original.NumPTMs;

            #endregion

            #region Public Methods

            public bool CanApplyModification(IProteinFeature modification)
            {
                return _original.CanApplyModification(modification) && !ProteinFeatureUtility.CollidesWith(_disulfideBond, modification);
            }

            /// <summary>
            /// Returns null when the original rejects the bond feature. Otherwise it wraps the
            /// residues at StartIndex and EndIndex in a copied array, adds two indexed entries to a
            /// copied modification list, and adds twice the half-bond delta to both masses, so an
            /// original of 10000.0 with delta d becomes 10000.0 + 2d.
            /// </summary>
            public static DisulfideBondCandidateProteoform? Create(IModifyableResultCandidateProteoform original, IProteinFeature disulfideBond, IModification halfSulfideBond)
            {
                if (original.CanApplyModification(disulfideBond))
                {
                    IIndexedModification modforward = new IndexedModification(halfSulfideBond, disulfideBond.StartIndex);
                    IIndexedModification modReverse = new IndexedModification(halfSulfideBond, disulfideBond.EndIndex);

                    var residues = new IResidue[original.Residues.Length];
                    original.Residues.CopyTo(residues);

                    residues[modforward.Index] = new ModifiedResidue(residues[modforward.Index], halfSulfideBond);
                    residues[modReverse.Index] = new ModifiedResidue(residues[modReverse.Index], halfSulfideBond);

                    var mass = new MassPair(original.GetMass(MassType.Monoisotopic) + 2 * halfSulfideBond.GetDeltaMass(MassType.Monoisotopic),
                        original.GetMass(MassType.Average) + 2 * halfSulfideBond.GetDeltaMass(MassType.Average));
                    var allMods = original.Proteoform.Modifications?.ToList() ?? new List<IIndexedModificationIdentifier>();
                    allMods.Add(modforward);
                    allMods.Add(modReverse);

                    var proteoform = new DisulfideBondCandidateProteoform(original, residues, allMods, mass, disulfideBond);
                    var biologicalProteoform = new BiologicalProteoform(original.BiologicalProteoform.Isoform, proteoform, original.BiologicalProteoform.AppliedSequenceFeatures, original.BiologicalProteoform.StartIndex, original.BiologicalProteoform.EndIndex, null);
                    proteoform.BiologicalProteoform = biologicalProteoform;
                    return proteoform;
                }

                return null;
            }

            public double GetMass(MassType massType)
            {
                return _mass.GetMass(massType);
            }
            #endregion
        }

        #endregion

        #region Private Fields

        private readonly ICoreInformationProvider _coreInformationProvider;
        private readonly ICandidateIsoformSequenceProvider _candidateIsoformSequenceProvider;
        /// <summary>
        /// Kept because the terminal modification lists are read from it at each expansion rather
        /// than cached.
        /// </summary>
        private readonly Parameters _parameters;

        /// <summary>
        /// Used only by the mass-range prefilter to widen theoretical ranges into acceptable
        /// precursor ranges.
        /// </summary>
        private readonly ITolerance _precursorTolerance;

        private readonly bool _onlyConsiderSubsequences;
        /// <summary>
        /// Compared against NumPTMs, which counts optional modifications only.
        /// </summary>
        private readonly int _maxPtmsPerProteoform;
        private readonly int _minimumSequenceLength;

        #endregion
        #region Public Classes

        /// <summary>
        /// Settings are stored under string keys in the inherited parameter store; the
        /// terminal-list members and their keys use new to hide members of the same name on
        /// SlidingParameters.
        /// </summary>
        public class Parameters : SlidingCandidateProteoformProvider.SlidingParameters
        {
            public new const string NTerminalModificationsKey = "n_terminal_modifications";
            public new const string CTerminalModificationsKey = "c_terminal_modifications";
            public const string MaximumPTMsPerProteoformKey = "maximum_ptms_per_proteoform";
            public const string MinimumSequenceLengthKey = "minimumm_sequence_length";

            /// <summary>
            /// Each read rebuilds the collection from the stored value via CreateFromString, so a
            /// list is stored only by assigning it through the setter, which wraps it in a
            /// ModificationList.
            /// </summary>
            public new ICollection<IModificationIdentifier>? NTerminalModifications
            {
                get => ModificationList.CreateFromString(GetParameter(NTerminalModificationsKey));
                set => SetParameter(NTerminalModificationsKey, new ModificationList(value), true);
            }

            public new ICollection<IModificationIdentifier>? CTerminalModifications
            {
                get => ModificationList.CreateFromString(GetParameter(CTerminalModificationsKey));
                set => SetParameter(CTerminalModificationsKey, new ModificationList(value), true);
            }

            public int MaximumPTMsPerProteoform
            {
                get => GetParameter<int>(MaximumPTMsPerProteoformKey);
                set => SetParameter(MaximumPTMsPerProteoformKey, value, true);
            }

            public int MinimumSequenceLength
            {
                get => GetParameter<int>(MinimumSequenceLengthKey);
                set => SetParameter(MinimumSequenceLengthKey, value, true);
            }

            /// <summary>
            /// The defaults of 4 PTMs and a minimum length of 4 match those that
            /// EnsureDefaultValues sets.
            /// </summary>
            public Parameters(ITolerance precursorTolerance, ICollection<IModificationIdentifier>? nTermMods = null, 
                ICollection<IModificationIdentifier>? cTermMods = null, bool onlyConsiderSubsequences = false, int maximumPtmsPerProteoform = 4, int minimumSequenceLength = 4) :
                base(precursorTolerance, onlyConsiderSubsequences)
            {
                NTerminalModifications = nTermMods;
                CTerminalModifications = cTermMods;
                MaximumPTMsPerProteoform = maximumPtmsPerProteoform;
                MinimumSequenceLength = minimumSequenceLength;
            }

            /// <summary>
            /// The base defaults are set first; then empty terminal lists, 4 PTMs and a minimum
            /// length of 4 are written, passing false where the setters and constructor pass true.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                base.EnsureDefaultValues();

                SetParameter(NTerminalModificationsKey, new ModificationList(), false);
                SetParameter(CTerminalModificationsKey, new ModificationList(), false);
                SetParameter(MaximumPTMsPerProteoformKey, 4, false);
                SetParameter(MinimumSequenceLengthKey, 4, false);
            }
        }

        #endregion
    }
}
