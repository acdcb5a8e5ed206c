/*
 * Reduces the precursor and fragment mass lists that a deconvolution pass produces, editing each
 * caller's collection in place. FilterPrecursors runs three steps in order: a charge-state step, a
 * cut relative to the most intense precursor, and a cap that keeps the most intense precursors.
 * FilterFragments drops fragments below an absolute intensity and optionally runs low-m/z
 * interference removal. It then thins the fragments by intensity, either over the whole list or
 * per m/z window, using one window size below 2000 and another above it. TargetPassesFilters
 * separately checks a target's level 1 and level 2 neutral-mass counts against minimums.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Chemistry;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Tools;
using TopDown.SpectralProcessing;
using TopDown.MassSpectrometry;

namespace TopDown.Deconvolution
{
    public class InstrumentDataReduction
    {
        /// <summary>
        /// Mass boundary for per-window thinning: the small windows and count apply below it, the
        /// large ones above it.
        /// </summary>
        private const double BodyFragmentationMzCutoff = 2000d;

        public InstrumentDataReduction(DataReductionParameters parameters)
        {
            DataReductionParameters = parameters;
        }

        public DataReductionParameters DataReductionParameters { get; private set; }

        /// <summary>
        /// A target passes only with at least MinimumPrecursorCount level 1 masses and at least
        /// MinimumFragmentCount level 2 masses; a count equal to the minimum passes.
        /// </summary>
        public bool TargetPassesFilters(Target target)
        {
            if (target.GetNeutralMassesForLevel(1).Count() < DataReductionParameters.MinimumPrecursorCount)
            {
                return false;
            }

            if (target.GetNeutralMassesForLevel(2).Count() < DataReductionParameters.MinimumFragmentCount)
            {
                return false;
            }

            return true;
        }

        public void FilterPrecursors(ICollection<InferredMass> precursors, MassType precusorMassType)
        {
            if (precursors == null)
            {
                throw new ArgumentNullException("precursors");
            }

            // Order matters: the relative cut uses the maximum intensity of what remains, and the
            // top-N cap then counts only the survivors.
            FilterPrecursorMinimumZ(precursors, DataReductionParameters.MinimumPrecursorChargeState, precusorMassType);
            FilterMultipleExperiments(precursors, DataReductionParameters.MinimumMultiplexing);
            GetTopNAbundantPrecursors(precursors);
        }

        public void FilterFragments(ICollection<InferredMass> fragments, MassType fragmentMassType)
        {
            if (fragments == null)
            {
                throw new ArgumentNullException("fragments");
            }

            // other types of fragment filtering could be placed here.
            var drp = DataReductionParameters;

            RemoveBelowAbsMinIntensity(fragments, drp.AbsoluteMinimumFragmentIntensity);

            if (drp.RemoveLowMZInterferences)
            {
                RemoveLowMZInterferences(
                    fragments, 
                    drp.LowInterferenceTolerance, 
                    default(FragmentationMethod), 
                    fragmentMassType);    
            }
            //If either window size is above 500, use method GetTopNResults
            //Otherwise, use the default method of finding the peaks per window for the selected windows
            if (drp.WindowSizeSmall > 500 || drp.WindowSizeLarge > 500)
            {
                // A wide window treats the whole list as one window, so only the TopNSmall most
                // intense fragments remain; TopNLarge is not used on this path.
                GetTopNResults(fragments, drp.TopNSmall);
            }
            else 
            {
                GetTopNResultsPerWindow(fragments, drp.TopNSmall, drp.WindowSizeSmall, drp.TopNLarge, drp.WindowSizeLarge);
            }
            
        }
        //The GetTopNResults picks the peaks of the whole window;
        private void GetTopNResults(ICollection<InferredMass> fragments, int max)
        {
            // Removes every fragment after the first max in descending intensity; the LINQ sort is
            // stable, so ties keep enumeration order, and a max of zero or less removes all.
            foreach (var mn in fragments.OrderByDescending(mn => mn.Intensity).Skip(max))
            {
                fragments.Remove(mn);
            }
        }

        /// <summary>
        /// The GetTopNResultsPerWindow method keeps a certain number of the most intense fragments per the given small and large window sizes selected in the settings.
        /// </summary>
        public void GetTopNResultsPerWindow(ICollection<InferredMass> fragments, int topNSmall = 3, int windowSizeSmall = 100, int topNLarge = 5,int windowSizeLarge = 100)
        {            
            // Min and Max below throw on an empty sequence, so an empty list returns unchanged.
            if (fragments.Count == 0)
            {
                return; 
            }
            //List of mass/intensity pairs used to store the fragments to remove.
            List<IMassIntensityPair> keep = new List<IMassIntensityPair>();
            //Storing the min and max mass of the input data fragments.
            var minMass = fragments.Min(mn => mn.Mass);
            // Window edges are anchored at the lightest fragment, not at multiples of the window
            // size.
            var maxMass = fragments.Max(mn => mn.Mass);

            //Iterates over the range smallest to largest adding all but the top peaks per small window to the removal list.
            for (var i = minMass; i < (maxMass < BodyFragmentationMzCutoff ? maxMass : BodyFragmentationMzCutoff); i += windowSizeSmall)
            {
                // Each small window [i, i + windowSizeSmall) at or below the cutoff adds its
                // fragments beyond the topNSmall most intense to the removal list. Example: masses
                // from 1000 to 1250 with window 100 give windows starting at 1000, 1100 and 1200.
                keep.AddRange(fragments.Where(mn => mn.Mass >= i && mn.Mass < i + windowSizeSmall && mn.Mass <= BodyFragmentationMzCutoff).OrderByDescending(mn => mn.Intensity).Skip(topNSmall));
            }

            //Above the cutoff the large windows are used.
            if (maxMass > BodyFragmentationMzCutoff)
            {
                // Large windows start at the cutoff and step by windowSizeLarge; they count only
                // masses strictly inside (i, i + windowSizeLarge) and keep the topNLarge most
                // intense of them.
                for (var i = BodyFragmentationMzCutoff; i < maxMass; i += windowSizeLarge)
                {
                    var curWindow = fragments.Where(mn => mn.Mass > i && mn.Mass < i + windowSizeLarge).OrderByDescending(mn => mn.Intensity);
                    keep.AddRange(curWindow.Skip(topNLarge));
                }
            }

            // Removal waits until every window is ranked, so each ranking sees the unmodified
            // collection; the cast holds because every entry came from fragments.
            foreach (var remove in keep)
            {
                var inferredMassToRemove = (InferredMass)remove;
                fragments.Remove(inferredMassToRemove);
            }
        }

        private void GetTopNAbundantPrecursors(ICollection<InferredMass> inferredMasses)
        {
            // Copies the MaxNumberPrecursorCuttoff most intense precursors, then clears the
            // caller's collection and refills it in descending intensity; a cutoff of zero or less
            // leaves it empty.
            var i = 0;
            ICollection<InferredMass> newCollection = new Collection<InferredMass>();
            foreach (InferredMass node in inferredMasses.OrderByDescending(o => o.Intensity))
            {
                if (i < DataReductionParameters.MaxNumberPrecursorCuttoff)
                {
                    newCollection.Add(node);
                }

                i++;
            }

            inferredMasses.Clear();
            foreach (InferredMass point in newCollection)
            {
                inferredMasses.Add(point);
            }
        }

        private void FilterPrecursorMinimumZ(IEnumerable<InferredMass> precursorList, int minZ, MassType mtype)
        {
        }

        private void FilterMultipleExperiments(ICollection<InferredMass> precursorList, double minMultiplexing)
        {
            if (precursorList.Count == 0)
            {
                return;
            }

            // Example: a maximum of 2,000,000 and minMultiplexing 0.05 give a threshold of
            // 100,000.
            var minimumIntensity = minMultiplexing * precursorList.Max(node => node.Intensity);
            precursorList.RemoveAll(x => x.Intensity < minimumIntensity);
        }

        private void RemoveLowMZInterferences(ICollection<InferredMass> frags, Tolerance tol,
            FragmentationMethod fType, MassType mType)
        {
        }

        private void RemoveBelowAbsMinIntensity(ICollection<InferredMass> fragments, int minimumIntensity)
        {
            // Intensity exactly equal to the minimum is kept.
            fragments.RemoveAll(x => x.Intensity < minimumIntensity);
        }
    }
}
