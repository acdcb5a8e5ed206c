/*
 * After the child search finishes, keeps at most one hit per distinct proteoform within each
 * context's forward hits and within each decoy trial's hits. Proteoforms are identical when their
 * sequence, modification hash and both terminal modifications match. The hit with more matched
 * theoretical fragments is kept. On a tie, the hit whose accession sorts earlier is kept. Losing
 * hits are removed through the context's RemoveHit, so wrapping contexts see each removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TopDown.Search;

public class DuplicateHitRemoverAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    public DuplicateHitRemoverAlgorithm(ISearchAlgorithm wrappedAlgorithm) :
        base(wrappedAlgorithm)
    {
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
        ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
        CancellationToken cancellationToken, IProgress<double> progress)
    {
        WrappedAlgorithm.Run(targetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters,
            coreInformationProvider, cancellationToken, progress);

        foreach (var targetSearchContext in targetSearchContexts)
        {
            RemoveDuplicateHits(targetSearchContext, targetSearchContext.Hits, false, 0);
            for (var i = 0; i < numDecoyTrials; i++)
            {
                // DecoyHits must hold at least numDecoyTrials lists, one per trial.
                RemoveDuplicateHits(targetSearchContext, targetSearchContext.DecoyHits[i], true, i);
            }
        }
    }

    public static void RemoveDuplicateHits(ITargetSearchContextNew context, IEnumerable<IHit> hits, bool isDecoy, int decoyTrial)
    {
        string GetUniqueProteoformKey(Proteomics.IChemicalProteoform proteoform)
        {
            var modsStr = Tools.ProteomicsUtility.CreateHashFromModifications(proteoform.Modifications);
            // Key parts are joined with "_"; a proteoform with no modifications still gets a key
            // from its sequence and terminal values.
            return proteoform.Sequence + "_" + modsStr + "_" + proteoform.NTerminalModification + "_" + proteoform.CTerminalModification;
        }

        var proteoformHits = new Dictionary<string, IHit>();
        // Iterates over a copy of the list, because RemoveHit changes the collection that Hits
        // returns while the loop is still running.
        foreach (var hit in hits.ToList())
        {
            var key = GetUniqueProteoformKey(hit.Proteoform.Proteoform);
            if (proteoformHits.ContainsKey(key))
            {
                var proteoformHit = proteoformHits[key];
                var hit0NumFragments = proteoformHit.MatchedTheoreticalFragmentsCount;
                var hit1NumFragments = hit.MatchedTheoreticalFragmentsCount;

                // Example: an earlier hit with 10 matched fragments and a new one with 12 for the
                // same key leads to removing the earlier hit and keeping the new one.
                var switchHits = hit1NumFragments > hit0NumFragments;
                if (hit1NumFragments == hit0NumFragments)
                {
                    string hit0Accession = proteoformHit.Proteoform.Proteoform.BiologicalProteoform.Isoform.AccessionNumber;
                    string hit1Accession = hit.Proteoform.Proteoform.BiologicalProteoform.Isoform.AccessionNumber;
                    // On a fragment tie the hits are switched only if both accessions are present
                    // and the new one sorts before the kept one. string.CompareTo compares using
                    // the current culture. If either accession is null, the first hit seen is
                    // kept.
                    if (hit1Accession != null && hit0Accession != null && hit1Accession.CompareTo(hit0Accession) == -1)
                    {
                        switchHits = true;
                    }
                }

                if (switchHits)
                {
                    context.RemoveHit(proteoformHit, isDecoy, decoyTrial);
                    proteoformHits[key] = hit;
                }
                else
                {
                    // The new hit loses, and the kept entry in proteoformHits stays unchanged.
                    context.RemoveHit(hit, isDecoy, decoyTrial);
                }
            }
            else
            {
                proteoformHits.Add(key, hit);
            }
        }
    }
}
