/*
 * Sort key for hits. CreateFromHit captures the P-score, the matched fragment count, the absolute
 * mass difference, the accession and the modification positions, and CompareTo orders keys field
 * by field so that better hits come first. A tie on one field falls through to the next.
 */
using System;
using System.Collections.Generic;
using TopDown;

namespace TopDown.Search
{
    public struct HitKey : IComparable
    {
        private HitKey(int numMatchedFragments, double absMassDifferenceDaltons, string accession, IList<int> modDistances, Quadruple.Quad score)
        {
            NumMatchedFragments = numMatchedFragments;
            AbsMassDifferenceDaltons = absMassDifferenceDaltons;
            Accession = accession;
            ModDistances = modDistances;
            Score = score;
        }


        private int NumMatchedFragments { get; }
        private double AbsMassDifferenceDaltons { get; }
        private string Accession { get; }
        private IList<int> ModDistances { get; }
        private Quadruple.Quad Score { get; }

        public static HitKey CreateFromHit(IHit hit)
        {
            // Each terminal modification adds -1 and each indexed one adds its distance to the
            // nearer end; sorting makes the list independent of modification order. For length 10
            // with mods at 2 and 8 plus an N-terminal mod, the list is [-1, 1, 2].
            var modDistances = new List<int>();
            var proteoform = hit.Proteoform.Proteoform;
            if (proteoform.NTerminalModification != null)
            {
                modDistances.Add(-1);
            }

            if (proteoform.CTerminalModification != null)
            {
                modDistances.Add(-1);
            }

            if (proteoform.Modifications != null)
            {
                foreach (var modId in proteoform.Modifications)
                {
                    modDistances.Add(Math.Min(modId.Index, proteoform.Sequence.Length - 1 - modId.Index));
                }
            }

            modDistances.Sort();
            // Hits without a P-score take 1, so they sort after any hit whose score is smaller.
            if (!hit.Scores.TryGetValue(PScoreAlgorithm.PScoreKey, out var score))
            {
                // If Pscorealgorithim not run
                score = 1;
            }
            
            return new HitKey(hit.MatchedTheoreticalFragmentsCount,
                Math.Abs(hit.MassDifferenceDaltons), proteoform.BiologicalProteoform.Isoform.AccessionNumber, modDistances, score);
        }

        /// <summary>
        /// Throws TopDownException for anything that isn't a HitKey, null included.
        /// </summary>
        public int CompareTo(object obj)
        {
            HitKey other;
            if (obj is HitKey)
            {
                other = (HitKey) obj;
            }
            else
            {
                throw new TopDownException("Must compare only HitKeys.");
            }

            // smaller p-score is better
            var compare = Score.CompareTo(other.Score);
            if (compare != 0)
            {
                return compare;
            }

            // Negated so that more matched fragments sort first.
            compare = NumMatchedFragments.CompareTo(other.NumMatchedFragments);
            if (compare != 0)
            {
                return -compare;
            }

            compare = AbsMassDifferenceDaltons.CompareTo(other.AbsMassDifferenceDaltons);
            if (compare != 0)
            {
                return compare;
            }

            // Two null accessions compare equal; a null accession against a non-null one throws,
            // while the reverse order gets a positive result from string.CompareTo.
            if (Accession == null)
            {
                if (other.Accession == null)
                {
                    compare = 0;
                }
                else
                {
                    throw new ArgumentNullException(nameof(Accession));
                }
            }
            else
            {
                compare = Accession.CompareTo(other.Accession);
            }
            if (compare != 0)
            {
                return compare;
            }

            // Fewer modifications sort first; with equal counts, the sorted distances compare
            // element by element, smaller first.
            compare = ModDistances.Count.CompareTo(other.ModDistances.Count);
            if (compare != 0)
            {
                return compare;
            }

            for (var i = 0; i < ModDistances.Count; i++)
            {
                compare = ModDistances[i].CompareTo(other.ModDistances[i]);
                if (compare != 0)
                {
                    return compare;
                }
            }

            return compare;
        }
    }
}
