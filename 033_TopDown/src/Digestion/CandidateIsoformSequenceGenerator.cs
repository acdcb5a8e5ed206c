using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Search;
using TopDown.Tools;
using System;
using TopDown;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using IResidueProvider = TopDownProteomics.Biochemistry.IResidueProvider;

// ReSharper disable once CheckNamespace
namespace TopDown.Digestion
{
    /// <summary>
    /// Turns protein isoforms into candidate sequences for searching: the full-length sequence,
    /// sub-sequences cut at endogenous cleavage sites, and one extra copy per sequence variant or
    /// substitution. Each candidate carries a minimum and maximum mass that bracket the optional
    /// and fixed modifications it may carry.
    /// </summary>
    public class CandidateIsoformSequenceGenerator : ICandidateIsoformSequenceProvider
    {
        readonly ICoreInformationProvider _coreInformationProvider;
        readonly IProteinEntryProvider _entryProvider;
        readonly IEnumerable<IProteinIsoform> _isoforms;
        readonly Parameters _parameters;
        /// <summary>
        /// Read once at construction, so later changes to the Parameters object do not move this
        /// limit; other settings are read from _parameters on each use.
        /// </summary>
        private readonly double _maximumMassToSearch;
        private readonly bool _useMaximumMassToFilterAllFeatures;

        /// <summary>
        /// Entry-provider source; when this field is set, the no-argument
        /// GetCandidateIsoformSequences reads entries from it and ignores _isoforms.
        /// </summary>
        public CandidateIsoformSequenceGenerator(ICoreInformationProvider coreInformationProvider, IProteinEntryProvider entryProvider, Parameters parameters)
        {
            _coreInformationProvider = coreInformationProvider;
            _entryProvider = entryProvider;
            _parameters = parameters;
            _maximumMassToSearch = parameters.MaximumMassToSearch;
            _useMaximumMassToFilterAllFeatures = parameters.UseMaximumMassToFilterAllFeatures;
        }

        /// <summary>
        /// Fixed-isoform source; _entryProvider stays null, so the no-argument
        /// GetCandidateIsoformSequences falls through to _isoforms.
        /// </summary>
        public CandidateIsoformSequenceGenerator(ICoreInformationProvider coreInformationProvider, IEnumerable<IProteinIsoform> isoforms, Parameters parameters)
        {
            _coreInformationProvider = coreInformationProvider;
            _isoforms = isoforms;
            _parameters = parameters;
            _maximumMassToSearch = parameters.MaximumMassToSearch;
            _useMaximumMassToFilterAllFeatures = parameters.UseMaximumMassToFilterAllFeatures;
        }

        /// <summary>
        /// A generator with the default parameters and no source, for PopulateSequences.
        /// </summary>
        public CandidateIsoformSequenceGenerator(ICoreInformationProvider coreInformationProvider)
            : this(coreInformationProvider, (IEnumerable<IProteinIsoform>)null, new Parameters())
        {
        }

        /// <summary>
        /// Sets each isoform's candidate sequences to the ones generated for it.
        /// </summary>
        public void PopulateSequences(IProteinEntry entry)
        {
            // Each isoform gets its own list; isoforms are not combined, and candidates never
            // cross isoform boundaries.
            foreach (var isoform in entry.Isoforms)
            {
                PopulateSequences(isoform);
            }
        }

        public void PopulateSequences(IProteinIsoform isoform)
        {
            // ToList runs the lazy pipeline at once, so the minimum-length filter and any feature
            // exceptions happen here rather than on later enumeration.
            isoform.CandidateIsoformSequences = GetCandidateIsoformSequences(new[] { isoform }).ToList();
        }

        public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IMessenger messenger = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            // This method is not an iterator, so the choice of source and the null check run at
            // call time; a generator built with only a core provider has no source and throws
            // here.
            if (_entryProvider != null)
            {
                return GetCandidateIsoformSequences(_entryProvider.GetProteinEntries(cancellationToken, progress));
            }
            if (_isoforms == null)
            {
                throw new TopDownException("Iosforms is null.");
            }
            return GetCandidateIsoformSequences(_isoforms);
        }

