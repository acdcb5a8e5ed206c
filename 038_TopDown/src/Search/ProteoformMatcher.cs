/*
 * Scores one candidate proteoform against a spectrum's deconvolved fragments and precursors,
 * producing a Hit. Match walks the residues from the N terminus and then from the C terminus,
 * summing residue masses and stepping through that terminus's shifted-fragment array like a merge
 * of two ordered lists. Whenever the running mass falls in a fragment's window, HandleMatch
 * records it along with every directly following fragment also in window. Both walks append into
 * one lazily created list. The precursor nearest the proteoform mass then sets the mass error on
 * the hit.
 */
using System.Runtime.CompilerServices;
using TopDown.SpectralProcessing;
using TopDown.Results;
using TopDownProteomics.Proteomics;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Biochemistry;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search
{
    public class ProteoformMatcher
    {
        private readonly double _biomarkerPriorWeight;
        private readonly ICoreInformationProvider _coreInformationProvider;

        public ProteoformMatcher(double biomarkerPriorWeight, ICoreInformationProvider coreInformationProvider)
        {
            _biomarkerPriorWeight = biomarkerPriorWeight;
            _coreInformationProvider = coreInformationProvider;
        }

        public ICoreInformationProvider CoreInformationProvider => _coreInformationProvider;

        /// <summary>
        /// fragments stays null when neither walk finds a match, and Hit receives that null;
        /// isBiomarker and isDeltaM are copied onto the hit and play no part in matching.
        /// </summary>
        public IHit Match(IMatcherTargetInfo isoformMatcherTargetInfo, ICandidateProteoform proteoform,
            IList<IInferredNeutralMass> precursors, bool isBiomarker, bool isDeltaM)
        {
            var shiftedFragments = isoformMatcherTargetInfo.ShiftedFragments;
            var fragmentMassType = isoformMatcherTargetInfo.FragmentMassType;
            
            var aminoAcids = proteoform.Residues;

            List<IMatchedTheoreticalFragment> fragments = null;
            // Both calls share the same ref list, so C-terminal matches are appended after the
            // N-terminal ones.
            MatchFromTerminusN(aminoAcids.Span, shiftedFragments, Terminus.N, fragmentMassType, ref fragments);
            MatchFromTerminusC(aminoAcids.Span, shiftedFragments, Terminus.C, fragmentMassType, ref fragments);

            var hit = new Hit(proteoform, fragments)
            {
                IsBiomarkerHit = isBiomarker,
                IsDeltaM = isDeltaM
            };

            // Without precursors both mass differences are set to -1 and MatchingPrecursor is left
            // unassigned.
            if (precursors != null && precursors.Count > 0)
            {
                // The proteoform mass uses the target's precursor mass type, which can differ from
                // the fragment mass type used by the residue walks.
                var adjustedMass = proteoform.GetMass(isoformMatcherTargetInfo.PrecursorMassType);
                if (precursors.Count == 1)
                {
                    hit.MatchingPrecursor = precursors[0];
                }
                else
                {
                    // With several precursors the choice is delegated to
                    // MathUtility.FirstClosestTo, comparing each precursor's Mass with the
                    // proteoform mass.
                    hit.MatchingPrecursor = MathUtility.FirstClosestTo(precursors, adjustedMass, n => n.Mass);
                }

                var mdr = ProteomicsUtility.GetMassDifference(adjustedMass, hit.MatchingPrecursor.Mass);
                hit.MassDifferenceDaltons = mdr.Difference;
                hit.MassDifferencePpm = mdr.DifferencePpm;
            }
            else
            {
                hit.MassDifferenceDaltons = -1;
                hit.MassDifferencePpm = -1;
            }

            return hit;
        }

        #region Matching

        /// <summary>
        /// Returns a new array with the residues in reverse order, e.g. [M, K, L] becomes [L, K,
        /// M]; an empty input gives an empty array because the loop bound is -1.
        /// </summary>
        private IResidue[] GetReverseResidues(IResidue[] forwardAminoAcids)
        {
            var numResidues = forwardAminoAcids.Length - 1;

            var reverseAsci = new IResidue[numResidues + 1];

            for (var i = 0; i <= numResidues; i++)
            {
                reverseAsci[i] = forwardAminoAcids[numResidues - i];
            }

            return reverseAsci;
        }

        /// <summary>
        /// forwardMass is the summed mass of residues 0..iForward and ionNumber is the prefix
        /// length. iReverse stays at the last index, so prefixes of 1 to Length-1 residues are
        /// tried and a one-residue sequence runs no iterations. Neither index moves back, so the
        /// fragment array must be ordered by ShiftedMass.
        /// </summary>
        private void MatchFromTerminusN(Span<IResidue> aminoAcids, IShiftedFragments shiftedFragments,
            Terminus terminus, MassType fragmentMassType, ref List<IMatchedTheoreticalFragment> fragments)
        {
            var iForward = 0;
            var iReverse = aminoAcids.Length - 1;
            var ionNumber = 1; // starts at the terminal

            var forwardAsci = aminoAcids[iForward];
            var forwardMass = forwardAsci.GetMass(fragmentMassType);

            var shiftedFragmentArray = shiftedFragments.GetShiftedFragments(terminus);
            var shiftedFragmentIndex = 0;

            // loop until we reach the mid point between N and C.
            while (iForward < iReverse && shiftedFragmentIndex < shiftedFragmentArray.Length)
            {
                // The result is three-way: negative grows the prefix by one residue, positive
                // moves to the next shifted fragment, and zero records a match. Each iteration
                // moves exactly one index, so the walk ends after at most Length-1 residue steps
                // plus one step per fragment.
                var compareTheoreticalMassesResult = shiftedFragmentArray[shiftedFragmentIndex].IsWithinMatchWindow(forwardMass);

                if (compareTheoreticalMassesResult < 0)
                {
                    // try the next residue
                    iForward++;
                    ionNumber++;

                    // Stops before reading the last residue; the loop condition then ends the
                    // walk.
                    if (iForward >= iReverse) continue;
                    forwardAsci = aminoAcids[iForward];
                    forwardMass += forwardAsci.GetMass(fragmentMassType);

                    continue;
                }

                if (compareTheoreticalMassesResult > 0)
                {
                    // try the next fragment
                    shiftedFragmentIndex++;
                    continue;
                }

                // a match at this fragment.
                HandleMatch(aminoAcids.Length, terminus, fragmentMassType, ref fragments, ionNumber, forwardMass, shiftedFragmentArray, shiftedFragmentIndex);
                
                // Only the residue index advances after a match, so the same fragment is compared
                // again against the next, longer prefix.
                iForward++; // go to the next amino acid
                ionNumber++;

                if (iForward >= iReverse) continue;
                forwardAsci = aminoAcids[iForward];

                forwardMass += forwardAsci.GetMass(fragmentMassType);
            }
        }

        /// <summary>
        /// Mirror of the N-terminal walk: reverseMass sums residues iReverse..Length-1 and
        /// ionNumber is the suffix length, so a 5-residue sequence tries suffixes of 1 to 4
        /// residues against the C-terminal fragment array.
        /// </summary>
        private void MatchFromTerminusC(Span<IResidue> aminoAcids, IShiftedFragments shiftedFragments,
            Terminus terminus, MassType fragmentMassType, ref List<IMatchedTheoreticalFragment> fragments)
        {
            var iReverse = aminoAcids.Length - 1;
            var iForward = 0;
            var ionNumber = 1; // starts at the terminal

            var reverseResiduesAsci = aminoAcids[iReverse];
            var reverseMass = reverseResiduesAsci.GetMass(fragmentMassType);

            var shiftedFragmentArray = shiftedFragments.GetShiftedFragments(terminus);
            var shiftedFragmentIndex = 0;

            // loop until we reach the mid point between N and C.
            while (iReverse > iForward && shiftedFragmentIndex < shiftedFragmentArray.Length)
            {
                var compareTheoreticalMassesResult = shiftedFragmentArray[shiftedFragmentIndex].IsWithinMatchWindow(reverseMass);

                if (compareTheoreticalMassesResult < 0)
                {
                    // try the next residue
                    iReverse--;
                    ionNumber++;

                    if (iReverse <= iForward) continue;
                    reverseResiduesAsci = aminoAcids[iReverse];
                    reverseMass += reverseResiduesAsci.GetMass(fragmentMassType);

                    continue;
                }

                if (compareTheoreticalMassesResult > 0)
                {
                    // try the next fragment
                    shiftedFragmentIndex++;
                    continue;
                }

                // a match at this fragment.
                HandleMatch(aminoAcids.Length, terminus, fragmentMassType, ref fragments, ionNumber, reverseMass, shiftedFragmentArray, shiftedFragmentIndex);
                
                iReverse--; // go to the next amino acid
                ionNumber++;

                if (iReverse <= iForward) continue;

                reverseResiduesAsci = aminoAcids[iReverse];
                reverseMass += reverseResiduesAsci.GetMass(fragmentMassType);
            };
        }

        /// <summary>
        /// The fragment at shiftedFragmentIndex and every consecutive later fragment still in
        /// window are grouped by ion type in a per-call dictionary, so isotope-offset variants of
        /// one ion type become several matches on a single MatchedTheoreticalFragment. The scan
        /// stops at the first fragment outside the window, which relies on the array order, and it
        /// leaves the caller's index unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void HandleMatch(int sequenceLength, Terminus terminus, MassType fragmentMassType, ref List<IMatchedTheoreticalFragment> fragments, int ionNumber, double theoreticalMass, IShiftedFragment[] shiftedFragmentArray, int shiftedFragmentIndex)
        {
            var matchedFragments = new Dictionary<IIonType, MatchedTheoreticalFragment>();
            var shiftedFragment = shiftedFragmentArray[shiftedFragmentIndex];
            var matchedFragment = CreateMatchedFragment(fragmentMassType, theoreticalMass, shiftedFragment, ionNumber, sequenceLength, terminus);

            // The observed side is the fragment mass minus DeltaM, but the isotope offset is not
            // removed. An offset-1 match therefore shows roughly minus one isotope spacing as its
            // difference, and the last argument marks delta-m matches.
            var mzDifference = ProteomicsUtility.GetMassDifference(matchedFragment.TheoreticalMass, shiftedFragment.Fragment.Mass - shiftedFragment.DeltaM);
            matchedFragment.CreateAndAddMatch(shiftedFragment.Fragment, mzDifference.Difference, mzDifference.DifferencePpm, 0,
                shiftedFragment.DeltaM != 0);

            matchedFragments.Add(matchedFragment.IonType, matchedFragment);
            var j = shiftedFragmentIndex + 1;
            while (j < shiftedFragmentArray.Length && shiftedFragmentArray[j].IsWithinMatchWindow(theoreticalMass) == 0)
            {
                var shiftedFrag = shiftedFragmentArray[j];
                if (!matchedFragments.ContainsKey(shiftedFrag.IonType))
                {
                    matchedFragments.Add(shiftedFrag.IonType, CreateMatchedFragment(fragmentMassType, theoreticalMass, shiftedFrag, ionNumber, sequenceLength, terminus));
                }

                var matchFrag = matchedFragments[shiftedFrag.IonType];
                var mzDifference1 = ProteomicsUtility.GetMassDifference(matchFrag.TheoreticalMass, shiftedFrag.Fragment.Mass - shiftedFrag.DeltaM);
                matchFrag.CreateAndAddMatch(shiftedFrag.Fragment, mzDifference1.Difference, mzDifference1.DifferencePpm, 0,
                    shiftedFrag.DeltaM != 0);

                j++;
            }

            // The list is created only on the first match, which is why the caller starts it as
            // null.
            if (fragments == null)
            {
                fragments = new List<IMatchedTheoreticalFragment>();
            }
            
            fragments.AddRange(matchedFragments.Values);
        }

        /// <summary>
        /// TheoreticalMass is the ion-type mass plus the residue mass sum. CleavageSiteIndex counts
        /// residues on the N-terminal side of the cleavage: ionNumber for N-terminal ions and
        /// sequenceLength - ionNumber for C-terminal ones, e.g. a 3-residue suffix of a 10-residue
        /// sequence gives 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private MatchedTheoreticalFragment CreateMatchedFragment(MassType massType, double baseTheoreticalMass,
            IShiftedFragment shiftedFragment, int ionNumber, int sequenceLength, Terminus terminus)
        {
            var ionType = shiftedFragment.IonType;
            var matchedFragment = new MatchedTheoreticalFragment(ProteomicsUtility.GetFragmentIonName(ionType, ionNumber),
                ionType)
            {
                CleavageSiteIndex = ionNumber
            };

            if (terminus == Terminus.C)
            {
                matchedFragment.CleavageSiteIndex = sequenceLength - ionNumber;
            }

            matchedFragment.IonNumber = ionNumber;
            matchedFragment.TheoreticalMass = matchedFragment.IonType.GetMass(massType) + baseTheoreticalMass;
            return matchedFragment;
        }
        #endregion
    }
}
