/*
 * Shrinks the per-element isotope tables of an ElementList chain before an isotope pattern is
 * built. A table is copied into PatternPoint arrays, sorted by mass and collapsed into
 * abundance-weighted points within a mass window scaled from the tolerance at monoMass. It is then
 * resorted by abundance and written back by ReplaceIsotopes. Whole elements are also folded into a
 * neighbour by convolving their tables (MergeIsotopes1, MergeIsotopesWithSmaller) or by binning
 * (MergeIsotopes2), then unlinked through Next. Each merge cutoff is raised by the largest
 * abundances of the elements left out, and both public methods return a long estimate of the
 * remaining ion combinations.
 */
using System;
using System.Collections.Concurrent;

namespace ThermoFisher.CommonCore.Element
{
    internal class IsotopeCompactor
    {
        /// <summary>
        /// Passed only to the PatternPoint sort calls; it has no other effect in this class.
        /// </summary>
        private readonly bool _mayUseThreads;

        public IsotopeCompactor(bool mayUseThreads)
        {
            _mayUseThreads = mayUseThreads;
        }

        // Compacts isotope list for closely spaced o-16, h1, and c-12
        // Index into table of the primary isotope of those elements.
        //   -1 indicates that primary isotope was not found.
        public long CompactCloseElementMasses(ElementList list, long maxIonCombinations,
                                              double massTolerance, double monoMass, double cutoff)
        {
            // Works on an array copy of the chain so elements can be addressed by index. A C, H,
            // N, O or S position below stays -1 unless that element has a one-letter mnemonic, the
            // expected isotope count (two for C, H and N, more than two for O and S) and at least
            // three allocated table entries.
            ElementList[] elementArray = list.ToArray();
            int cIndex = -1;
            int hIndex = -1;
            int nIndex = -1;
            int oIndex = -1;
            int sIndex = -1;
            for (int j = 0; j < elementArray.Length; j++)
            {
                ElementList item = elementArray[j];
                int takenIsotopes = item._tableElementsAllocated;
                // Elements with a single isotope or a single table entry have nothing to compact
                // or merge and are skipped.
                if (takenIsotopes > 1 && item._numberOfIsotopes > 1)
                {
                    char isobase = item.IsotopeMnemonic[0];
                    bool unnumbered = item.IsotopeMnemonic.Length == 1;
                    // Two-isotope elements are only located here and their tables are not
                    // compacted; the mass-window collapse below runs only for elements with three
                    // or more isotopes.
                    if (item._numberOfIsotopes == 2)
                    {
                        if (unnumbered)
                        {
                            if (isobase == 'C')
                            {
                                if (takenIsotopes >= 3)
                                    cIndex = j;
                            }

                            else if (isobase == 'H')
                            {
                                if (takenIsotopes >= 3)
                                    hIndex = j;
                            }
                            else if (isobase == 'N')
                            {
                                if (takenIsotopes >= 3)
                                    nIndex = j;
                            }
                        }
                    }

                    else
                    {
                        if (unnumbered)
                        {
                            if (isobase == 'O')
                            {
                                if (takenIsotopes >= 3)
                                    oIndex = j;
                            }
                            else
                                // Sulfur handled here to spare additional identical code
                                // (=> elements with 3 or more isotopes, first isotope)
                                if (isobase == 'S')
                                {
                                    if (takenIsotopes >= 3)
                                        sIndex = j;
                                }
                        }

                        // Compact set of masses within the tolerance
                        PatternPoint[] points = ExtractIsotopes(item);
                        PatternPoint.SortInMassOrder(points, _mayUseThreads);
                        // The tolerance is scaled from monoMass to this element's lightest mass;
                        // for example a tolerance of 0.01 at monoMass 500 becomes 0.0004 for a
                        // table starting at mass 20.
                        double max = massTolerance * points[0].Mass / monoMass;

                        int slots = points.Length;
                        // simple collapse
                        int two = CompactMasses(max, points, slots, cutoff);

                        // The table is replaced only when collapsing removed entries; the
                        // surviving prefix is resorted by abundance before it is written back.
                        if (two < slots)
                        {
                            PatternPoint.SortInAbundanceOrder(points, 0, two);
                            double axis = ReplaceIsotopes(item, points, two);

                            // The combination estimate shrinks less than the table did: with a
                            // replace ratio of 0.5 the factor is (0.5*2+1)/3, so a limit of 900
                            // becomes 600.
                            if (axis < 1)
                            {
                                maxIonCombinations = (long)(maxIonCombinations * ((axis * 2 + 1) / 3));
                            }
                        }
                    }
                }
            }

            // The element merges need hydrogen and carbon both present and at least four elements
            // in the chain; nitrogen into carbon, and then oxygen into sulfur, are merged only
            // inside this branch.
            if (hIndex >= 0 && cIndex >= 0 && elementArray.Length >= 4)
            {

                // Hydrogen's table is convolved into carbon's, so afterwards carbon's entries
                // stand for the C plus H combinations.
                MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, cIndex, hIndex);
                // The hydrogen isotopes are merged into carbon, so the hydrogen entry is removed
                if (hIndex == 0)
                {
                    // A head element has no predecessor whose Next could skip it, so the head
                    // object keeps its place and takes the next element's contents and link. The
                    // array then shifts left by one and every recorded index drops by one; an
                    // index of -1 becomes -2 and stays negative.
                    elementArray[0].CopyFrom(elementArray[1]);
                    elementArray[0].Next = elementArray[1].Next;
                    // copy over our hydrogen spot with the next element
                    Array.Copy(elementArray, 2, elementArray, 1, elementArray.Length - 2);
                    // shift the rest down 1
                    nIndex--;
                    cIndex--;
                    oIndex--;
                    sIndex--;
                }
                else
                {

                    // fix up chain, copy up rest
                    elementArray[hIndex - 1].Next = elementArray[hIndex].Next;
                    // The array is shifted left over the removed slot, and a recorded index whose
                    // element moves is decreased so it still names the same element.
                    for (int j = hIndex; j < elementArray.Length - 1; j++)
                    {
                        int k = j + 1;

                        // Fix indeces of special elements as we shift
                        if (k == nIndex)
                            nIndex--;

                        if (k == cIndex)
                            cIndex--;

                        if (k == oIndex)
                            oIndex--;

                        if (k == sIndex)
                            sIndex--;

                        elementArray[j] = elementArray[k];
                    }

                }

                // Nitrogen is folded into carbon and unlinked the same way as hydrogen, using the
                // indices already adjusted for hydrogen's removal.
                if (nIndex >= 0)
                {
                    MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, cIndex, nIndex);
                    if (nIndex == 0)
                    {
                        elementArray[0].CopyFrom(elementArray[1]);
                        elementArray[0].Next = elementArray[1].Next;
                        // copy over our nitrogen spot with the next element
                        Array.Copy(elementArray, 2, elementArray, 1, elementArray.Length - 2);
                        // shift the rest down 1
                        cIndex--;
                        oIndex--;
                        sIndex--;
                    }
                    else
                    {
                        // fix up chain, copy up rest
                        elementArray[nIndex - 1].Next = elementArray[nIndex].Next;
                        for (int j = nIndex; j < elementArray.Length - 1; j++)
                        {
                            int k = j + 1;

                            // Fix indeces of special elements as we shift
                            if (k == cIndex)
                                cIndex--;

                            if (k == oIndex)
                                oIndex--;

                            if (k == sIndex)
                                sIndex--;

                            elementArray[j] = elementArray[k];
                        }

                    }

                    // Oxygen is merged into sulfur and only unlinked through Next; the array is
                    // not shifted because no index is read afterwards.
                    if (oIndex >= 0 && sIndex >= 0)
                    {
                        MergeIsotopes(massTolerance, monoMass, cutoff, elementArray, sIndex, oIndex);
                        if (oIndex == 0)
                        {
                            elementArray[0].CopyFrom(elementArray[1]);
                            elementArray[0].Next = elementArray[1].Next;
                        }
                        else
                        {
                            elementArray[oIndex - 1].Next = elementArray[oIndex].Next;
                        }
                    }
                }
            }
            // The input limit comes back reduced once for each compacted element whose table
            // shrank.
            return maxIonCombinations;
        }


        /// <summary>
        /// Estimates the ion count as the product of each element's table size after
        /// CompactSmallPeaks, so tables compacting to 3, 2 and 4 points give 24. It then folds the
        /// chain from its tail into the first element, one neighbour at a time.
        /// </summary>
        public long MergeSmallPeaks(ElementList list, double massTolerance, double monoMass,
                                    double cutoff, double ratio)
        {
            // We want to provide information that is correlated with the number
            // of possibilities that post pruning will exist, so we extract that as part of our account
            long ionsProduced = 1L;
            ElementList[] elementArray = list.ToArray();
            // Merge and compact distinct ratios close together
            foreach (ElementList item in elementArray)
            {
                // These compacted points feed only the count; the element's own tables are not
                // changed by this loop.
                PatternPoint[] points = ExtractIsotopes(item);
                PatternPoint.SortInMassOrder(points, _mayUseThreads);
                double fraction = massTolerance * points[0].Mass / monoMass;

                int two = CompactSmallPeaks(fraction, points, points.Length, cutoff, ratio);
                ionsProduced *= two;
            }

            // Each pass merges element index into element index-1 and clears that element's Next.
            // The chain seen from the head therefore ends at the element just merged, which the
            // next pass excludes as mergeElement.
            for (int index = elementArray.Length - 1; index > 0; index--)
            {
                ElementList currentElement = elementArray[index - 1];
                ElementList mergeElement = elementArray[index];

                // The product covers only the other elements still linked ahead of this pair. A
                // pair at or below cutoff divided by it cannot reach cutoff even with the largest
                // (last) entry of every other element, so it can be dropped; for example cutoff
                // 1e-6 over a product of 0.5 gives 2e-6.
                double distanceBetween = FindLargestNotIncluding(elementArray[0], currentElement, mergeElement);
                double probabilityRatio = cutoff / distanceBetween;

                // Merging two large sets into a smaller set may hide
                // the fact that we are actually generating several billions
                if (currentElement._tableElementsAllocated * mergeElement._tableElementsAllocated
                    >= 20000000)
                {
                    // We are done then.
                    break;
                }

                // Reached only while the two table sizes multiply to less than 20,000,000; the
                // first pair at or above that ends the loop, leaving it and everything nearer the
                // head unmerged.
                MergeIsotopesWithSmaller(massTolerance, monoMass, probabilityRatio, currentElement, mergeElement, ratio);
                // The merged element's isotopes now live in currentElement's table, so cutting
                // Next drops it from the chain.
                currentElement.Next = null;
            }

            return ionsProduced;
        }

        /// <summary>
        /// Multiplies the last table entry of every element in the chain except current; a chain
        /// holding only current gives 1.
        /// </summary>
        internal static double FindLargestNotIncluding(ElementList list, ElementList current)
        {
            double probability = 1d;
            for (; list != null; list = list.Next)
            {
                if (list != current)
                {
                    probability *= list._abundances[list._tableElementsAllocated - 1];
                }
            }
            return probability;
        }

        /// <summary>
        /// Walks mass-sorted points and merges each run lying below the run's first mass plus
        /// massTolerance into one abundance-weighted point, written back from the front of the same
        /// array. A run whose summed abundance is at or below cutoff is dropped. Each run consumes
        /// at least one point, so the write slot never overtakes an unread point. With tolerance
        /// 0.005, 12.000 (0.9) and 12.001 (0.1) give 12.0001 with abundance 1.0.
        /// </summary>
        private static int CompactMasses(double massTolerance, PatternPoint[] points, int isoptopes, double cutoff)
        {
            int newLength = 0;
            for (int i = 0; i < isoptopes;/**/)
            {
                // Collect sets of masses within given range
                int start = i++;
                // The window is anchored at the run's first mass, not at the last merged one, so a
                // run never spans more than massTolerance.
                double limit = points[i - 1].Mass + massTolerance;
                PatternPoint compactMass = points[start];

                double weightedMass = compactMass.Mass * compactMass.Abundance;
                double abundance = compactMass.Abundance;

                while (i < isoptopes && points[i].Mass < limit)
                {
                    PatternPoint profilePeak = points[i++];
                    abundance += profilePeak.Abundance;
                    weightedMass += (profilePeak.Mass * profilePeak.Abundance);
                }

                if (abundance > cutoff)
                {
                    points[newLength++] = new PatternPoint { Mass = weightedMass / abundance, Abundance = abundance };
                }
            }

            // Leaving the unused tail in place.
            return newLength;
        }

        /// <summary>
        /// The same in-place collapse as CompactMasses, but a point inside the window joins the run
        /// only while the abundance test below holds. When the test fails, the run ends and that
        /// point starts the next one.
        /// </summary>
        private static int CompactSmallPeaks(double massTolerance, PatternPoint[] points, int isoptopes, double cutoff,
                                             double ratio = 10.0)
        {
            int newLength = 0;
            for (int i = 0; i < isoptopes;/**/)
            {
                // Collect sets of masses within given range
                // and a given probability ratio.
                int storeLocation = i++;
                double limit = points[i - 1].Mass + massTolerance;
                PatternPoint compactMass = points[storeLocation];
                double weightedMass = compactMass.Mass * compactMass.Abundance;
                double abundance = compactMass.Abundance;

                while (i < isoptopes && points[i].Mass < limit)
                {
                    double check = points[i].Abundance;
                    // For ratio 1 or more this means the point is below ratio times the run's
                    // abundance so far. With ratio 10 and a run abundance of 0.02, a neighbour of
                    // 0.15 joins (0.015 < 0.02), while 0.3 stops the run (0.3 is not below 0.002
                    // and 0.03 is not below 0.02).
                    if ((check < (abundance / ratio)) || ((check / ratio) < abundance))
                    {
                        PatternPoint profilePeak = points[i++];
                        abundance += profilePeak.Abundance;
                        weightedMass += (profilePeak.Mass * profilePeak.Abundance);
                    }
                    else
                        break;
                }

                if (abundance > cutoff)
                {
                    points[newLength++] = new PatternPoint { Mass = weightedMass / abundance, Abundance = abundance };
                }
            }

            // Will discard unused tail. 
            return newLength;
        }

        /// <summary>
        /// Forms every pair of one isotope from each table whose abundance product exceeds cutoff,
        /// adding the two masses. A non-threaded IsotopeCounter first counts the qualifying pairs,
        /// capped at the product of the table sizes, to size the result array.
        /// </summary>
        private static Tuple<PatternPoint[], int> ConvoluteTables(ElementList set1, ElementList set2, double cutoff)
        {
            int set1length = set1._tableElementsAllocated;
            int set2length = set2._tableElementsAllocated;

            // New ElementList objects carry the two-element chain, so the counter can walk it
            // without changing the Next links of set1 and set2.
            ElementList iSet1 = new ElementList(set1);
            ElementList iSet2 = new ElementList(set2);
            iSet1.Next = iSet2;
            iSet2.Next = null;
            IsotopeCounter rp = new IsotopeCounter(false);

            PatternPoint[] results = new PatternPoint[(int)rp.GetIsotopeCount(iSet1, cutoff, set1length * set2length)];
            int resultsFilled = 0;

            // big loop
            for (int index = set1length - 1; index >= 0; index--)
            {
                double mass1 = set1._masses[index];
                double abundance1 = set1._abundances[index];

                // Both tables are walked from their last, largest entries, which the break relies
                // on: once a product falls to cutoff, the smaller entries of set2 can only give
                // smaller products for this set1 entry.
                for (int jndex = set2length - 1; jndex >= 0; jndex--)
                {
                    double abundance = abundance1 * set2._abundances[jndex];

                    if (abundance > cutoff)
                    {
                        results[resultsFilled].Mass = (mass1 + set2._masses[jndex]);
                        results[resultsFilled++].Abundance = abundance;
                    }
                    else
                        break;
                }
            }

            return new Tuple<PatternPoint[], int>(results, resultsFilled);
        }

        /// <summary>
        /// Copies the allocated prefix of the mass and abundance tables into PatternPoint values,
        /// so sorting or compacting the result leaves the element's tables as they are.
        /// </summary>
        private static PatternPoint[] ExtractIsotopes(ElementList list)
        {
            PatternPoint[] points;
            // Extract the set to a more tightly packed representation 
            int s = list._tableElementsAllocated;
            double[] m = list._masses;
            double[] a = list._abundances;
            points = new PatternPoint[s];
            for (int z = 0; z < s; z++)
            {
                points[z].Mass = m[z];
                points[z].Abundance = a[z];
            }

            return points;
        }

        /// <summary>
        /// Collects the non-zero bins of a PatternBinner into an array sized by BinsFilled. Bins
        /// are checked in blocks of 50 with one flag per block, and only blocks whose flag is true
        /// are scanned. Each non-zero bin yields its mass entry divided by its intensity as the
        /// mass and its intensity as the abundance.
        /// </summary>
        private static void ExtractPatternFromBins(PatternBinner binner, out PatternPoint[] pointsList,
                                                   out int resultsFilled)
        {
            pointsList = new PatternPoint[binner.BinsFilled];
            resultsFilled = 0;

            FlaggedDataBuffer bins = binner.Bins;
            bool[] binEmpty = bins.BufferGroup;
            ProfileBuffer pattern = bins.Buffer;
            double[] myMass = pattern.MassArray;
            double[] myInten = pattern.IntensityArray;
            long ttlBins = bins.Length;

            for (int i = 0, j = 0; i < ttlBins; i += 50, j++)
            {
                if (binEmpty[j])
                {
                    // The final block may hold fewer than 50 bins, so its end is clamped to the
                    // bin count.
                    int endOfBlock = Math.Min((int)ttlBins, i + 50);
                    for (int k = i; k < endOfBlock; k++)
                    {
                        if (myInten[k] != 0)
                        {
                            pointsList[resultsFilled].Abundance = myInten[k];
                            pointsList[resultsFilled++].Mass = myMass[k] / myInten[k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges large tables by binning instead of listing every pair. Each save isotope passes
        /// its mass and abundance, with the merge table, to AddIsotopesLinear, and the filled bins
        /// become the new save table, sorted by abundance.
        /// </summary>
        private static void MergeIsotopes2(double massTolerance, double monoMass, double cutoff, ElementList saveItem,
                                           ElementList mergeItem)
        {
            var saveMinMax = ElementList.FindMinMax(saveItem._masses, saveItem._tableElementsAllocated);
            var mergeMinMax = ElementList.FindMinMax(mergeItem._masses, mergeItem._tableElementsAllocated);
            double loA = saveMinMax.Item1 + mergeMinMax.Item1;
            double hiA = saveMinMax.Item2 + mergeMinMax.Item2;
            double ball = (loA + hiA) / 2;
            // The bin width is the tolerance scaled to the midpoint of the summed mass range. For
            // a summed range of 100 to 110, tolerance 0.01 and monoMass 500, the window is 0.0021,
            // the start 99.9958, and (110.0042 - 99.9958) / 0.0021 truncates to 4765 bins.
            double window = massTolerance * ball / monoMass;

            // Two windows of margin are kept on each side, with the start held at or above zero.
            double startValue = Math.Max(0, loA - 2 * window);
            int bins = (int)((hiA + 2 * window - startValue) / window);
            PatternBinner prof = new PatternBinner { BinDivisions = 1, ExponentialScan = false };
            prof.Initialize(window, startValue);
            prof.CreateOutputBins(bins, false);

            double[] abund = saveItem._abundances;
            double[] masses = saveItem._masses;

            for (int i = 0; i < saveItem._tableElementsAllocated; i++)
            {
                // Dividing cutoff by this isotope's abundance means a merge-table abundance above
                // the passed threshold corresponds to a product above cutoff.
                prof.AddIsotopesLinear(mergeItem, abund[i], masses[i], cutoff / abund[i]);
            }

            PatternPoint[] results;
            int filled;
            ExtractPatternFromBins(prof, out results, out filled);
            PatternPoint.SortInAbundanceOrder(results, 0, filled);
            ReplaceIsotopes(saveItem, results, filled);
        }

        // Following modification of the destination: updating counts, caching arrays
        private static double ReplaceIsotopes(ElementList list, PatternPoint[] results, int resultsFilled)
        {

            // Existing arrays are reused when large enough; they are replaced when too short or
            // when SharedData is set, so arrays marked shared are not written over.
            if (list._masses.Length < resultsFilled || list.SharedData)
            {
                list._masses = new double[resultsFilled];
                list._abundances = new double[resultsFilled];
            }

            double[] targetMasses = list._masses;
            double[] targetAbundances = list._abundances;
            int index = 0;
            // Five entries are copied per pass while at least five remain, and the second loop
            // copies the rest, so any count from zero up is handled.
            while (index < resultsFilled - 4)
            {
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
            }

            while (index < resultsFilled)
            {
                targetMasses[index] = results[index].Mass;
                targetAbundances[index] = results[index++].Abundance;
            }

            // The ratio is taken before the allocated count is updated, so it compares the new
            // size with the old one; 40 entries reduced to 10 give 0.25.
            double replaceRatio = (double)resultsFilled / list._tableElementsAllocated;

            list._tableElementsAllocated = resultsFilled;
            return replaceRatio;
        }

        /// <summary>
        /// Multiplies the last table entry of every chained element other than first and second;
        /// MergeIsotopes and MergeSmallPeaks divide their cutoff by it.
        /// </summary>
        private double FindLargestNotIncluding(ElementList list, ElementList first, ElementList second)
        {
            double probability = 1d;
            for (; list != null; list = list.Next)
            {
                if (list != first && list != second)
                {
                    probability *= list._abundances[list._tableElementsAllocated - 1];
                }
            }
            return probability;
        }

        /// <summary>
        /// Chooses the merge by table size: 300 by 500 entries (150,000) stays under 200,000 and
        /// uses the pair list of MergeIsotopes1, while 500 by 500 (250,000) goes to the binning of
        /// MergeIsotopes2. Both receive the cutoff already divided by what the other elements can
        /// contribute.
        /// </summary>
        private void MergeIsotopes(double massTolerance, double monoMass, double cutoff, ElementList[] elementArray,
                                   int saveIndex, int mergeIndex)
        {
            ElementList currentElement = elementArray[saveIndex];
            ElementList mergeElement = elementArray[mergeIndex];
            double distanceBetween = FindLargestNotIncluding(elementArray[0], currentElement, mergeElement);
            double probabilityRatio = cutoff / distanceBetween;

            if (currentElement._tableElementsAllocated * mergeElement._tableElementsAllocated < 200000)
            {
                MergeIsotopes1(massTolerance, monoMass, probabilityRatio, currentElement, mergeElement);
            }
            else
            {
                MergeIsotopes2(massTolerance, monoMass, probabilityRatio, currentElement, mergeElement);
            }
        }

        // Simple convolution helper
        private void MergeIsotopes1(double massTolerance, double monoMass, double cutoff, ElementList saveItem, ElementList mergeItem)
        {
            // Lists all pairs above cutoff and sorts them by mass to collapse near-equal masses,
            // with the tolerance scaled at the lightest result. It then resorts them by abundance
            // before writing them into saveItem.
            Tuple<PatternPoint[], int> convolution = ConvoluteTables(saveItem, mergeItem, cutoff);
            PatternPoint[] results = convolution.Item1;
            int resultsFilled = convolution.Item2;

            PatternPoint.SortInMassOrder(results, 0, resultsFilled, _mayUseThreads);
            int distinctElements = CompactMasses(massTolerance * results[0].Mass / monoMass, results, resultsFilled, cutoff);
            PatternPoint.SortInAbundanceOrder(results, 0, distinctElements);
            ReplaceIsotopes(saveItem, results, distinctElements);
        }


        // Convolution helper
        private void MergeIsotopesWithSmaller(double massTolerance, double monoMass, double cutoff, ElementList saveItem,
                                              ElementList mergeItem, double ratio)
        {
            // The same sequence as MergeIsotopes1, except that CompactSmallPeaks with ratio
            // decides which nearby masses are combined.
            Tuple<PatternPoint[], int> convolution = ConvoluteTables(saveItem, mergeItem, cutoff);
            PatternPoint[] results = convolution.Item1;
            int resultsFilled = convolution.Item2;

            PatternPoint.SortInMassOrder(results, 0, resultsFilled, _mayUseThreads);
            int distinctElements = CompactSmallPeaks(massTolerance * results[0].Mass / monoMass, results, resultsFilled,
                                                     cutoff, ratio);
            PatternPoint.SortInAbundanceOrder(results, 0, distinctElements);
            ReplaceIsotopes(saveItem, results, distinctElements);
        }
    }
}
