/*
 * Decides whether a hit's non-positive mass shift, already placed as a modification, is offset by
 * another modification on the same proteoform with no fragment between them to tell the two apart.
 * IsHitRedundant finds the shift and uses DoesModCancelDeltaM to test each indexed or terminal
 * modification's mass against the shift's opposite. It then asks DoesModHaveEvidence whether any
 * matched fragment cleaves between the two sites.
 */
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;
using TopDown.Biochemistry;
using TopDown.Results;
using TopDown.Tools;


namespace TopDown.Search
{
    public class DeltaMHitRedundancyChecker
    {
        private ITolerance _tolerance;
        private MassType _precursorMassType;

        public DeltaMHitRedundancyChecker(ITolerance tolerance, MassType precursorMassType)
        {
            _tolerance = tolerance;
            _precursorMassType = precursorMassType;
        }

        /// <summary>
        /// Returns false with no precursor and true with a null fragment list. Without an indexed
        /// modification list, or when no shift modification resolves, the hit isn't redundant.
        /// </summary>
        public bool IsHitRedundant(IHit hit)
        {
            if (hit.MatchingPrecursor == null)
            {
                return false;
            }

            if (hit.MatchedTheoreticalFragments == null)
            {
                return true;
            }

            var proteoform = hit.Proteoform.Proteoform;
            if (proteoform.Modifications != null)
            {
                // SingleOrDefault throws if more than one modification is a shift, so at most one
                // is expected.
                var deltaMModId = proteoform.Modifications
                    .SingleOrDefault(IsDeltaMMod);

                if (deltaMModId == null || !deltaMModId.TryGetModification(out var deltaMMod) || deltaMMod == null)
                {
                    return false;
                }

                // Only a shift at or below zero is checked; a positive one returns false.
                if (deltaMMod.GetDeltaMass(_precursorMassType) > 0)
                {
                    return false;
                }

                var deltaM = deltaMMod.GetDeltaMass(_precursorMassType);
                // N-terminal mods are 0, and C-terminal mods are length-1 for these checks, and regular mods are their index.
                if (proteoform.Modifications.Any(m => DoesModCancelDeltaM(m, deltaM) &&
                                                      !DoesModHaveEvidence(deltaMModId, m, m.Index,
                                                          hit.MatchedTheoreticalFragments)) ||
                    (proteoform.NTerminalModification != null && DoesModCancelDeltaM(proteoform.NTerminalModification, deltaM) &&
                     !DoesModHaveEvidence(deltaMModId, proteoform.NTerminalModification, 0, hit.MatchedTheoreticalFragments)) ||
                    (proteoform.CTerminalModification != null && DoesModCancelDeltaM(proteoform.CTerminalModification, deltaM) &&
                     !DoesModHaveEvidence(deltaMModId, proteoform.CTerminalModification,
                         hit.Proteoform.Residues.Length - 1, hit.MatchedTheoreticalFragments)))
                {
                    // A cancelling modification with no fragment evidence between it and the shift
                    // makes the hit redundant.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches when IsWithinTolerance returns zero for the modification's delta mass against
        /// -deltaM; for a shift of -42, the partner needs about +42. A modification that can't be
        /// resolved never cancels.
        /// </summary>
        private bool DoesModCancelDeltaM(IModificationIdentifier modificationIdentifier, double deltaM)
        {
            return modificationIdentifier.TryGetModification(out var modification) && modification != null &&
                   _tolerance.IsWithinTolerance(modification.GetDeltaMass(_precursorMassType), -deltaM) == 0;
        }

        private bool IsDeltaMMod(IIndexedModificationIdentifier indexedModificationIdentifier)
        {
            if (indexedModificationIdentifier.TryGetModification(out var mod) && mod is DeltaMModification)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evidence is any matched fragment whose cleavage site index lies in (min, max]: with the
        /// shift at 3 and the modification at 7, sites 4 through 7 count, and equal sites have
        /// none.
        /// </summary>
        private bool DoesModHaveEvidence(IIndexedModificationIdentifier deltaMMod,
            IModificationIdentifier modificationIdentifier, int modLoc, IReadOnlyCollection<IMatchedTheoreticalFragment> fragments)
        {
            var deltaMIndex = deltaMMod.Index;
            var min = System.Math.Min(deltaMIndex, modLoc);
            var max = System.Math.Max(deltaMIndex, modLoc);
            foreach (var matchedTheoreticalFragment in fragments)
            {
                if (matchedTheoreticalFragment.CleavageSiteIndex > min &&
                    matchedTheoreticalFragment.CleavageSiteIndex <= max)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
