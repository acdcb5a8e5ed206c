/*
 * Expands each candidate isoform sequence from an entry provider into every combination of
 * terminal and site modifications, each wrapped as a forward/decoy pair. The public
 * GetCandidateProteoforms walks entries, their isoforms and their candidate sequences, and passes
 * each sequence to GetCandidateProteoformsAux. That method pairs each N-terminal option with each
 * C-terminal option and builds candidates for the full sequence and, when it starts with M, for
 * the sequence without it. The private GetCandidateProteoforms fixes the terminal masses once,
 * then adds site modifications site group by site group, each new candidate extending one already
 * built.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Partitioners;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Database
{
    public class CandidateProteoformExpander : ICandidateProteoformProvider
    {
        /// <summary>
        /// Terminal modification ids, wrapped under the "PSI-MOD" set name; either collection may
        /// be null, which leaves that terminus with only the unmodified option.
        /// </summary>
        private readonly ICollection<int> _cTerminalMods;
        private readonly ICoreInformationProvider _coreInformationProvider;
        private readonly IEntryProvider _isoformProvider;
        private readonly ICollection<int> _nTerminalMods;

        public CandidateProteoformExpander(IEntryProvider isoformProvider, ICollection<int> nTerminalMods,
            ICollection<int> cTerminalMods, ICoreInformationProvider coreInformationProvider)
        {
            _isoformProvider = isoformProvider;
            _nTerminalMods = nTerminalMods;
            _cTerminalMods = cTerminalMods;
            _coreInformationProvider = coreInformationProvider;
        }

        public IEnumerable<ICandidateProteoformForwardDecoyPair> GetCandidateProteoforms()
        {
            // Deferred LINQ: nothing is expanded until the result is enumerated, and the anonymous
            // pairs only carry the current sequence through to GetCandidateProteoformsAux.
            return _isoformProvider.GetProteinEntries().SelectMany(entry => entry.Isoforms,
                (entry, proteinIsoform) => new {entry, proteinIsoform})
                .SelectMany(c => c.proteinIsoform.CandidateIsoformSequences,
                    (c, candidateIsoformSequence) => new {c, candidateIsoformSequence})
                .SelectMany(c => GetCandidateProteoformsAux(c.candidateIsoformSequence), (c, candidateProteoform) => candidateProteoform);
        }

        public int GetProteoformsSearchedCount()
        {
            return 0;
        }

        /// <summary>
        /// Delegates to GetProteoformsSearchedCount, so both members always report the same value.
        /// </summary>
        public int GetNumProteoformsInDatabase()
        {
            return GetProteoformsSearchedCount();
        }

        private IEnumerable<ICandidateProteoformForwardDecoyPair> GetCandidateProteoformsAux(
            ICandidateIsoformSequence proteinIsoform)
        {
            // The option arrays are rebuilt for every candidate sequence; index 0 of each is null,
            // meaning no terminal modification.
            var nTerminalModifications = InitializeTerminalModifications(_nTerminalMods);
            var cTerminalModifications = InitializeTerminalModifications(_cTerminalMods);

            // Every N option meets every C option: two N ids and one C id give 3 × 2 = 6
            // combinations, each producing one or two batches of candidates.
            foreach (var nTerminalModification in nTerminalModifications)
            {
                foreach (var cTerminalModification in cTerminalModifications)
                {
                    string sequence = proteinIsoform.Sequence;
                    // Sequences shorter than four residues yield no candidates at all.
                    if (sequence.Length >= 4)
                    {
                        foreach (ICandidateProteoformForwardDecoyPair p in GetCandidateProteoforms(sequence, 0, proteinIsoform,
                            nTerminalModification, cTerminalModification))
                            yield return p;

                        // A leading methionine also yields a trimmed variant; startIndex 1 lets
                        // later code shift modification indices from the full sequence onto the
                        // shorter one.
                        if (sequence.StartsWith("M"))
                            foreach (ICandidateProteoformForwardDecoyPair p in GetCandidateProteoforms(sequence.Substring(1), 1, proteinIsoform,
                                nTerminalModification, cTerminalModification))
                                yield return p;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the option list for one terminus: null first, then one entry per id in
        /// enumeration order, so ids {1, 21} give [null, PSI-MOD 1, PSI-MOD 21]; a null collection
        /// gives just [null].
        /// </summary>
        private ProteoformTerminalModification[] InitializeTerminalModifications(ICollection<int> terminalModificationIds)
        {
            ProteoformTerminalModification[] terminalModifications;
            if (terminalModificationIds != null)
            {
                terminalModifications = new ProteoformTerminalModification[1 + terminalModificationIds.Count];
                terminalModifications[0] = null;
                var i = 1;
                foreach (int mod in terminalModificationIds)
                    terminalModifications[i++] = new ProteoformTerminalModification("PSI-MOD", mod);
            }
            else
                terminalModifications = new ProteoformTerminalModification[1];
            return terminalModifications;
        }

        private IEnumerable<ICandidateProteoformForwardDecoyPair> GetCandidateProteoforms(string sequence, int startIndex,
            ICandidateIsoformSequence proteinIsoform, ProteoformTerminalModification nTerminalModification, ProteoformTerminalModification cTerminalModification)
        {
            // The predicate compares an item's Index with the first member of a group, so the
            // groups are meant to hold modifications on the same residue.
            IPartitioner<IIndexedModification> partitioner = new GreedyPartitioner<IIndexedModification>((l, i) => l[0].Index == i.Index);
            // Ordering by Index first puts equal sites next to each other, which the greedy
            // grouping relies on.
            IList<IList<IIndexedModification>> partitions = partitioner.PartitionOrderedEnumerable(proteinIsoform.PossibleModifications.OrderBy(m => m.Index), 0);
            IList<ICandidateProteoformForwardDecoyPair> candidateProteoforms = new List<ICandidateProteoformForwardDecoyPair>();
            IList<ICandidateProteoformForwardDecoyPair> tempCandidateProteoforms = new List<ICandidateProteoformForwardDecoyPair>();

            // Mass of the bare residues only; the terminal deltas below are added on top.
            IDualMass sequenceMass = Utility.GetUnmodifiedSequenceMass(sequence, _coreInformationProvider);

            var unmodificationProteoform = new ChemicalProteoform
            {
                AverageMass = sequenceMass.GetMass(MassType.Average),
                MonoisotopicMass = sequenceMass.GetMass(MassType.Monoisotopic),
                Sequence = sequence,
                PriorWeight = proteinIsoform.PriorWeight,
                NTerminalModification = nTerminalModification,
                CTerminalModification = cTerminalModification
            };
            unmodificationProteoform.AddIsoform(proteinIsoform.Isoform, proteinIsoform.AppliedSequenceFeatures, startIndex);

            // The N-terminal delta depends on the first residue of the sequence actually used,
            // which after trimming is the residue after the methionine.
            if (nTerminalModification != null)
            {
                IModification modification = _coreInformationProvider.GetModification(
                    nTerminalModification.ModificationSetId, nTerminalModification.ModificationId);
                IResidue residue =
                    _coreInformationProvider.GetAminoAcid(unmodificationProteoform.Sequence[0]);
                unmodificationProteoform.AverageMass += modification.GetDeltaMass(residue, MassType.Average);
                unmodificationProteoform.MonoisotopicMass += modification.GetDeltaMass(residue, MassType.Monoisotopic);
            }

            if (cTerminalModification != null)
            {
                IModification modification = _coreInformationProvider.GetModification(
                    cTerminalModification.ModificationSetId, cTerminalModification.ModificationId);
                // The C-terminal delta is computed against the last residue of the sequence.
                IResidue residue =
                    _coreInformationProvider.GetAminoAcid(unmodificationProteoform.Sequence[unmodificationProteoform.Sequence.Length - 1]);
                unmodificationProteoform.AverageMass += modification.GetDeltaMass(residue, MassType.Average);
                unmodificationProteoform.MonoisotopicMass += modification.GetDeltaMass(residue, MassType.Monoisotopic);
            }

            // The candidate with no site modifications is created once the terminal deltas above
            // are added; the site-modified candidates take their masses from it.
            candidateProteoforms.Add(new CandidateProteoformForwardDecoyPair(CandidateProteoform.Create(unmodificationProteoform, _coreInformationProvider)));
            candidateProteoforms.AddRange(tempCandidateProteoforms);
            tempCandidateProteoforms.Clear();
            // Each site group multiplies the candidate count by (1 + alternatives at that site): a
            // site with two alternatives then a site with one give 1 → 3 → 6 candidates, or (1 +
            // 2) × (1 + 1).
            foreach (IList<IIndexedModification> partition in partitions)
            {
                foreach (IIndexedModification mod in partition)
                {
                    IModification modification = _coreInformationProvider.GetModification(mod.ModificationSetId, mod.ModificationId);
                    // Modifications before startIndex sit on the removed methionine and are
                    // skipped for the trimmed sequence.
                    if (mod.Index >= startIndex)
                    {
                        // Only candidates from earlier groups are extended, because new ones wait
                        // in tempCandidateProteoforms; alternatives at one site therefore never
                        // combine on one candidate.
                        foreach (var p in candidateProteoforms)
                        {
                            // Converts the full-sequence index to the trimmed one: index 5 with
                            // startIndex 1 reads position 4.
                            IResidue residue = _coreInformationProvider.GetAminoAcid(p.Forward.Proteoform.Sequence[mod.Index - startIndex]);
                            // Mass adds this site's delta to the parent's mass, which already
                            // carries the terminal deltas; the prior weight is the parent's
                            // multiplied by the modification's.
                            var proteoform = new ChemicalProteoform
                            {
                                AverageMass = p.Forward.Proteoform.GetMass(MassType.Average) + modification.GetDeltaMass(residue, MassType.Average),
                                MonoisotopicMass = p.Forward.Proteoform.GetMass(MassType.Monoisotopic) + modification.GetDeltaMass(residue, MassType.Monoisotopic),
                                Sequence = p.Forward.Proteoform.Sequence,
                                PriorWeight = p.Forward.Proteoform.PriorWeight*mod.PriorWeight,
                                NTerminalModification = nTerminalModification,
                                CTerminalModification = cTerminalModification
                            };
                            proteoform.AddIsoform(proteinIsoform.Isoform, proteinIsoform.AppliedSequenceFeatures, startIndex);
                            // The parent's modification indices were stored already shifted, so
                            // they are copied unchanged; only the new one is shifted.
                            foreach (IIndexedModification m in p.Forward.Proteoform.Modifications)
                                proteoform.AddModification(m.Index, m.ModificationSetId, m.ModificationId);
                            proteoform.AddModification(mod.Index - startIndex, mod.ModificationSetId, mod.ModificationId);
                            tempCandidateProteoforms.Add(new CandidateProteoformForwardDecoyPair(CandidateProteoform.Create(proteoform, _coreInformationProvider)));
                        }
                    }
                }
                // New candidates join the list only after the whole group, so the next group can
                // extend them.
                candidateProteoforms.AddRange(tempCandidateProteoforms);
                tempCandidateProteoforms.Clear();
            }

            // The candidate list is built in full before returning, unlike the deferred outer
            // enumeration.
            return candidateProteoforms;
        }
    }
}