        public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IEnumerable<IProteinEntry> entries)
        {
            foreach (var entry in entries)
            {
                // The cast picks the isoform-sequence overload, which is the one that applies
                // MinimumSequenceLength.
                foreach (var candidateIsoformSequence in GetCandidateIsoformSequences((IEnumerable<IProteinIsoform>)entry.Isoforms))
                {
                    yield return candidateIsoformSequence;
                }
            }
        }

        public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IProteinEntry entry)
        {
            return GetCandidateIsoformSequences((IEnumerable<IProteinIsoform>)entry.Isoforms);
        }

        public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IEnumerable<IProteinIsoform> isoforms)
        {
            foreach (var isoform in isoforms)
            {
                foreach (var candidateIsoformSequence in GetCandidateIsoformSequences(isoform))
                {
                    // The filter applies to full-length, sub-sequence and variant candidates
                    // alike; with the default of 4, a three-residue peptide is dropped.
                    if (candidateIsoformSequence.Sequence.Length >= _parameters.MinimumSequenceLength)
                    {
                        yield return candidateIsoformSequence;
                    }
                }
            }
        }


        /// <summary>
        /// Per-isoform pipeline: split features, drop cleavages that cover almost the whole
        /// sequence, remove optional mods clashing with fixed ones, expand cleavages into base
        /// candidates, then emit each base candidate followed by one candidate per
        /// sequence-changing feature. Candidates are yielded lazily.
        /// </summary>
        public IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IProteinIsoform isoform)
        {
            FeatureCollections featureCollections;

            // With this flag on, an isoform whose unmodified average mass exceeds the limit is
            // treated as having no features at all, so it yields only its bare full-length
            // candidate with no cleavages, PTMs or variants.
            if (_useMaximumMassToFilterAllFeatures)
            {
                if (isoform.Sequence.GetUnmodifiedSequenceMass(_coreInformationProvider).GetMass(MassType.Average) > _maximumMassToSearch)
                {
                    featureCollections = new FeatureCollections(null);
                }
                else
                {
                    featureCollections = new FeatureCollections(isoform.Features);
                }
            }
            else
            {
                // With the flag off, all features are kept here; optional modifications are still
                // gated by mass per candidate inside ExpandEndogenousCleavages.
                featureCollections = new FeatureCollections(isoform.Features);
            }

            // Drops cleavage features whose Length is at least the sequence length minus one; for
            // a 100-residue isoform, Length 99 is removed and Length 98 is kept.
            featureCollections.EndogenousCleavages.RemoveAll(x => ProteinFeature.IsEndogenousCleavage(x.Type) && !(x.Length < isoform.Sequence.Length - 1));

            // Must run before expansion, because ExpandEndogenousCleavages reads the
            // NonEndogenousCleavages list to find fixed and optional features.
            RemoveConflictingFeatures(featureCollections);

            foreach (var candidate in ExpandEndogenousCleavages(isoform, featureCollections))
            {
                var sequenceFeatures = new List<IProteinFeature>();
                var otherFeatures = new List<IProteinFeature>();
                var numOtherMods = 0;
                var numSequenceFeatures = 0;

                // The ordering matters because IncludeFeature caps are filled first-come; features
                // nearest either terminus are counted before central ones.
                IEnumerable<IProteinFeature> sortedPossibleModifications = GetSortedFeatures(candidate.PossibleModifications, candidate.Sequence.Length);

                // Make candidate sequences
                if (sortedPossibleModifications != null)
                {
                    foreach (var f in sortedPossibleModifications)
                    {
                        // Monomer substitutions bypass both the count cap and the modification
                        // filter; sequence variations are capped by MaxSNPsPerIsoform, and
                        // everything else is capped and filtered as a PTM.
                        if (f.Type == ProteinFeatureType.MonomerSubstitution)
                        {
                            sequenceFeatures.Add(f);
                        }
                        else if (f.Type == ProteinFeatureType.SequenceVariation)
                        {
                            if (IncludeFeature(f, _parameters.MaxSNPsPerIsoform, ref numSequenceFeatures))
                            {
                                sequenceFeatures.Add(f);
                            }
                        }
                        else if (IncludeFeature(f, _parameters.MaxPTMsPerIsoform, ref numOtherMods))
                        {
                            otherFeatures.Add(f);
                        }
                    }
                }

                // Materialised so each variant below can copy and shift it independently; stays
                // null when the candidate has no applied modifications.
                var sortedAppliedFeatures = GetSortedFeatures(candidate.AppliedModifications, candidate.Sequence.Length)?
                    .ToList();

                // Base candidate: sequence-changing features are kept out of its possible
                // modifications, so variants appear only as the separate candidates below.
                var candidateSequence = ApplyMods(candidate, otherFeatures, sortedAppliedFeatures);
                // Replaces the masses passed at construction with a range rebuilt from the
                // sequence and both modification lists.
                PopulateMassRange(candidateSequence, _coreInformationProvider);
                yield return candidateSequence;

                if (sequenceFeatures.Count == 0)
                    continue;

                // Each variant produces exactly one candidate on top of the base; variants are
                // never combined with each other.
                foreach (var f in sequenceFeatures)
                {
                    var newSequence = candidate.Sequence;
                    var otherModsCopy = new List<IProteinFeature>(otherFeatures);
                    var appliedFeaturesCopy = sortedAppliedFeatures?.ToList();

                    // Update applied modifications according to new sequence. f comes from the
                    // candidate's own possible modifications, so it is already in candidate coordinates.
                    var startFeature = f.StartIndex;
                    // Inclusive length of the replaced span; StartIndex 10 and EndIndex 12 give 3.
                    var oldLen = f.EndIndex - f.StartIndex + 1;

                    newSequence = newSequence.Remove(startFeature, oldLen);
                    newSequence = newSequence.Insert(startFeature, f.ReplacementSequence);

                    // Positive when the replacement is shorter; replacing 3 residues with "K"
                    // gives 2, and a longer replacement gives a negative value.
                    var lenDiff = oldLen - f.ReplacementSequence.Length;

                    // Features overlapping the replaced span cannot survive the residue change, so
                    // they are dropped before positions are adjusted.
                    otherModsCopy.RemoveAll(x => x.CollidesWith(f));

                    for (var i = 0; i < otherModsCopy.Count; i++)
                    {
                        var x = otherModsCopy[i];
                        // Features starting after the variant move by lenDiff; a feature starting
                        // at or before it but ending beyond its end keeps its start and only has
                        // its end adjusted.
                        if (x.StartIndex > f.StartIndex)
                        {
                            otherModsCopy[i] = x.ShiftLeft(lenDiff);
                        }
                        else if (x.EndIndex > f.EndIndex)
                        {
                            otherModsCopy[i] = x.ShiftEndLeft(lenDiff);
                        }
                    }

                    // Do the same thing for applied feature positions if there is a previously
                    // applied feature at this location
                    if (appliedFeaturesCopy != null)
                    {
                        // Applied features are tested against the unshifted variant f and compared
                        // with f's own indices, the same way as the optional features above.
                        appliedFeaturesCopy.RemoveAll(x => x.CollidesWith(f));
                        // Same shifting rule as for the optional features, so both lists stay
                        // aligned with newSequence.
                        for (var i = 0; i < appliedFeaturesCopy.Count; i++)
                        {
                            var x = appliedFeaturesCopy[i];
                            if (x.StartIndex > f.StartIndex)
                            {
                                appliedFeaturesCopy[i] = x.ShiftLeft(lenDiff);
                            }
                            else if (x.EndIndex > f.EndIndex)
                            {
                                appliedFeaturesCopy[i] = x.ShiftEndLeft(lenDiff);
                            }
                        }
                    }

                    IEnumerable<IProteinFeature> allAppliedMods;
                    // The variant is appended to the candidate's existing applied sequence
                    // features, such as the SubSequence feature of a cleaved peptide.
                    if (candidate.AppliedSequenceFeatures != null)
                    {
                        allAppliedMods = new List<IProteinFeature>(candidate.AppliedSequenceFeatures) { f };
                    }
                    else
                    {
                        allAppliedMods = new List<IProteinFeature> { f };
                    }

                    // Passing allAppliedMods selects CloneWithDifferentFeatures, which replaces
                    // the applied sequence features instead of keeping the candidate's own.
                    var newCandidate = ApplyMods(candidate, otherModsCopy, appliedFeaturesCopy, allAppliedMods);

                    // The clone still holds the base sequence, so the variant sequence must be set
                    // before PopulateMassRange, which computes mass and checks indices against
                    // Sequence.
                    newCandidate.Sequence = newSequence;
                    PopulateMassRange(newCandidate, _coreInformationProvider);
                    newCandidate.IsSubsequence = candidate.IsSubsequence;
                    // Marks the clone as a variant, since MemberwiseClone copied the base
                    // candidate's false value.
                    newCandidate.ContainsSequenceVariant = true;
                    yield return newCandidate;
                }
            }
        }

        /// <summary>
        /// Sort key is the distance to the nearer end. For length 100, a feature at 2 scores 2, one
        /// ending at 95 scores 5, and one at 50 scores 50. OrderBy is stable, so ties keep input
        /// order. Null input returns null.
        /// </summary>
        private IEnumerable<IProteinFeature> GetSortedFeatures(IEnumerable<IProteinFeature> features, int sequenceLength)
        {
            IOrderedEnumerable<IProteinFeature> sortedPossibleModifications = features?
                .OrderBy(f => Math.Min(f.StartIndex, sequenceLength - f.EndIndex));

            return sortedPossibleModifications;
        }

        /// <summary>
        /// With no appliedFeatures, the candidate's own applied sequence features are carried over;
        /// otherwise they are replaced. Either way the clone gets fresh lists.
        /// </summary>
        private CandidateIsoformSequence ApplyMods(CandidateIsoformSequence candidate, IEnumerable<IProteinFeature> otherFeatures,
            IEnumerable<IProteinFeature> appliedModifications, IEnumerable<IProteinFeature> appliedFeatures = null)
        {
            CandidateIsoformSequence result;

            if (appliedFeatures == null)
            {
                result = candidate.CloneWithDifferentPossibleFeatures(otherFeatures, appliedModifications);
            }
            else
            {
                result = candidate.CloneWithDifferentFeatures(appliedFeatures, otherFeatures, appliedModifications);
            }
            return result;
        }

        /// <summary>
        /// Checks if the total number of features included is less than the maximum and,
        /// if so, whether the filter modifications include or exclude the feature.
        /// </summary>
        bool IncludeFeature(IProteinFeature proteinFeature, int maxInclude, ref int numIncluded)
        {
            // The cap is tested before the filter, so once numIncluded reaches maxInclude every
            // later feature is refused without a lookup.
            if (numIncluded >= maxInclude)
            {
                return false;
            }

            var filterInclusive = _parameters.IsFilterModificationsInclusive;

            // FilterModifications is parsed from its stored string on every read, so this list is
            // rebuilt for each feature tested.
            var isFiltered = _parameters.FilterModifications.Any(m =>
                m.ModificationSetId == proteinFeature.ModificationSetId && m.ModificationId == proteinFeature.ModificationId);

            // In inclusive mode only listed modifications pass; otherwise listed ones are excluded
            // and all others pass.
            var isIncluded = filterInclusive ? isFiltered : !isFiltered;

            if (isIncluded)
            {
                // Only accepted features are counted, so rejected ones do not use up the cap.
                numIncluded++;
            }

            return isIncluded;
        }


        /// <summary>
        /// Yields the full-length candidate first, then one candidate per distinct peptide cut at
        /// the endogenous cleavage points. Masses set here include only fixed modifications; the
        /// caller recomputes the full range.
        /// </summary>
        IEnumerable<CandidateIsoformSequence> ExpandEndogenousCleavages(IProteinIsoform isoform, FeatureCollections features)
        {
            // De-duplicates by residue string, so identical peptides from different positions
            // yield only the first one produced.
            var sequencesAlreadySeen = new HashSet<string>();

            var digestor = new ProteinDigestor(_coreInformationProvider, MassType.Average);

            var allFeatures = features.NonEndogenousCleavages;
            var endogenousCleavages = features.EndogenousCleavages;

            var unmodifiedSequenceMass = isoform.Sequence.GetUnmodifiedSequenceMass(_coreInformationProvider);

            // Fixed modifications are applied to the full-length candidate and add to its mass.
            var alwaysPresentModificationsOnSpecifiedSequence = features.NonEndogenousCleavages.Where(
                f => f.IsAlwaysPresent).ToArray();

            var alwaysPresentModMass = 0d;
            var alwaysPresentModTopDownMass = 0d;
            foreach (var proteinFeature in alwaysPresentModificationsOnSpecifiedSequence)
            {
                var delAlwaysPresentPeptideMaterProtein = _coreInformationProvider.GetModification(proteinFeature);

                alwaysPresentModMass +=
                    delAlwaysPresentPeptideMaterProtein.GetDeltaMass(MassType.Monoisotopic);

                alwaysPresentModTopDownMass +=
                    delAlwaysPresentPeptideMaterProtein.GetDeltaMass(MassType.Average);
            }

            // MassPair takes the monoisotopic value first and the average value second, matching
            // the two sums above.
            unmodifiedSequenceMass = new MassPair(unmodifiedSequenceMass.GetMass(MassType.Monoisotopic) + alwaysPresentModMass,
                unmodifiedSequenceMass.GetMass(MassType.Average) + alwaysPresentModTopDownMass);

            IProteinFeature[] presentDependentPTMsOnSpecifiedSequence = null;
            // Optional features, including sequence-changing ones, are offered only when the
            // average mass with fixed mods is within the limit. Otherwise they stay null and the
            // caller adds no PTMs or variants.
            if (unmodifiedSequenceMass.GetMass(MassType.Average) <= _maximumMassToSearch)
            {
                presentDependentPTMsOnSpecifiedSequence = features.NonEndogenousCleavages.Where(f => !f.IsAlwaysPresent)
                    .ToArray();
            }

            // Add unmodified candidate sequence from full length peptide
            yield return new CandidateIsoformSequence(isoform, isoform.Sequence,
                null,
                presentDependentPTMsOnSpecifiedSequence,
                alwaysPresentModificationsOnSpecifiedSequence, unmodifiedSequenceMass, unmodifiedSequenceMass,
                false, false,
                false, true, true, 0, isoform.Sequence.Length - 1);

            // Without cleavage features, only the full-length candidate is produced.
            if (endogenousCleavages.Count == 0)
                yield break;

            var cleavagePoints = new List<int>();

            // Each cleavage contributes its start and the position after its end; a feature
            // spanning 0 to 19 adds 0 and 20.
            foreach (var feature in endogenousCleavages)
            {
                cleavagePoints.Add(feature.StartIndex);
                cleavagePoints.Add(feature.EndIndex + 1);
            }

            // Add sequence from the end of the sequence
            cleavagePoints.Add(isoform.Sequence.Length);

            var potentialPeptides = digestor.DigestProtein(isoform.Sequence, cleavagePoints, allFeatures);

            foreach (Peptide peptide in potentialPeptides)
            {
                if (sequencesAlreadySeen.Contains(peptide.Sequence))
                {
                    continue;
                }

                sequencesAlreadySeen.Add(peptide.Sequence);

                // Reuses an isoform feature whose range equals the peptide's cut points minus one,
                // if any. The search covers the isoform's own features, not the filtered
                // collections.
                IProteinFeature sequenceFeature = isoform.Features?.FirstOrDefault(
                    x => x.StartIndex == peptide.NTerminalCutPoint - 1 && x.EndIndex == peptide.CTerminalCutPoint - 1);

                if (sequenceFeature == null)
                {
                    // With no matching feature, a SubSequence feature is synthesised so every
                    // cleaved candidate records its span.
                    sequenceFeature = ProteinFeature.CreateRangeProteinFeature(
                        peptide.NTerminalCutPoint - 1, peptide.CTerminalCutPoint - 1,
                        ProteinFeatureType.SubSequence, "Predicted sub-sequence");
                }

                // Same fixed-mass sum as for the full-length sequence, restricted to the features
                // the digestor attached to this peptide.
                var alwaysPresentModifications = peptide.Features.Where(f => f.IsAlwaysPresent).ToArray();
                var alwaysPresentPeptideModMass = 0d;
                var alwaysPresentPeptideModTopDownMass = 0d;
                foreach (var proteinFeature in alwaysPresentModifications)
                {
                    var delAlwaysPresentPeptide = _coreInformationProvider.GetModification(proteinFeature);

                    alwaysPresentPeptideModMass +=
                        delAlwaysPresentPeptide.GetDeltaMass(MassType.Monoisotopic);

                    alwaysPresentPeptideModTopDownMass +=
                        delAlwaysPresentPeptide.GetDeltaMass(MassType.Average);
                }

                var peptideMassWithAlwaysPresentMods = peptide.Sequence.GetUnmodifiedSequenceMass(_coreInformationProvider);

                peptideMassWithAlwaysPresentMods = new MassPair(
                    peptideMassWithAlwaysPresentMods.GetMass(MassType.Monoisotopic) + alwaysPresentPeptideModMass,
                    peptideMassWithAlwaysPresentMods.GetMass(MassType.Average) + alwaysPresentPeptideModTopDownMass);

                IProteinFeature[] nonAlwaysPresentModifications = null;
                // Mass gate applied per peptide: a small peptide from a heavy isoform can still
                // carry optional mods even when the full-length candidate cannot.
                if (peptideMassWithAlwaysPresentMods.GetMass(MassType.Average) <= _maximumMassToSearch)
                {
                    nonAlwaysPresentModifications = peptide.Features.Where(f => !f.IsAlwaysPresent).ToArray();
                }

                // The flags mark the candidate as a sub-sequence with an endogenous cleavage.
                // Terminus flags come from the digestor, and start and end come from
                // sequenceFeature.
                yield return new CandidateIsoformSequence(isoform, peptide.Sequence, new [] { sequenceFeature },
                    nonAlwaysPresentModifications,
                    alwaysPresentModifications, peptideMassWithAlwaysPresentMods, peptideMassWithAlwaysPresentMods,
                    true, false,
                    true, peptide.ContainsNTerminus, peptide.ContainsCTerminus, sequenceFeature.StartIndex, sequenceFeature.EndIndex);
            }
        }

        /// <summary>
        /// Recomputes the mass range from the current Sequence. For unmodified mass 10000 with
        /// possible deltas +80 and -18, MinMass is 9982 and MaxMass 10080. Applied deltas move both
        /// bounds.
        /// </summary>
        void PopulateMassRange(CandidateIsoformSequence candidate, ICoreInformationProvider informationProvider)
        {
            var sequence = candidate.Sequence;
            var unmodifiedSequenceMass = sequence.GetUnmodifiedSequenceMass(informationProvider);
            var minMonoisotopicMass = unmodifiedSequenceMass.GetMass(MassType.Monoisotopic);
            var minTopDownMass = unmodifiedSequenceMass.GetMass(MassType.Average);

            var maxMonoisotopicMass = minMonoisotopicMass;
            var maxTopDownMass = minTopDownMass;

            if (candidate.PossibleModifications != null)
            {
                foreach (var mod in candidate.PossibleModifications)
                {
                    double monoMassToAdd = 0;
                    double topDownMassToAdd = 0;
                    // Indices are checked against the candidate's own sequence, so features
                    // outside the residues throw InvalidFeatureException during enumeration.
                    if (mod.StartIndex >= sequence.Length || mod.EndIndex >= sequence.Length)
                    {
                        throw new InvalidFeatureException(
                            $"Feature on entry {candidate.Isoform.AccessionNumber} has an invalid start index or end index.");
                    }

                    if (mod.Type == ProteinFeatureType.ModifiedResidue)
                    {
                        var proteinMod = informationProvider.GetModification(mod);
                        monoMassToAdd = proteinMod.GetDeltaMass(MassType.Monoisotopic);
                        topDownMassToAdd = proteinMod.GetDeltaMass(MassType.Average);
                    }
                    else if (mod.Type == ProteinFeatureType.DisulfideBond)
                    {
                        // Only checks that the two bonded residues are the same letter.
                        if (sequence[mod.StartIndex] != sequence[mod.EndIndex])
                        {
                            throw new InvalidSequenceException(
                                $"Feature on entry {candidate.Isoform.AccessionNumber} has disulfide modifications that are not on two cysteines.");
                        }

                        // The delta of this fixed PSI-MOD entry is counted twice, once per bonded
                        // residue.
                        var disulfideMod =
                            informationProvider.GetModification(new ModificationIdentifier("PSI-MOD", 798));
                        monoMassToAdd = disulfideMod.GetDeltaMass(MassType.Monoisotopic) * 2;
                        topDownMassToAdd = disulfideMod.GetDeltaMass(MassType.Average) * 2;
                    }
                    else if (mod.Type == ProteinFeatureType.CrosslinkedResidue)
                    {
                        var proteinMod = informationProvider.GetModification(mod);
                        monoMassToAdd = proteinMod.GetDeltaMass(MassType.Monoisotopic);
                        topDownMassToAdd = proteinMod.GetDeltaMass(MassType.Average);
                    }

                    // A positive delta can only raise the maximum; zero or negative deltas lower
                    // the minimum. Types not handled above add zero and leave both bounds
                    // unchanged.
                    if (monoMassToAdd > 0)
                    {
                        maxMonoisotopicMass += monoMassToAdd;
                        maxTopDownMass += topDownMassToAdd;
                    }
                    else
                    {
                        minMonoisotopicMass += monoMassToAdd;
                        minTopDownMass += topDownMassToAdd;
                    }
                }
            }

            if (candidate.AppliedModifications != null)
            {
                foreach (var mod in candidate.AppliedModifications)
                {
                    double monoMassToAdd = 0;
                    double topDownMassToAdd = 0;
                    // Applied modifications get the same index check, but only ModifiedResidue and
                    // DisulfideBond contribute a delta here.
                    if (mod.StartIndex >= sequence.Length || mod.EndIndex >= sequence.Length)
                    {
                        throw new InvalidFeatureException(
                            $"Feature on entry {candidate.Isoform.AccessionNumber} has an invalid start index or end index.");
                    }

                    if (mod.Type == ProteinFeatureType.ModifiedResidue)
                    {
                        var proteinMod = informationProvider.GetModification(mod);
                        monoMassToAdd = proteinMod.GetDeltaMass(MassType.Monoisotopic);
                        topDownMassToAdd = proteinMod.GetDeltaMass(MassType.Average);
                    }
                    else if (mod.Type == ProteinFeatureType.DisulfideBond)
                    {
                        if (sequence[mod.StartIndex] != sequence[mod.EndIndex])
                        {
                            throw new InvalidSequenceException(
                                $"Feature on entry {candidate.Isoform.AccessionNumber} has disulfide modifications that are not on two cysteines.");
                        }

                        var disulfideMod =
                            informationProvider.GetModification(new ModificationIdentifier("PSI-MOD", 798));
                        monoMassToAdd = disulfideMod.GetDeltaMass(MassType.Monoisotopic) * 2;
                        topDownMassToAdd = disulfideMod.GetDeltaMass(MassType.Average) * 2;
                    }

                    // Applied modifications are always present, so their delta shifts both bounds
                    // by the same amount.
                    maxMonoisotopicMass += monoMassToAdd;
                    maxTopDownMass += topDownMassToAdd;
                    minMonoisotopicMass += monoMassToAdd;
                    minTopDownMass += topDownMassToAdd;
                }
            }

            candidate.MinMass = new MassPair(minMonoisotopicMass, minTopDownMass);
            candidate.MaxMass = new MassPair(maxMonoisotopicMass, maxTopDownMass);
        }

        /// <summary>
        ///     Remove PTMs that occur on already present PTMs.
        /// </summary>
        void RemoveConflictingFeatures(FeatureCollections featureCollections)
        {
            // Collects the residue indices of fixed modifications; for example, fixed mods at 5
            // and 12 give {5, 12}.
            var indicesWithLockedMods = new HashSet<int>(featureCollections.NonEndogenousCleavages
                .Where(f => f.IsAlwaysPresent).Select(f => f.Index));

            // Optional features on those indices are dropped, while fixed ones stay even when
            // several share an index.
            featureCollections.NonEndogenousCleavages.RemoveAll(f => !f.IsAlwaysPresent && indicesWithLockedMods.Contains(f.Index));
        }

        /// <summary>
        /// Splits an isoform's features into cleavage features and the sequence-changing and
        /// residue-modifying features used for modifications. Feature types outside these lists are
        /// discarded.
        /// </summary>
        class FeatureCollections
        {
            public FeatureCollections(IEnumerable<IProteinFeature> features)
            {
                // Null or empty input yields two empty lists; the private lists are left null,
                // since they are only read within this constructor.
                if (features == null || !features.Any())
                {
                    EndogenousCleavages = new List<IProteinFeature>();
                    NonEndogenousCleavages = new List<IProteinFeature>();
                }
                else
                {
                    EndogenousCleavages = new List<IProteinFeature>(features.Where(x => ProteinFeature.IsEndogenousCleavage(x.Type)));

                    SequenceChangingFeatures = new List<IProteinFeature>(features.Where(x =>
                        x.Type == ProteinFeatureType.MonomerSubstitution ||
                        x.Type == ProteinFeatureType.SequenceVariation));

                    OtherFeatures = new List<IProteinFeature>(features.Where(x =>
                        x.Type == ProteinFeatureType.DisulfideBond ||
                        x.Type == ProteinFeatureType.ModifiedResidue ||
                        x.Type == ProteinFeatureType.CrosslinkedResidue ||
                        x.Type == ProteinFeatureType.ConflictingResidue));

                    // Union removes duplicates and puts sequence-changing features before the
                    // others.
                    NonEndogenousCleavages = new List<IProteinFeature>(SequenceChangingFeatures.Union(OtherFeatures));
                }
            }

            public List<IProteinFeature> EndogenousCleavages { get; set; }
            public List<IProteinFeature> NonEndogenousCleavages { get; set; }
            List<IProteinFeature> SequenceChangingFeatures { get; set; }
            List<IProteinFeature> OtherFeatures { get; set; }
        }

        /// <summary>
        /// One candidate sequence: its residues, origin flags, span, modification lists and mass
        /// range.
        /// </summary>
        class CandidateIsoformSequence : ICandidateIsoformSequence
        {
            public CandidateIsoformSequence(IProteinIsoform isoform, string sequence,
                ICollection<IProteinFeature> appliedFeatures, ICollection<IProteinFeature> possibleModifications,
                ICollection<IProteinFeature> appliedModifications, IDualMass minMass, IDualMass maxMass, bool isSubSequence, bool containsSequenceVariant,
                bool containsEndogenousCleavage, bool containsNTerminus, bool containsCTerminus, int startIndex, int endIndex)
            {
                Isoform = isoform;
                Sequence = sequence;
                AppliedSequenceFeatures = appliedFeatures;
                PossibleModifications = possibleModifications;
                AppliedModifications = appliedModifications;
                MinMass = minMass;
                MaxMass = maxMass;
                IsSubsequence = isSubSequence;
                ContainsSequenceVariant = containsSequenceVariant;
                ContainsEndogenousCleavage = containsEndogenousCleavage;
                ContainsNTerminus = containsNTerminus;
                ContainsCTerminus = containsCTerminus;
                StartIndex = startIndex;
                EndIndex = endIndex;
            }

            public IProteinIsoform Isoform { get; }
            /// <summary>
            /// Settable so variant candidates can take their edited residues after cloning from the
            /// base candidate.
            /// </summary>
            public string Sequence { get; set; }

            public ICollection<IProteinFeature> AppliedSequenceFeatures { get; private set; }
            public ICollection<IProteinFeature> PossibleModifications { get; private set; }
            public ICollection<IProteinFeature> AppliedModifications { get; private set; }

            public bool IsSubsequence { get; set; }
            public bool ContainsNTerminus { get; }
            public bool ContainsCTerminus { get; }

            public bool ContainsEndogenousCleavage { get; }
            public bool ContainsSequenceVariant { get; set; }
            public IDualMass MinMass { get; set; }
            public IDualMass MaxMass { get; set; }

            public int StartIndex { get; }
            public int EndIndex { get; }

            /// <summary>
            /// Gets the maximum mass.
            /// </summary>
            /// <param name="massType">Indicates whether average, monoisotopic, or neither mass is calculated.</param>
            /// <returns>The maximum mass.</returns>
            public double GetMaximumMass(MassType massType)
            {
                return MaxMass.GetMass(massType);
            }

            /// <summary>
            /// Gets the minimum mass.
            /// </summary>
            /// <param name="massType">Indicates whether average, monoisotopic, or neither mass is calculated.</param>
            /// <returns>The minimum mass.</returns>
            public double GetMinimumMass(MassType massType)
            {
                return MinMass.GetMass(massType);
            }

            public CandidateIsoformSequence CloneWithDifferentPossibleFeatures(IEnumerable<IProteinFeature> possibleModifications, IEnumerable<IProteinFeature> appliedModifications)
            {
                return CloneWithDifferentFeatures(AppliedSequenceFeatures, possibleModifications, appliedModifications);
            }

            public CandidateIsoformSequence CloneWithDifferentFeatures(IEnumerable<IProteinFeature> appliedSequenceFeatures, IEnumerable<IProteinFeature> possibleModifications, IEnumerable<IProteinFeature> appliedModifications)
            {
                // MemberwiseClone is shallow: Isoform, Sequence, flags, span and mass objects are
                // shared with the source until reassigned.
                var result = (CandidateIsoformSequence)MemberwiseClone();

                // Each list is copied into a new List, and null becomes an empty list, so cloned
                // candidates never hold null collections. Candidates made by the constructor can.
                result.AppliedSequenceFeatures = appliedSequenceFeatures != null ? new List<IProteinFeature>(appliedSequenceFeatures) : new List<IProteinFeature>();
                result.PossibleModifications = possibleModifications != null ? new List<IProteinFeature>(possibleModifications) : new List<IProteinFeature>();
                result.AppliedModifications = appliedModifications != null ? new List<IProteinFeature>(appliedModifications) : new List<IProteinFeature>();

                return result;
            }

            public IResidue[] GetResidues(IResidueProvider residueProvider, IModificationProvider modificationProvider)
            {
                // One residue per character, looked up through the residue provider.
                var residues = Sequence.Select(residueProvider.GetResidue).ToArray();

                if (AppliedModifications != null)
                {
                    foreach (var mod in AppliedModifications)
                    {
                        // Reads the residue currently in the slot, so two modifications on one
                        // index nest, with the second wrapping the first.
                        var residue = residues[mod.Index];
                        residues[mod.Index] = new ModifiedResidue(residue, modificationProvider.GetModification(mod));
                    }
                }

                return residues;
            }
        }


        /// <summary>
        /// Settings for candidate generation, kept as keyed values in ParametersBase; each property
        /// reads and writes under its key constant.
        /// </summary>
        public class Parameters : ParametersBase
        {
            /// <summary>
            /// These strings are the lookup keys for the stored values, so renaming one changes
            /// which stored entry the property reads.
            /// </summary>
            public const string MaximumPTMsPerIsoformKey = "max_ptms_per_isoform";
            public const string MaximumSNPsPerIsoformKey = "max_snps_per_isoform";
            public const string MaximumMassToSearchKey = "max_mass_to_search";
            public const string UseMaximumMassToFilterAllFeaturesKey = "use_maximum_mass_to_filter_all_features_key";
            public const string FilterModificationsKey = "filter_modifications";
            public const string IsFilterModificationsInclusiveKey = "is_filter_modifications_inclusive";
            public const string MinimumSequenceLengthKey = "minimumm_sequence_length";


            public Parameters(int maxPtmsPerIsoform = 11, int maxSnpsPerIsoform = 4, double maxMassToSearch = 70000,
                ICollection<IModificationIdentifier> filterModifications = null, bool isFilterModificationsInclusive = false, 
                int minimumSequenceLength = 4, bool useMaximumMassToFilterAllFeatures = true)
            {
                MaxPTMsPerIsoform = maxPtmsPerIsoform;
                MaxSNPsPerIsoform = maxSnpsPerIsoform;
                MaximumMassToSearch = maxMassToSearch;
                UseMaximumMassToFilterAllFeatures = useMaximumMassToFilterAllFeatures;
                // A null filter is stored as an empty string, and the FilterModifications getter
                // later parses it back through ModificationList.CreateFromString.
                if (filterModifications == null)
                {
                    SetParameter(FilterModificationsKey, string.Empty, true);
                }
                else
                {
                    FilterModifications = filterModifications;
                }

                IsFilterModificationsInclusive = isFilterModificationsInclusive;
                MinimumSequenceLength = minimumSequenceLength;
            }

            public int MaxPTMsPerIsoform
            {
                get { return GetParameter<int>(MaximumPTMsPerIsoformKey); }
                set { SetParameter(MaximumPTMsPerIsoformKey, value, true); }
            }

            public int MaxSNPsPerIsoform
            {
                get { return GetParameter<int>(MaximumSNPsPerIsoformKey); }
                set { SetParameter(MaximumSNPsPerIsoformKey, value, true); }
            }

            public double MaximumMassToSearch
            {
                get { return GetParameter<double>(MaximumMassToSearchKey); }
                set { SetParameter(MaximumMassToSearchKey, value, true); }
            }

            public bool UseMaximumMassToFilterAllFeatures
            {
                get { return GetParameter<bool>(UseMaximumMassToFilterAllFeaturesKey); }
                set { SetParameter(UseMaximumMassToFilterAllFeaturesKey, value, true); }
            }

            public ICollection<IModificationIdentifier> FilterModifications
            {
                // Parses the stored value on every read and returns a new collection, so changing
                // the returned collection does not change the stored setting.
                get { return ModificationList.CreateFromString(GetParameter(FilterModificationsKey)); }
                set { SetParameter(FilterModificationsKey, new ModificationList(value), true); }
            }

            public bool IsFilterModificationsInclusive
            {
                get { return GetParameter<bool>(IsFilterModificationsInclusiveKey); }
                set { SetParameter(IsFilterModificationsInclusiveKey, value, true); }
            }

            public int MinimumSequenceLength
            {
                get { return GetParameter<int>(MinimumSequenceLengthKey); }
                set { SetParameter(MinimumSequenceLengthKey, value, true); }
            }

            /// <summary>
            /// Writes the same defaults the constructor uses: 11 PTMs, 4 SNPs, 70000 mass limit, an
            /// empty filter list, exclusive filtering, minimum length 4, and mass filtering of all
            /// features on.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(MaximumPTMsPerIsoformKey, 11, false);
                SetParameter(MaximumSNPsPerIsoformKey, 4, false);
                SetParameter(MaximumMassToSearchKey, 70000, false);
                SetParameter(FilterModificationsKey, new ModificationList(), false);
                SetParameter(IsFilterModificationsInclusiveKey, false, false);
                SetParameter(MinimumSequenceLengthKey, 4, false);
                SetParameter(UseMaximumMassToFilterAllFeaturesKey, true, false);
            }
        }
    }
}
