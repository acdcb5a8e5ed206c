/*
 * Runs one search over a batch of targets. Each target becomes a context that holds its
 * precursors, fragments, ion types and shifted fragments, plus capped hit collections: one for
 * target hits and one for each decoy trial. The root algorithm receives only contexts that have
 * fragments, and it fills their collections through AddHit and RemoveHit; when a messenger exists,
 * SearchStarting and SearchEnded bracket the run. Results are read back from every context, so
 * targets with no fragments still yield a pair with empty hits. Context creation throws
 * TopDownException for a target that has no fragment set naming a fragmentation method, which
 * stops the whole batch before any search runs.
 */
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

using TopDown.Tools;
using TopDown.Collections;
using TopDown.SpectralProcessing;
using TopDown.MassSpectrometry;
using TopDown.BasicSearch.NewSearchRunner;
using TopDown.Messaging;
using TopDown.Results;
using TopDownProteomics.Chemistry;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search;

public class SearchRunnerNew : ISearchRunnerNew
{
    private readonly IMessenger _messenger;
    ISearchAlgorithm _searchAlgorithmRoot;
    ISearchRunnerParameters _searchRunnerParameters;
    ICoreInformationProvider _coreInformationProvider;

    public SearchRunnerNew(ISearchAlgorithm searchAlgorithmRoot, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, IMessenger messenger = null)
    {
        _searchAlgorithmRoot = searchAlgorithmRoot;
        _searchRunnerParameters = searchRunnerParameters;
        _coreInformationProvider = coreInformationProvider;
        _messenger = messenger;
    }
    public IEnumerable<ITargetHitsPair> RunSearch(ITarget[] targets, int numDecoyTrials, CancellationToken cancellationToken, IProgress<double>? progress)
    {
        // Materialised once, so the returned pairs come from the contexts that were searched (a
        // lazy query here made new, empty contexts for the results).
        var targetContexts = targets
            .Select(t => TargetSearchContextNew.Create(t, _coreInformationProvider, _searchRunnerParameters, numDecoyTrials))
            .ToArray();
        // A null or empty fragment list does not compare as greater than zero, so such contexts
        // are excluded here.
        var targetContextsWithAnyFragments = targetContexts
            .Where(c => c.TargetMatchInfo.Fragments?.Count > 0)
            .ToArray();

        // Without a messenger, neither lifecycle call is made; the builder path always supplies
        // one.
        if (_messenger != null)
        {
            _searchAlgorithmRoot.SearchStarting(_messenger);
        }

        _searchAlgorithmRoot.Run(targetContextsWithAnyFragments, 
            true,
            numDecoyTrials,
            _searchRunnerParameters,
            _coreInformationProvider,
            cancellationToken,
            progress
            );

        if (_messenger != null)
        {
            _searchAlgorithmRoot.SearchEnded(_messenger);
        }

        // The result is lazy: each enumeration calls GetTargetHitsPair again, building new pair
        // objects over the same hit collections.
        return targetContexts.Select(c => c.GetTargetHitsPair());
    }

    /// <summary>
    /// Stores a target and all of the scores calculated for that target.
    /// </summary>
    private class TargetSearchContextNew : ITargetSearchContextNew
    {
        /// <summary>
        /// Target hits, constructed with capacity MaximumNumberOfHits and keyed by a HitKey built
        /// from each hit.
        /// </summary>
        private IBestNCollection<HitKey, IHit> _hits;
        /// <summary>
        /// One collection per decoy trial, each with the same capacity; with zero trials the array
        /// is empty, and any decoy AddHit or RemoveHit fails on the index.
        /// </summary>
        private IBestNCollection<HitKey, IHit>[] _decoyHits;

        public IEnumerable<IHit> Hits => _hits;
        public IEnumerable<IHit>[] DecoyHits => _decoyHits;

        public ITargetMatchInfo TargetMatchInfo { get; }
        public ITarget Target { get; }

        private TargetSearchContextNew(ITarget target, int maxHitsPerTarget, ITargetMatchInfo targetMatchInfo, int numDecoyTrials)
        {
            _hits = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);

            _decoyHits = new LowestNCollection<HitKey, IHit>[numDecoyTrials];
            for (int i = 0; i < numDecoyTrials; i++)
            {
                _decoyHits[i] = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);
            }

