/*
 * Scores one ambiguous proteoform against a target's fragment spectra and yields the best
 * localized hit. It sums the proteoform's modification masses, builds matcher info whose fragments
 * take that total as a delta, wraps the proteoform as a one-entry proteoform list and runs the
 * search runner on it without decoys. For ECD, ETD and CID data, the random-decoy FPS score is
 * then added with zero decoy trials, and the mod localizer ranks placements. Because the method is
 * an iterator, nothing runs until enumeration, and it yields at most one item, which may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using modLoc = TopDown.Search.ModLocalizer;
using TopDown.Results;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDown.SpectralProcessing.Isotopic;

namespace TopDown.Search.SearchV3
{
    public class MS2AimSearch
    {
        private ICoreInformationProvider _coreInformationProvider;
        private ITolerance _fragmentTolerance;

        public MS2AimSearch(ICoreInformationProvider coreInformationProvider, ITolerance fragmentTolerance)
        {
            _coreInformationProvider = coreInformationProvider;
            _fragmentTolerance = fragmentTolerance;
        }

        public IEnumerable<IHit> RunSearch(ITarget target, IAmbiguousProteoform ambiguousProteoform)
        {
            // Reads the mass type of the first precursor, so a target with no precursors throws
            // here. Modification deltas are monoisotopic to match the fragments.
            var precursorMassType = target.Precursors.First().MassType;
            // Zero when there are no modifications; for example, deltas of +42.01 and +79.97 sum
            // to 121.98.
            var totalMod = ambiguousProteoform.Modifications != null && ambiguousProteoform.Modifications.Count > 0 ?
                ambiguousProteoform.Modifications.Select(m => _coreInformationProvider.GetModification(m).GetDeltaMass(MassType.Monoisotopic)).Sum() : 0;
            var matchInfo = CrateMatcherTargetInfo(target, totalMod);

            var searchParameters = new SearchRunnerParameters(_coreInformationProvider, _fragmentTolerance);
            // Used only for its mass in the proteoform below.
            var proteoform = new ModifiedProteoform(ambiguousProteoform);
            // A single entry: the protein entry with ".aim" appended, the residues copied, the
            // possible modification sites as one inner array and the target's precursors attached.
            var proteoforms = new[] {
                        new Proteoform(ambiguousProteoform.ProteinEntry + ".aim",
                                        ambiguousProteoform.Description,
                                        ambiguousProteoform.Residues.ToArray(),
                                        new IModification[0],
                                        new int[0],
                                        null,
                                        new int[][]{ambiguousProteoform.ModificationsPossible.ToArray()},
                                        0,
                                        ambiguousProteoform.Residues.Count(),
                                        proteoform.Mass,
                                        new IModification[0],
                                        false,
                                        target.Precursors.ToArray(),
                                        true,
                                        new Dictionary<string, object>(),
                                        new int[][] { new int[0] }
                                        ) };
            var results = new List<SearchResults.SearchProteinResultSetBuilder>();
            var searchRunner = new SearchRunner(1, matchInfo, _coreInformationProvider, results, proteoforms, searchParameters);
            // Index 0 is the only proteoform, and no decoys are run.
            searchRunner.RunSearch(new int[] { 0 }, runForward: false, decoyTrials: 0);

            // The steps below use this result's search context, so they assume the runner added at
            // least one result set.
            var result = results.FirstOrDefault();

            bool runRW = matchInfo.FragmentationMethodId == FragmentationMethodId.ElectronCaptureDissociation ||
                            matchInfo.FragmentationMethodId == FragmentationMethodId.ElectronTransferDissociation;
            bool runFPS = matchInfo.FragmentationMethodId == FragmentationMethodId.ElectronCaptureDissociation ||
                            matchInfo.FragmentationMethodId == FragmentationMethodId.ElectronTransferDissociation ||
                            matchInfo.FragmentationMethodId == FragmentationMethodId.CollisionInducedDissociation;

            if (runFPS)
            {
                // Wraps an empty algorithm and passes zero decoy trials, so no decoy residues are
                // drawn and the stored FPS value is the plain product of matched-fragment
                // propensities.
                var fpsAlgorithm = new TopDown.Search.Scoring.NativeFPSAlgorithmRandom(new TopDown.Search.Scoring.EmptySearchAlgorithm(), _coreInformationProvider.CleavageLikelihoods, _coreInformationProvider.ResidueProvider, 0);
                // Uses the default cancellation token and no progress reporter.
                fpsAlgorithm.Run(new[] { result.TargetSearchContext }, true, 0, searchParameters, _coreInformationProvider, default, default);
            }

            var modLocalizer = new modLoc.ModLocalizer(_coreInformationProvider, _coreInformationProvider.ModificationProvider, modLoc.PreConstructedModels.All, _fragmentTolerance, null, 10000, -3.56);
            var modsIt = modLocalizer.LocalizeMods(new ModLocalizerTargetContext(result.TargetSearchContext), 5);
            var mods = modsIt.ToList();
            // Null when the localizer returns nothing.
            var hit = mods.OrderByDescending(m => m.Score.GetMainScore()).FirstOrDefault();
            yield return hit;
        }

        /// <summary>
        /// Ion types come from the first fragment set's method, while fragments come from all sets;
        /// empty fragment sets or precursors make First throw.
        /// </summary>
        private IMatcherTargetInfo CrateMatcherTargetInfo(ITarget target, double totalModMass)
        {
            var fragmentationMethodId = target.FragmentSets.First().FragmentationMethodId;
            IShiftedFragmentFactory fragmentFactory = new ShiftedFragmentFactory();
            IShiftedFragments fragments = ShiftedFragments.CreateFromFragments(_coreInformationProvider, target.FragmentSets.SelectMany(f => f.Fragments), _coreInformationProvider.GetIonTypesByFragmentationMethodId(fragmentationMethodId).ToArray(), MassType.Monoisotopic, 0, _fragmentTolerance, fragmentFactory);
            fragments = fragments.CreateNewWithDeltaMFragments(totalModMass);

            var matchInfo = new MatcherTargetInfo(target.Precursors.ToArray(), target.Precursors.First().MassType, fragments, MassType.Monoisotopic, fragmentationMethodId);

            return matchInfo;
        }
    }
}
