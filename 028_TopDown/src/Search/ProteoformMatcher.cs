/*
 * Scores one proteoform candidate, either the full sequence or the residue range from leftIndex to
 * rightIndex, against observed fragments. Fragment ladders are built from the N-terminus over the
 * forward residue array and from the C-terminus over the reversed array. In each ladder, residue
 * masses are accumulated and compared in order against the terminus's shifted fragment masses
 * within tolerance. The matches fill a new fragment coverage with one hit. That hit then gets the
 * closest precursor and its mass error, a probability score, and optionally a lambda likelihood
 * score. A partial range is turned into its own proteoform with a trimmed sequence, reindexed
 * modifications, recomputed masses and a scaled prior weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quadruple;
using TopDown.Biochemistry;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Scoring.Lambda;
using TopDown.Tools;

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

        public FragmentCoverage Match(MatcherTargetInfo isoformMatcherTargetInfo, ICandidateProteoform fullLengthProteoform, int leftIndex, int rightIndex, ICollection<INeutralMassSummary> precursors, Tolerance fragmentTolerance, LambdaModel lambdaModel, bool isBiomarker)
        {                      
            // A range with no width, or a reversed range, yields no coverage, and callers receive
            // null.
            if (leftIndex >= rightIndex)
            {
                return null;
            }
            ShiftedFragments shiftedFragments = isoformMatcherTargetInfo.ShiftedFragments;
            MassType fragmentMassType = isoformMatcherTargetInfo.FragmentMassType;
            ChemicalProteoform fullLengthProteoformProteoform = fullLengthProteoform.Proteoform;
            IResidue[] aminoAcids = fullLengthProteoform.FullLengthAminoAcids;
            IResidue[] reverseAminoAcids = fullLengthProteoform.FullLengthReverseAminoAcids;

            // Maps the range onto the reversed array. For example, with 10 residues, leftIndex 2
            // and rightIndex 7 become reversed indices 7 and 2, so the C-terminal walk runs from 2
            // to 7.
            int rightRevIndex = aminoAcids.Length - rightIndex - 1;
            int leftRevIndex = aminoAcids.Length - leftIndex - 1;

            int sequenceLength = rightIndex - leftIndex + 1;
            // A null first residue is not counted as part of the sequence, so the length used for
            // C-terminal cleavage sites drops by one.
            if (leftIndex == 0 && fullLengthProteoform.FullLengthAminoAcids[0] == null)
            {
                sequenceLength--;
            }
            var matchingNTerminusFragments = MatchFromTerminus(
                aminoAcids,
                leftIndex,
                rightIndex,
                sequenceLength,
                shiftedFragments,
                fragmentTolerance,
                Terminus.N, fragmentMassType);

            var matchingCTerminusFragments = MatchFromTerminus(
                reverseAminoAcids,
                rightRevIndex,
                leftRevIndex,
                sequenceLength,
                shiftedFragments,
                fragmentTolerance,
                Terminus.C, fragmentMassType);

            var fragmentCoverage = new FragmentCoverage();      
            fragmentCoverage.AddMatchingTheoreticalFragments(matchingNTerminusFragments.Concat(matchingCTerminusFragments));
            // The per-terminus counts are the numbers of matching fragments each walk produced;
            // several ion types at one site count separately.
            fragmentCoverage.NTerminalIons = matchingNTerminusFragments.Count;
            fragmentCoverage.CTerminalIons = matchingCTerminusFragments.Count;
           
            // The original proteoform is reused only when the range spans the whole candidate;
            // otherwise a sub-proteoform is built.
            var proteoform = leftIndex == 0 && rightIndex == fullLengthProteoform.Length - 1 ?
                fullLengthProteoformProteoform :
                CreateSubProteoform(fullLengthProteoform, leftIndex, rightIndex);            

            var hit = fragmentCoverage.CreateAndAddNewHit(proteoform);
            hit.IsBiomarkerHit = isBiomarker;

            if (precursors != null && precursors.Count > 0)
            {
                // Picks the precursor whose mass is closest to the proteoform's mass under the
                // precursor mass type, and records the mass error in daltons and ppm.
                fragmentCoverage.MatchingPrecursor = precursors.FirstClosestTo(proteoform.GetMass(isoformMatcherTargetInfo.PrecursorMassType), n => n.Mass);
                var massDifference = Utility.GetMassDifference(proteoform.GetMass(isoformMatcherTargetInfo.PrecursorMassType), fragmentCoverage.MatchingPrecursor.Mass);

                hit.MassDifferenceDaltons = massDifference.Difference;
                hit.MassDifferencePpm = massDifference.DifferencePpm;
            }
            else
            {
                // Without precursors, both mass differences are set to -1.0.
                hit.MassDifferenceDaltons = -1.0;
                hit.MassDifferencePpm = -1.0;
            }
            hit.ProbabilityScore = isoformMatcherTargetInfo.PScore.Calculate(fragmentCoverage.TotalTheoreticalIons);

            if (lambdaModel != null && isoformMatcherTargetInfo.PosteriorProbabilityScore != null)
            {
                var score = lambdaModel.CalculateAndAggregateLikelihood(isoformMatcherTargetInfo, hit, fullLengthProteoform, leftIndex, rightIndex, fragmentTolerance);
             

                // Stores the negative base-10 logarithm of the likelihood, so smaller likelihoods
                // give larger scores. A likelihood of 1e-5 becomes 5. The raw value is kept as
                // well.
                hit.LambdaLikelihoodScore = -(MathUtility.Log(score, 10));
                hit.LikelihoodQuad = score;
            }
            return fragmentCoverage;

        }

        /// <summary>
        /// Two-pointer walk: baseMass is the running mass of residues from the start of the range,
        /// and the index moves through this terminus's shifted fragments in array order. A low
        /// comparison adds the next residue, a high comparison moves to the next shifted fragment,
        /// and a match records the site before adding the next residue.
        /// </summary>
        private ICollection<MatchingTheoreticalFragment> MatchFromTerminus(IResidue[] aminoAcids, int leftIndex, int rightIndex, int sequenceLength,   ShiftedFragments shiftedFragments,
            Tolerance fragmentTolerance,  Terminus terminus, MassType fragmentMassType)
        {
            var matchingFragments = new List<MatchingTheoreticalFragment>();
            int startingIndex = aminoAcids.GetNextNotNullIndex(leftIndex - 1);
            int endingIndex = aminoAcids.GetPrevNotNullIndex(rightIndex + 1);

            int ionNumber = 1;//ionNumber and cleavage site index are 1-based.
            IResidue residue = aminoAcids[startingIndex];
            // The first residue's mass seeds the ladder, so ion number 1 corresponds to one
            // residue.
            double baseMass = residue.GetMass(fragmentMassType);
            var currentShiftedFragments = shiftedFragments.GetShiftedFragments(terminus);
            int currentShiftedFragmentIndex = 0;

            while (startingIndex < endingIndex)
            {
                // Stops when the shifted fragments are exhausted or the walk reaches the range's
                // right bound.
                if (currentShiftedFragmentIndex >= currentShiftedFragments.Length || startingIndex == rightIndex)
                {
                    break;
                }
                int toleranceComparison = fragmentTolerance.IsWithinTolerance(baseMass, currentShiftedFragments[currentShiftedFragmentIndex].ShiftedMass);
                if (toleranceComparison < 0)
                {
                    // Not enough mass in the amino acid we're building with, need more amino acids
                    startingIndex = aminoAcids.GetNextNotNullIndex(startingIndex);
                    ionNumber++;
                    if (startingIndex < endingIndex)
                    {
                        residue = aminoAcids[startingIndex];
                        baseMass += residue.GetMass(fragmentMassType);
                    }
                }
                else if (toleranceComparison > 0)
                {
                    // Too much mass in the amino acid we're building with, need different ion type
                    currentShiftedFragmentIndex++;
                }
                else
                {
                    // We're within tolerance.
                    // Instantiate an object for each ion type at this cleavage site. 
                    var ionTypeToMatchingFragment = new Dictionary<IIonType, MatchingTheoreticalFragment>();

                    // Match this cleavage site
                    var currentShiftedFragment = currentShiftedFragments[currentShiftedFragmentIndex];
                    var matchingFragment = CreateMatchingFragment(fragmentMassType, baseMass, currentShiftedFragment, ionNumber, sequenceLength, startingIndex, leftIndex, terminus);
                    var difference = Utility.GetMassDifference(matchingFragment.TheoreticalMass, currentShiftedFragment.Fragment.Mass);
                    matchingFragment.CreateAndAddMatch(currentShiftedFragment.Fragment, difference.Difference, difference.DifferencePpm);

                    ionTypeToMatchingFragment.Add(matchingFragment.IonType, matchingFragment);

                    // Match other ion types at this cleavage site, if any
                    for (int j = currentShiftedFragmentIndex + 1;
                        j < currentShiftedFragments.Length && fragmentTolerance.IsWithinTolerance(baseMass, currentShiftedFragments[j].ShiftedMass) == 0;
                        j++)
                    {
                        var anotherShiftedFragment = currentShiftedFragments[j];
                        // Instantiate if we haven't seen this ion type.
                        if (!ionTypeToMatchingFragment.ContainsKey(anotherShiftedFragment.IonType))
                        {
                            ionTypeToMatchingFragment.Add(
                                anotherShiftedFragment.IonType,
                                CreateMatchingFragment(fragmentMassType, baseMass, anotherShiftedFragment, ionNumber, sequenceLength, startingIndex, leftIndex, terminus));
                        }
                        var anotherMatchingFragment = ionTypeToMatchingFragment[anotherShiftedFragment.IonType];
                        var anotherDifference = Utility.GetMassDifference(anotherMatchingFragment.TheoreticalMass, anotherShiftedFragment.Fragment.Mass);
                        anotherMatchingFragment.CreateAndAddMatch(
                            anotherShiftedFragment.Fragment,
                            anotherDifference.Difference,
                            anotherDifference.DifferencePpm);
                    }

                    // Every ion type matched at this site is added once, in the dictionary's
                    // enumeration order.
                    matchingFragments.AddRange(ionTypeToMatchingFragment.Values);

                    // Get new amino acid(s)                  
                    startingIndex = aminoAcids.GetNextNotNullIndex(startingIndex);
                    ionNumber++;
                    if (startingIndex < endingIndex)
                    {
                        residue = aminoAcids[startingIndex];
                        baseMass += residue.GetMass(fragmentMassType);
                    }
                }
            }
            return matchingFragments;
        }

        /// <summary>
        /// Builds a proteoform for the inclusive range from leftIndex to rightIndex of the
        /// candidate. Masses are computed from the residues of that range, and the prior weight is
        /// the candidate's prior weight multiplied by the biomarker prior weight.
        /// </summary>
        private ChemicalProteoform CreateSubProteoform(ICandidateProteoform candidate, int leftIndex, int rightIndex)
        {
            var fullLengthProteoformProteoform = candidate.Proteoform;
            var proteoform = new ChemicalProteoform();
            var dualMass = Utility.GetProteoformMassFromAminoAcids(candidate.FullLengthAminoAcids, _coreInformationProvider, leftIndex, rightIndex);
            proteoform.Sequence = fullLengthProteoformProteoform.Sequence.Substring(leftIndex, rightIndex - leftIndex + 1);
            // Terminal modifications carry over only when the range still contains that terminus.
            if (fullLengthProteoformProteoform.NTerminalModification != null && leftIndex == 0)
            {
                proteoform.NTerminalModification = fullLengthProteoformProteoform.NTerminalModification;
            }

            if (fullLengthProteoformProteoform.CTerminalModification != null && rightIndex == candidate.FullLengthAminoAcids.Length - 1)
            {
                proteoform.CTerminalModification = fullLengthProteoformProteoform.CTerminalModification;
            }

            foreach (var modification in fullLengthProteoformProteoform.Modifications)
            {
                // Modifications inside the range are kept and shifted to range-relative positions.
                // A modification at index 5 with leftIndex 3 ends up at index 2.
                if (modification.Index >= leftIndex && modification.Index <= rightIndex)
                {
                    proteoform.AddModification(modification.Index - leftIndex, modification);
                }
            }

            foreach (var isoform in fullLengthProteoformProteoform.GetIsoformMaps())
            {
                // Each isoform map is added with both bounds offset by its StartIndex. For
                // example, a range from 3 to 7 with StartIndex 10 is added as 13 to 17.
                proteoform.AddIsoform(isoform.Isoform, isoform.AppliedSequenceFeatures, leftIndex + isoform.StartIndex, rightIndex + isoform.StartIndex);
            }

            proteoform.MonoisotopicMass = dualMass.GetMass(MassType.Monoisotopic);
            proteoform.AverageMass = dualMass.GetMass(MassType.Average);

            proteoform.PriorWeight = fullLengthProteoformProteoform.PriorWeight * _biomarkerPriorWeight;

            return proteoform;
        }

        /// <summary>
        /// Returns the fragment model's area for the residue pair at a cleavage site, or 0 when the
        /// model or either residue is null. For C-terminal ions the pair is swapped, so the model
        /// always receives the residues in N-to-C order.
        /// </summary>
        private static Quad GetFragmentTAtSite(Tolerance fragmentTolerance, IFragmentModel fragmentModel, FragmentationMethod fragmentationMethod, double theoreticalMass,
           IResidue nextAminoAcid, IonType[] ionTypes, IResidue currentAminoAcid, Terminus terminus)
        {
            if (fragmentModel != null && currentAminoAcid != null && nextAminoAcid != null)
            {
                IResidue firstAminoAcidInIon;
                IResidue secondAminoAcidInIon;
                if (terminus == Terminus.N)
                {
                    firstAminoAcidInIon = currentAminoAcid;
                    secondAminoAcidInIon = nextAminoAcid;
                }
                else
                {
                    firstAminoAcidInIon = nextAminoAcid;
                    secondAminoAcidInIon = currentAminoAcid;
                }

                return fragmentModel.GetArea(firstAminoAcidInIon, secondAminoAcidInIon, ionTypes, theoreticalMass, fragmentTolerance, fragmentationMethod);
            }

            return 0;
        }

        /// <summary>
        /// The theoretical mass is the ion type's mass added to the accumulated residue mass. The
        /// cleavage site is the ion number for N-terminal ions and sequenceLength minus the ion
        /// number for C-terminal ions. With a length of 10, C-terminal ion 3 gives site 7.
        /// </summary>
        private MatchingTheoreticalFragment CreateMatchingFragment(MassType massType, double baseTheoreticalMass, ShiftedFragment shiftedFragment, int ionNumber, int sequenceLength, int aminoAcidIndex, int startIndex, Terminus terminus)
        {
            var matchingFragment = new MatchingTheoreticalFragment();
            matchingFragment.CleavageSiteIndex = ionNumber;
            if (terminus == Terminus.C)
            {
                matchingFragment.CleavageSiteIndex = sequenceLength - ionNumber;
            }

            matchingFragment.IonNumber = ionNumber;
            matchingFragment.IonType = shiftedFragment.IonType;
            // The name is the ion type's short name followed by the ion number.
            matchingFragment.Name = matchingFragment.IonType.ShortName + matchingFragment.IonNumber;
            matchingFragment.TheoreticalMass = matchingFragment.IonType.GetMass(massType) + baseTheoreticalMass;
            return matchingFragment;
        }

       
    }
}