            Target = target;
            TargetMatchInfo = targetMatchInfo;
        }

        public static TargetSearchContextNew Create(ITarget target, 
            ICoreInformationProvider coreInformationProvider, 
            ISearchRunnerParameters searchRunnerParameters, 
            int numDecoyTrials)
        {
            // Precursors are copied into a new list; their mass type comes from the first
            // precursor and defaults to monoisotopic when there are none.
            List<IInferredNeutralMass> allFragments = new List<IInferredNeutralMass>(target.Precursors);
            MassType precursorMassType = MassType.Monoisotopic;
            if(allFragments.Count > 0)
            {
                precursorMassType = allFragments[0].MassType;
            }

            IInferredNeutralMass[] precursors = allFragments.ToArray();

            List<IInferredNeutralMass> fragments = new List<IInferredNeutralMass>();
            HashSet<IIonType> ionTypesSet = new HashSet<IIonType>();
            MassType fragmentMassType = MassType.Monoisotopic;
            string fragmentationMethodId = null;
            // Only fragment sets with a non-empty method id count. Their fragments are
            // concatenated and their ion types unioned; the fragment mass type comes from the
            // first collected fragment, and the method id ends as that of the last qualifying set.
            // Example: sets with ids A (two fragments), then empty, then B (three fragments) give
            // five fragments, the mass type of A's first fragment, and method id B.
            foreach (var fragmentSet in target.FragmentSets)
            {
                if (!String.IsNullOrEmpty(fragmentSet.FragmentationMethodId))
                {
                    fragments.AddRange(fragmentSet.Fragments);
                    if (fragments.Count > 0)
                    {
                        fragmentMassType = fragments.First().MassType;
                    }
                    fragmentationMethodId = fragmentSet.FragmentationMethodId;
                    ionTypesSet.AddRange(coreInformationProvider.GetIonTypesByFragmentationMethodId(fragmentSet.FragmentationMethodId));
                }
            }

            // Built from the collected fragments with the runner's isotope offset limit and
            // fragment tolerance, before the method check below.
            var shiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, 
                fragments,
                ionTypesSet.ToArray(),
                fragmentMassType,
                searchRunnerParameters.MaximumFragmentIsotopeOffsets,
                searchRunnerParameters.FragmentTolerance,
                new TolerantShiftedFragmentFactory());

            if(fragmentationMethodId == null)
            {
                throw new TopDownException("Must have a fragmentation method to create a target search context.");
            }

            // The same fragments list and ion type set are passed in, so the fragment count check
            // in RunSearch sees exactly what was collected here.
            var targetMatchInfo = new SimpleTargetMatchInfo(
                fragments,
                ionTypesSet,
                precursorMassType,
                fragmentMassType,
                fragmentationMethodId,
                precursors,
                shiftedFragments);

            return new TargetSearchContextNew(target, searchRunnerParameters.MaximumNumberOfHits, targetMatchInfo, numDecoyTrials);
        }

        /// <summary>
        /// decoyTrial is ignored for target hits and must lie between 0 and numDecoyTrials minus 1
        /// for decoy hits.
        /// </summary>
        public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            var col = GetHitCollection(isDecoy, decoyTrial);
            col.Add(GetKey(hit), hit);
        }

        public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            var col = GetHitCollection(isDecoy, decoyTrial);
            // Removal is by the hit itself, not by its HitKey, and the result reports whether the
            // collection removed it.
            return col.Remove(hit);
        }

        private IBestNCollection<HitKey, IHit> GetHitCollection(bool isDecoy, int decoyTrial)
        {
            return isDecoy ? _decoyHits[decoyTrial] : _hits;
        }

        public ITargetHitsPair GetTargetHitsPair()
        {
            // Decoy hits from all trials are flattened into one sequence in trial order.
            return new TargetHitsPair(Target, Hits, DecoyHits.SelectMany(x => x));
        }

        private HitKey GetKey(IHit hit)
        {
            return HitKey.CreateFromHit(hit);
        }

        /// <summary>
        /// Settable record that serves as both the ITargetMatchInfo read by RunSearch and the
        /// IMatcherTargetInfo.
        /// </summary>
        private class SimpleTargetMatchInfo : ITargetMatchInfo, IMatcherTargetInfo
        {
            public SimpleTargetMatchInfo(ICollection<IInferredNeutralMass> fragments,
                ICollection<IIonType> ionTypes,
                MassType precursorMassType,
                MassType fragmentMassType,
                string fragmentationMethodId,
                IInferredNeutralMass[] precursors,
                IShiftedFragments shiftedFragments)
            {
                Fragments = fragments;
                IonTypes = ionTypes;
                PrecursorMassType = precursorMassType;
                FragmentMassType = fragmentMassType;
                FragmentationMethodId = fragmentationMethodId;
                Precursors = precursors;
                ShiftedFragments = shiftedFragments;
            }

            public ICollection<IInferredNeutralMass> Fragments { get; set; }
            public ICollection<IIonType> IonTypes { get; set; }
            public MassType PrecursorMassType { get; set; }
            public MassType FragmentMassType { get; set; }
            public string FragmentationMethodId { get; set; }
            public IInferredNeutralMass[] Precursors { get; set; }
            public IShiftedFragments ShiftedFragments { get; set; }
        }
    }

}
