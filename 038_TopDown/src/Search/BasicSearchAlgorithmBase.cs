/*
 * Matches one candidate against one target and stores at most one hit per call.
 * ProcessProteoformInternal runs a normal match and, in delta-m mode, a match against fragments
 * shifted by the gap between proteoform and precursor mass. FindBestHit then keeps the better of
 * the two. DeltaMTargetMatchInfo is the target view for the shifted match.
 */
using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDown.Messaging;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search;

public abstract class BasicSearchAlgorithmBase : SearchAlgorithmBase
{
    private bool _deltaM;
    private ITolerance _ignoreDeltaMTolerance;

    protected BasicSearchAlgorithmBase(bool deltaM, ITolerance ignoreDeltaMTolerance)
    {
        _deltaM = deltaM;
        _ignoreDeltaMTolerance = ignoreDeltaMTolerance;
    }

    protected ProteoformMatcher GetProteoformMatcher(ICoreInformationProvider coreInformationProvider)
    {
        return new ProteoformMatcher(1, coreInformationProvider);
    }

    /// <summary>
    /// Decoy hits are always stored, and forward hits only at or above minimumMatchingFragments;
    /// decoyTrial goes to the target with the hit.
    /// </summary>
    protected void ProcessProteoform(ProteoformMatcher proteoformMatcher, ITargetSearchContextNew targetInfo, ICandidateProteoform candidate, bool isDecoy, int decoyTrial, int minimumMatchingFragments, ICoreInformationProvider coreInformationProvider, ITolerance fragmentTolerance) 
    {
        var targetMatchInfo = targetInfo.TargetMatchInfo;
        var hits = ProcessProteoformInternal(proteoformMatcher, targetMatchInfo, candidate, coreInformationProvider, fragmentTolerance);
        if (hits != null)
            foreach (var hit in hits)
                if (isDecoy || hit.MatchedTheoreticalFragmentsCount >= minimumMatchingFragments)
                    targetInfo.AddHit(hit, isDecoy, decoyTrial);
    }

    /// <summary>
    /// Returns null or a one-item list, and delta-m throws on more than one precursor. If
    /// IsWithinTolerance returns 0 for the two masses, the shifted match is skipped and the normal
    /// one runs. Otherwise, e.g. a 10000 Da proteoform against a 10042 Da precursor outside
    /// tolerance, only the shifted match is made.
    /// </summary>
    private IList<IHit>? ProcessProteoformInternal(ProteoformMatcher proteoformMatcher, ITargetMatchInfo targetMatchInfo, ICandidateProteoform candidate, ICoreInformationProvider coreInformationProvider, ITolerance fragmentTolerance)
    {
        IList<IHit>? hits = null;

        var proteoform = candidate.Proteoform;

        bool anyPrecursorWithinIgnoreTolerance = false;
        IList<IHit> partialHits = new List<IHit>();

        if (targetMatchInfo.Precursors.Length != 0 && _deltaM)
        {
            if (targetMatchInfo.Precursors.Length > 1)
                throw new TopDownException("Cannot run delta m search on multiple precursors.");

            //deltaM
            for (int i = 0; i < targetMatchInfo.Precursors.Length; i++)
            {
                var precursorMass = targetMatchInfo.Precursors[i];

                // The proteoform mass is taken in the precursor's mass type so both masses are
                // compared in the same kind.
                double proteoformMass = ProteomicsUtilityExtended.GetProteoformMass(proteoform, coreInformationProvider).GetMass(targetMatchInfo.PrecursorMassType);
                
                if (_ignoreDeltaMTolerance.IsWithinTolerance(proteoformMass, precursorMass.Mass) == 0)
                {
                    anyPrecursorWithinIgnoreTolerance = true;
                    continue;
                }

                var massDifference = ProteomicsUtility.GetMassDifference(proteoformMass, precursorMass.Mass);
                var deltaMTargetMatchInfo = DeltaMTargetMatchInfo.Create(targetMatchInfo, massDifference.Difference);
                var hit = proteoformMatcher.Match(deltaMTargetMatchInfo, candidate, new List<IInferredNeutralMass> { precursorMass }, false, true);
                partialHits.Add(hit);
            }
        }

        // The normal match runs when there are no precursors, when delta-m is off, or when a
        // precursor fell within the ignore tolerance; it receives all precursors.
        if (((targetMatchInfo.Precursors.Length == 0 || !_deltaM) || anyPrecursorWithinIgnoreTolerance))
        {
            //normal
            var hit = proteoformMatcher.Match(targetMatchInfo, candidate, targetMatchInfo.Precursors, false, false);
            partialHits.Add(hit);
        }

        var bestHit = FindBestHit(partialHits);
        if (bestHit != null)
            AddHit(ref hits, bestHit);

        return hits;
    }

    /// <summary>
    /// Most matched fragments wins, ties go to the smaller absolute mass difference, and a full tie
    /// keeps the earlier hit. E.g. (20 fragments, 3.0 Da) and (20, -0.5 Da) pick the second. Empty
    /// input gives null.
    /// </summary>
    protected IHit? FindBestHit(IEnumerable<IHit> hits)
    {
        IHit? bestHit = null;
        foreach (var hit in hits)
        {
            if (bestHit == null)
                bestHit = hit;
            else if (hit.MatchedTheoreticalFragmentsCount > bestHit.MatchedTheoreticalFragmentsCount)
                bestHit = hit;
            else if (hit.MatchedTheoreticalFragmentsCount == bestHit.MatchedTheoreticalFragmentsCount && Math.Abs(hit.MassDifferenceDaltons) < Math.Abs(bestHit.MassDifferenceDaltons))
                bestHit = hit;
        }

        return bestHit;
    }

    /// <summary>
    /// Creates the list only on the first hit, so a call without a hit returns null.
    /// </summary>
    private void AddHit(ref IList<IHit>? hits, IHit hit)
    {
        if (hits == null)
            hits = new List<IHit> { hit };
        else
            hits.Add(hit);
    }

    /// <summary>
    /// Target view for the delta-m match: ShiftedFragments holds the set built with the mass shift,
    /// and every other member reads from the original target.
    /// </summary>
    private class DeltaMTargetMatchInfo : ITargetMatchInfo, IMatcherTargetInfo
    {
        private ITargetMatchInfo _original;

        private DeltaMTargetMatchInfo(ITargetMatchInfo original, IShiftedFragments deltaMShiftedFragments)
        {
            _original = original;
            ShiftedFragments = deltaMShiftedFragments;
        }

        public static DeltaMTargetMatchInfo Create(ITargetMatchInfo targetMatchInfo, double deltaM)
        {
            return new DeltaMTargetMatchInfo(targetMatchInfo,
                targetMatchInfo.ShiftedFragments.CreateNewWithDeltaMFragments(deltaM));
        }

        public IShiftedFragments ShiftedFragments { get; }

        
        public ICollection<IInferredNeutralMass>? Fragments => _original.Fragments;

        
        public ICollection<IIonType> IonTypes => _original.IonTypes;

        
        public string FragmentationMethodId => _original.FragmentationMethodId;

        
        public IInferredNeutralMass[] Precursors => _original.Precursors;

        
        public MassType PrecursorMassType => _original.PrecursorMassType;

        
        public MassType FragmentMassType => _original.FragmentMassType;
    }
}
