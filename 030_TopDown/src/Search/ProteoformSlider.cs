/*
 * Finds contiguous residue windows of a candidate sequence whose mass, residues plus one water,
 * lies within a tolerance of a precursor mass, using a two-pointer sweep: the right bound grows
 * while the window is too light, the left bound shrinks while it is too heavy, and at each hit
 * every longer window still within the upper bound is also taken. The first Slide works on one
 * mass and returns inclusive index ranges; the second handles many precursors, tracks monoisotopic
 * and average masses side by side and returns SubCandidateProteoform windows paired with the
 * precursor they matched. Both leave out the window covering the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class ProteoformSlider
    {
        /// <summary>
        /// Slides a window across a sequence to find subsequences that weigh a certain mass within a tolerance.
        /// </summary>
        public IEnumerable<IntRange> Slide(ICandidateProteoform proteoform, double precursorMass, Tolerance precursorTolerance, MassType precursorMassType, ICoreInformationProvider coreInformationProvider)
        {
            // Ranges are inclusive start and end residue indices; the list is empty when the whole
            // proteoform is lighter than the precursor's lower bound.
            IList<IntRange> validRanges = new List<IntRange>();
            var sequence = proteoform.Residues;

            var precursorAbsoluteTolerance = precursorTolerance.GetTolerance(precursorMass);

            // This check uses the full proteoform mass from ProteomicsUtilityExtended, while the
            // sweep below sums only residue masses plus water.
            if (ProteomicsUtilityExtended.GetProteoformMass(proteoform.Proteoform, coreInformationProvider).GetMass(precursorMassType) < precursorMass - precursorAbsoluteTolerance)
                return validRanges;

            // The window starts empty at the mass of one water; leftIndex is its inclusive start,
            // rightIndex its exclusive end, and leftPreviousIndex the last residue added, which is
            // the inclusive end reported at a hit.
            double currentMass = coreInformationProvider.GetWaterMass(precursorMassType);
            var span = sequence.Span;
            int leftIndex = 0;
            int leftPreviousIndex = 0;
            int rightIndex = leftIndex;
            int sequenceLength = sequence.Length;
            while (leftIndex <= sequenceLength && rightIndex <= sequenceLength)
            {
                // Example with residues 100, 50, 80, water 18, precursor 168 and tolerance 1:
                // adding 100 then 50 gives 168, a hit recorded as range 0..1; extending to 248 is
                // too heavy; dropping 100 and adding 80 gives 148, still light with no residues
                // left, so the loop ends with one range.
                double remainingMass = precursorMass - currentMass;
                if (remainingMass > precursorAbsoluteTolerance)
                {
                    // Once the window is too light and the right bound is at the end, dropping
                    // residues can only make it lighter, so the sweep stops.
                    if (rightIndex == sequenceLength)
                        break;

                    currentMass += span[rightIndex].GetMass(precursorMassType);
                    leftPreviousIndex = rightIndex;
                    rightIndex++;
                }
                else if (remainingMass < -precursorAbsoluteTolerance)
                {
                    if (leftIndex == sequenceLength)
                        break;

                    currentMass -= span[leftIndex].GetMass(precursorMassType);
                    leftIndex++;
                }
                else
                {
                    // The hit is skipped only when it spans the whole sequence, with left at 0 and
                    // right at the end.
                    if (leftIndex > 0 || rightIndex < sequenceLength)
                        validRanges.Add(new IntRange(leftIndex, leftPreviousIndex));

                    if (leftIndex == sequenceLength)
                        break;

                    double tempMass = currentMass;
                    int tempLeftPrevious = rightIndex;
                    // Masses only grow as residues are added, so each longer window already clears
                    // the lower bound; only the upper bound, precursor plus tolerance, is checked
                    // here.
                    for (int r = rightIndex; r < sequenceLength; r++)
                    {
                        tempMass += span[r].GetMass(precursorMassType);
                        tempLeftPrevious = r;
                        if (precursorMass - tempMass >= -precursorAbsoluteTolerance)
                        {
                            if (leftIndex > 0 || r + 1 < sequenceLength)
                                validRanges.Add(new IntRange(leftIndex, tempLeftPrevious));
                        }
                    }

                    currentMass -= span[leftIndex].GetMass(precursorMassType);
                    leftIndex++;
                }
            }
            return validRanges;
        }

        /// <summary>
        /// Pairs a theoretical sub-candidate with the observed precursor it matched, plus the
        /// window's inclusive start and end residue indices.
        /// </summary>
        public struct SlidingReferencePair<TTheo, TObs>
        {
            public SlidingReferencePair(TTheo theoretical, TObs observation, int leftIndex, int rightIndex)
            {
                this.Theoretical = theoretical;
                this.Observation = observation;
                this.LeftIndex = leftIndex;
                this.RightIndex = rightIndex;
            }
            public TTheo Theoretical { get; }
            public TObs Observation { get; }
            public int LeftIndex { get; }
            public int RightIndex { get; }
        }

        /// <summary>
        /// Each precursor gets its own sweep, so one window matching two precursors appears twice,
        /// once per precursor. Throws ArgumentNullException for null and InvalidOperationException
        /// for empty precursors.
        /// </summary>
        public IEnumerable<SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>> Slide(ICandidateProteoform candidate, IInferredNeutralMass[] precursors, ITolerance tolerance, MassType precursorMassType, ICoreInformationProvider infoProvider)
        {
            if (precursors == null)
                throw new ArgumentNullException(nameof(precursors));

            if (precursors.Length == 0)
                throw new InvalidOperationException("Must have at least 1 precursor to slide.");

            var overlappingCandidates = new List<SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>>();

            var sequence = candidate.Residues;

            // Mass from the amino acids of the full sequence, used to skip precursors no window
            // can reach.
            var maxMass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(sequence, infoProvider).GetMass(precursorMassType);

            // Both masses of each residue are cached once so every precursor's sweep can keep
            // monoisotopic and average sums in step and hand both to SubCandidateProteoform.
            var spanMonoMasses = new double[sequence.Length];
            var spanAvgMasses = new double[sequence.Length];

            var span = sequence.Span;

            for (int i = 0; i < sequence.Length; i++)
            {
                spanMonoMasses[i] = span[i].GetMass(MassType.Monoisotopic);
                spanAvgMasses[i] = span[i].GetMass(MassType.Average);
            }

            for (int j = 0; j < precursors.Length; j++)
            {
                var precursorMass = precursors[j].Mass;
                var precursorAbsoluteTolerance = tolerance.GetTolerance(precursorMass);

                // This precursor is too big to be observed in this sequence
                if (maxMass < precursorMass - precursorAbsoluteTolerance)
                    continue;

                double startingMonoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
                double startingAvgMass = infoProvider.GetWaterMass(MassType.Average);

                // Unlike the single-mass Slide, the window starts holding residue 0, so
                // rightIndex, the exclusive end, begins at 1.
                int leftIndex = 0;
                int rightIndex = leftIndex + 1;
                int sequenceLength = sequence.Length;

                startingMonoMass += spanMonoMasses[leftIndex];
                startingAvgMass += spanAvgMasses[leftIndex];
                while (leftIndex <= sequenceLength && rightIndex <= sequenceLength)
                {
                    // Only the sum matching precursorMassType is compared; the other is carried
                    // along for the MassPair.
                    double currentMass = precursorMassType == MassType.Monoisotopic ? startingMonoMass : startingAvgMass;

                    var remainingMass = precursorMass - currentMass;

                    // If the window holds no residue (i.e., the right bound is not past the left bound), we must move the right bound up.
                    if (remainingMass > precursorAbsoluteTolerance || rightIndex <= leftIndex)
                    {
                        if (rightIndex == sequenceLength)
                            break;

                        startingMonoMass += spanMonoMasses[rightIndex];
                        startingAvgMass += spanAvgMasses[rightIndex];
                        rightIndex++;
                    }
                    else if (remainingMass < -precursorAbsoluteTolerance)
                    {
                        if (leftIndex == sequenceLength)
                            break;

                        startingMonoMass -= spanMonoMasses[leftIndex];
                        startingAvgMass -= spanAvgMasses[leftIndex];

                        leftIndex++;
                    }
                    else
                    {
                        // The reported end is rightIndex - 1 since rightIndex is exclusive; the
                        // whole sequence, left 0 and right at the end, is skipped.
                        if (leftIndex > 0 || rightIndex < sequenceLength)
                        {
                            var candidateSubSequence = new SubCandidateProteoform(candidate, leftIndex, rightIndex - 1, new MassPair(startingMonoMass, startingAvgMass));
                            overlappingCandidates.Add(new SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>(candidateSubSequence, precursors[j], leftIndex, rightIndex - 1));
                        }

                        if (leftIndex == sequenceLength)
                            break;

                        var tempMonoMass = startingMonoMass;
                        var tempAvgMass = startingAvgMass;
                        // Each step adds residue i - 1 and tests window leftIndex..i-1 against the
                        // upper bound only; with leftIndex 0 the full-length window, at i equal to
                        // the length, is excluded.
                        for (int i = rightIndex + 1; i <= sequenceLength; i++)
                        {
                            tempMonoMass += spanMonoMasses[i - 1];
                            tempAvgMass += spanAvgMasses[i - 1];

                            double proteoformMass = precursorMassType == MassType.Monoisotopic ? tempMonoMass : tempAvgMass;

                            if (precursorMass - proteoformMass >= -precursorAbsoluteTolerance)
                            {
                                if (leftIndex > 0 || i < sequenceLength)
                                {
                                    var candidateSubSequence = new SubCandidateProteoform(candidate, leftIndex, i - 1, new MassPair(tempMonoMass, tempAvgMass));
                                    overlappingCandidates.Add(new SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>(candidateSubSequence, precursors[j], leftIndex, i - 1));
                                }
                            }
                        }

                        startingMonoMass -= spanMonoMasses[leftIndex];
                        startingAvgMass -= spanAvgMasses[leftIndex];
                        leftIndex++;
                    }
                }
            }
            return overlappingCandidates;
        }
    }
}
