/*
 * Searches for modifications on one protein sequence in rounds. Each round runs a ModMiner over
 * the current modification list, keeps at most five candidates with enough matched fragments,
 * places their new modifications at the best-scoring position, rescores the rebuilt proteoform
 * against a spectrum target, and recurses with the enlarged list and a smaller budget.
 * MineModifications drains this lazy recursion, optionally filters results by precursor mass, and
 * ranks them by Gross. ScoredMod carries each candidate's scores, hits and Bayes models, and
 * ScoredModWithProteoform pairs it with its rebuilt proteoform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Collections;
using TopDown.SpectralProcessing;
using TopDown.Scoring.Lambda;
using TopDown.Search.Scoring.Bayes;
using TopDown.Proteomics;
using TopDown.MassSpectrometry;
using TopDown.Biochemistry;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Search.ModLocalizer
{
    public class ModMinerRecursive
    {
        public IHit OriginalHit;
        private ITolerance _fragmentTolerance;
        private ITolerance _precursorTolerance;
        private double _minModMass;
        private double _maxModMass;
        private string _proteinSequence;
        private IList<IIonType> _ionTypes;
        private double _precursorMass;
        private MassType _precursorMassType;
        private ICollection<IInferredNeutralMass> _inferredMasses;
        private int _topN;
        private IList<IIndexedModificationIdentifier> _modList;
        private double _allowableDeltaM;

        /// <summary>
        /// Only stores settings. topN sizes both each ModMiner and the final ranking,
        /// knownModifications seeds the first round, and a null precursorTolerance turns off the
        /// final mass filter.
        /// </summary>
        public ModMinerRecursive
        (
            ITolerance fragmentTolerance,
            double minModMass,
            double maxModMass,
            ICollection<IInferredNeutralMass> inferredMasses,
            string proteinSequence,
            IList<IIonType> ionTypes,
            double precursorMass,
            MassType precursorMassType,
            int topN = 3,
            IList<IIndexedModificationIdentifier> knownModifications = null,
            double allowableDeltaM = 100,
            ITolerance precursorTolerance = null
        )
        {
            _fragmentTolerance = fragmentTolerance;
            _minModMass = minModMass;
            _maxModMass = maxModMass;
            _inferredMasses = inferredMasses;
            _proteinSequence = proteinSequence;
            _ionTypes = ionTypes;
            _precursorMass = precursorMass;
            _precursorMassType = precursorMassType;
            _topN = topN;
            _modList = knownModifications;
            _allowableDeltaM = allowableDeltaM;
            _precursorTolerance = precursorTolerance;
        }

        /// <summary>
        /// Starts the recursion from the known modifications and computes each result proteoform's
        /// monoisotopic mass. A result is kept when IsWithinTolerance against the precursor mass
        /// returns zero, and it is added under its Gross score to a collection sized by topN.
        /// </summary>
        public IEnumerable<ScoredModWithProteoform> MineModifications(ICoreInformationProvider coreInformationProvider, int maxMods, IList<IModification> possibleMods = null, IEnumerable<IModification> fixedMods = null)
        {
            var scoredModsByRank = new HighestNCollection<int, ScoredModWithProteoform>(_topN);

            foreach (var scoredModWithProt in MineModificationsAux(coreInformationProvider, maxMods, _modList, possibleMods, fixedMods))
            {
                // Filter to only take modifications within the precursor tolerance (null means no tolerance restriction)
                if (_precursorTolerance == null ||
                    _precursorTolerance.IsWithinTolerance(ProteomicsUtilityExtended.GetProteoformMass(scoredModWithProt.Proteoform, coreInformationProvider).GetMass(MassType.Monoisotopic), _precursorMass) == 0)
                {
                    scoredModsByRank.Add(scoredModWithProt.ScoredMod.Gross, scoredModWithProt);
                }
            }

            // The recursive enumeration has already been fully consumed by the loop above, so
            // enumerating the returned collection does not search again.
            return scoredModsByRank;
        }

        /// <summary>
        /// Runs one round and yields its results depth-first: each refined candidate's result comes
        /// before the results of the deeper rounds started from it.
        /// </summary>
        public IEnumerable<ScoredModWithProteoform> MineModificationsAux(ICoreInformationProvider coreInformationProvider, int maxMods, IList<IIndexedModificationIdentifier> modList, IList<IModification> possibleMods = null, IEnumerable<IModification> fixedMods = null)
        {
            // This is the recursion's base case. Each deeper call receives the budget minus the
            // modifications it placed, so the budget falls on every level that recurses.
            if (maxMods <= 0)
            {
                yield break;
            }
            var modMiner = new ModMiner(_fragmentTolerance, maxMods, _minModMass, _maxModMass, _inferredMasses, _proteinSequence, _ionTypes, _precursorMass, _precursorMassType, _topN, modList, _allowableDeltaM);
            var possibleCandidates = modMiner.GenerateCandidates(coreInformationProvider, modList, possibleMods);

            // Get the proteins with the most number of hits
            var scoredMods = modMiner.MineModifications(coreInformationProvider, possibleCandidates, possibleMods, fixedMods);
            if (scoredMods.Count == 0) yield break;

            // how many matched fragments required to pursue this
            int MinNumberOfMatchingFragments = 3;
            int numberToTakeToNextRound = 5;

            // The strict greater-than means a candidate needs at least four matched theoretical
            // fragments. Survivors are sorted by Gross, then Net, both descending, and at most
            // five are kept. For example, Gross 9, 9, 7 with Net 2, 5, 1 gives the order (9,5),
            // (9,2), (7,1).
            var hitsWithMods = scoredMods
                .Where(x =>
                    {
                        var hit = x.Hit;
                        if (hit == null) return false;
                        return hit.MatchedTheoreticalFragmentsCount > MinNumberOfMatchingFragments;
                    })
                .OrderByDescending(x => x.Gross)
                .ThenByDescending(x => x.Net)
                .Take(numberToTakeToNextRound);

            // hitsWithMods is a deferred query, so this Count() and the foreach below each re-run
            // the filter and sort over scoredMods.
            if (hitsWithMods.Count() > 1)
            {
                Console.WriteLine();
            }
            foreach (var hitWithMod in hitsWithMods)
            {
                // A candidate with a non-positive Gross or Net is skipped; later ones (sorted by
                // Gross then Net) are still refined.
                if (hitWithMod.Gross <= 0 || hitWithMod.Net <= 0) continue;
                // Grossi supplies the residue index where the newly found modifications are
                // attached below.
                var posI = hitWithMod.Grossi;
                // Only checks that the hit carries some modification; a hit without any ends the
                // loop. Every candidate the miner generates carries its new modification, so this
                // does not happen with them.
                var indexedMod = hitWithMod.Hit?.Proteoform.Proteoform.Modifications?.FirstOrDefault();
                if (indexedMod == null) break;
                // The proteoform is rebuilt from the bare sequence: the round's known
                // modifications go at their own indices, then the hit's new modifications go at
                // posI.
                var cp = new ChemicalProteoform(_proteinSequence);
                var previousMods = new List<IIndexedModificationIdentifier>();
                if (hitWithMod.Hit?.Proteoform.Proteoform.Modifications?.Any() == true)
                {
                    previousMods
                        .AddRange(hitWithMod.Hit.Proteoform.Proteoform.Modifications.ToList());
                }
                // Each known modification is added to cp. If it is an
                // IndexedModificationIdentifier, the first hit modification with the same index
                // and id is removed from previousMods, so it is not placed or counted again.
                if (modList != null)
                {
                    foreach (var modification in modList)
                    {
                        cp.AddModification(modification.Index, modification);
                        var knownIndexedMod = modification as IndexedModificationIdentifier;
                        if (knownIndexedMod != null)
                        {
                            var matchingMod = previousMods.FirstOrDefault(x =>
                            {
                                var mod = x as IndexedModificationIdentifier;
                                return mod != null &&
                                       mod.Index == knownIndexedMod.Index &&
                                       mod.ModificationId == knownIndexedMod.ModificationId;
                            });
                            if (matchingMod != null)
                            {
                                previousMods.Remove(matchingMod);
                            }
                        }
                    }
                }
                var numberOfModsFoundByModMiner = 0;
                // Only leftovers with index 0 count as new finds and are placed at posI. Other
                // leftovers are neither placed nor counted. For example, hit modifications [A at
                // 12, B at 0] with modList [A at 12] leave [B at 0], so the count is 1.
                foreach (var mod in previousMods)
                {
                    if (mod.Index == 0)
                    {
                        numberOfModsFoundByModMiner++;
                        cp.AddModification(posI, mod);
                    }
                }
                // Builds a target from the shared inferred masses and precursor settings, then
                // matches the rebuilt proteoform against it to get the localized hit.
                var target = ModMiner.GetTarget(coreInformationProvider, _fragmentTolerance, _inferredMasses, _ionTypes, _precursorMass, _precursorMass, _precursorMassType);
                var localizedHit = ModMiner.Match(coreInformationProvider, target, CandidateProteoform.CreateWithoutBiologicalInfo(cp, coreInformationProvider));
                hitWithMod.LocalizedHit = localizedHit;
                // The posterior updates the prior with the localized matched-fragment count while
                // keeping the prior's standard deviation. BayesScore is set only when both models
                // exist and is otherwise left unchanged.
                hitWithMod.Post = hitWithMod.Prior?.GetUpdatedModel(localizedHit.MatchedTheoreticalFragmentsCount, hitWithMod.Prior.StDev);
                if (hitWithMod.Prior != null && hitWithMod.Post != null)
                {
                    hitWithMod.BayesScore = hitWithMod.Post.CalculateScore(hitWithMod.Prior);
                }

                // The query does not copy elements, so the LocalizedHit, Post and BayesScore set
                // above stay on the ScoredMod held by scoredMods.
                yield return new ScoredModWithProteoform(hitWithMod, cp);

                // In the next round these modifications already sit at posI rather than index 0,
                // so they are removed from its hits' lists as known instead of being counted
                // again.
                List<IIndexedModificationIdentifier> modList2 = cp.Modifications?.ToList();

                // maxMods shrinks only by newly placed modifications; if none were placed there is
                // no next round.
                if (numberOfModsFoundByModMiner > 0)
                foreach (var mod in MineModificationsAux(coreInformationProvider, maxMods - numberOfModsFoundByModMiner, modList2, possibleMods, fixedMods))
                {
                    // For example, maxMods 3 with one modification placed recurses with 2, and two
                    // placed at once would leave 1.
                    yield return mod;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a scored candidate with the proteoform rebuilt for it. Both are fixed at construction.
    /// </summary>
    public class ScoredModWithProteoform
    {
        public ScoredModWithProteoform(ScoredMod scoredMod, IChemicalProteoform proteoform)
        {
            ScoredMod = scoredMod;
            Proteoform = proteoform;
        }

        public ScoredMod ScoredMod { get; }
        public IChemicalProteoform Proteoform { get; }
    }

    /// <summary>
    /// Mutable record for one candidate. MineModificationsAux reads Gross, Net, Grossi, Hit and
    /// Prior, and writes LocalizedHit, Post and BayesScore. Gross is the ranking key both for
    /// choosing candidates and for the final ranking.
    /// </summary>
    public class ScoredMod
    {
        public int ID { get; set; }
        public int Net { get; set; }
        public int Neti { get; set; }
        public int Gross { get; set; }
        public int Grossi { get; set; }
        public IHit UnmodifiedHit { get; set; }
        public IHit Hit { get; set; }
        public IHit LocalizedHit { get; set; }
        public int[,] AllScores { get; set; }
        public double BayesScore { get; set; }
        public NormalNormalBayesModel Prior { get; set; }
        public NormalNormalBayesModel Post { get; set; }
    }
}
