/*
 * Expands observed fragments into shifted candidates, one per ion type and isotope offset. They
 * are kept in one sorted array plus N- and C-terminal arrays in the same order.
 * CreateFromFragments builds an instance. CreateNewWithDeltaMFragments returns a new instance
 * whose arrays interleave the existing candidates with copies moved down by deltaM. Derived
 * instances share the ion-type arrays and the original fragment list with their source.
 * GetShiftedFragments hands out the stored arrays themselves.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.MassSpectrometry;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDown.SpectralProcessing;


namespace TopDown.BasicSearch.NewSearchRunner
{
    public class TolerantShiftedFragments
    {
        //sorted by mass
        private TolerantShiftedFragment[] _shiftedFragments;

        //sorted by mass
        private TolerantShiftedFragment[] _nShiftedFragments;

        //sorted by mass
        private TolerantShiftedFragment[] _cShiftedFragments;

        /// <summary>
        /// Every ion type passed to CreateFromFragments, in input order, including any whose
        /// terminus is neither N nor C.
        /// </summary>
        private IIonType[] _ionTypes;

        /// <summary>
        /// The ion types from _ionTypes whose terminus is N, in the same order; the next field
        /// holds those whose terminus is C.
        /// </summary>
        private IIonType[] _nTerminalIonTypes;

        private IIonType[] _cTerminalIonTypes;

        /// <summary>
        /// The input fragments in enumeration order, before expansion into candidates.
        /// </summary>
        private IList<IInferredNeutralMass> _originalFragments;

        /// <summary>
        /// Private, so instances come only from the two static and instance factory methods, which
        /// pass arrays already ordered.
        /// </summary>
        private TolerantShiftedFragments(
            TolerantShiftedFragment[] shiftedFragments,
            TolerantShiftedFragment[] nShiftedFragments,
            TolerantShiftedFragment[] cShiftedFragments,
            IIonType[] ionTypes,
            IIonType[] nTerminalIonTypes,
            IIonType[] cTerminalIonTypes,
            IList<IInferredNeutralMass> originalFragments)
        {
            _shiftedFragments = shiftedFragments;
            _nShiftedFragments = nShiftedFragments;
            _cShiftedFragments = cShiftedFragments;
            _ionTypes = ionTypes;
            _nTerminalIonTypes = nTerminalIonTypes;
            _cTerminalIonTypes = cTerminalIonTypes;
            _originalFragments = originalFragments;
        }

        public IList<IInferredNeutralMass> OriginalFragments => _originalFragments;

        public IIonType[] Iontypes => _ionTypes;

        public IIonType[] NTerminalIonTypes => _nTerminalIonTypes;
        public IIonType[] CTerminalIonTypes => _cTerminalIonTypes;

        public TolerantShiftedFragment[] GetShiftedFragments()
        {
            return _shiftedFragments;
        }

        public TolerantShiftedFragment[] GetShiftedFragments(Terminus terminus)
        {
            // Any terminus other than N yields the C-terminal array.
            return terminus == Terminus.N ? _nShiftedFragments : _cShiftedFragments;
        }

        public static TolerantShiftedFragments CreateFromFragments(ICoreInformationProvider standardInformationProvider, IEnumerable<IInferredNeutralMass> fragments, IIonType[] ionTypes,
            MassType massType, int maxIsotopeShifts, Tolerance fragmentTolerance)
        {
            // Produces fragments × ion types × (2·maxIsotopeShifts + 1) candidates, all with
            // deltaM 0; for example, 3 fragments, 2 ion types and maxIsotopeShifts 1 give 18.
            var shiftedFragmentsList = new List<TolerantShiftedFragment>();
            var fragmentsList = new List<IInferredNeutralMass>();
            // The input is enumerated once and copied into fragmentsList, so a lazy sequence is
            // not re-run.
            foreach (var fragment in fragments)
            {
                fragmentsList.Add(fragment);
                for (int i = 0; i < ionTypes.Length; i++)
                {
                    var ionType = ionTypes[i];
                    for (int isotopeOffset = -maxIsotopeShifts; isotopeOffset <= maxIsotopeShifts; isotopeOffset++)
                    {
                        var ionTypeMass = ionType.GetMass(massType);
                        // With an ion mass of 1.0, isotope difference d and offset -1, the shift
                        // is 1.0 - d, and the shifted mass is fragment.Mass - 1.0 + d.
                        var shift = ionTypeMass + isotopeOffset * standardInformationProvider.GetIsotopeDifferenceMass();
                        var matchWindow = fragmentTolerance.MassRangeFromObservedMass(fragment.Mass);
                        // The window is taken around the observed mass and then moved by the same
                        // shift, so it brackets fragment.Mass - shift.
                        matchWindow = new Range(matchWindow.Min - shift, matchWindow.Max - shift);
                        shiftedFragmentsList.Add(new TolerantShiftedFragment(fragment.Mass - shift, fragment, ionType, isotopeOffset, 0, fragmentTolerance, matchWindow));
                    }
                }
            }
            var nTerminalIonRoles = new List<IIonType>();
            var cTerminalIonRoles = new List<IIonType>();
            for (int i = 0; i < ionTypes.Length; i++)
            {
                var ionType = ionTypes[i];
                // Ion types with any other terminus join neither list.
                switch (ionType.Terminus)
                {
                    case Terminus.N:
                        nTerminalIonRoles.Add(ionType);
                        break;
                    case Terminus.C:
                        cTerminalIonRoles.Add(ionType);
                        break;
                }
            }

            var nTerminalIonTypes = nTerminalIonRoles.ToArray();
            var cTerminalIonTypes = cTerminalIonRoles.ToArray();

            // The sort key is the window's lower bound. The terminus arrays are filtered from the
            // sorted array, so they keep its order.
            var sortedShiftedFragments = shiftedFragmentsList.OrderBy(s => s.MatchWindow.Min).ToArray();

            var nShiftedFragments = sortedShiftedFragments.Where(f => f.IonType.Terminus == Terminus.N).ToArray();
            var cShiftedFragments = sortedShiftedFragments.Where(f => f.IonType.Terminus == Terminus.C).ToArray();
            return new TolerantShiftedFragments(sortedShiftedFragments, nShiftedFragments, cShiftedFragments, ionTypes, nTerminalIonTypes, cTerminalIonTypes, fragmentsList);
        }
        /// <summary>
        /// Create a new instance with delta M fragments.
        /// </summary>
        public TolerantShiftedFragments CreateNewWithDeltaMFragments(double deltaM)
        {
            // Each candidate gains one delta-M copy, so every array doubles its own length.
            var sortedShiftedFragments = new TolerantShiftedFragment[_shiftedFragments.Length * 2];
            var nShiftedFragments = new TolerantShiftedFragment[_nShiftedFragments.Length * 2];
            var cShiftedFragments = new TolerantShiftedFragment[_cShiftedFragments.Length * 2];
            // With no candidates, all three arrays have length zero and the merge below is
            // skipped.
            if (_shiftedFragments.Length == 0)
                return new TolerantShiftedFragments(sortedShiftedFragments, nShiftedFragments, cShiftedFragments, _ionTypes, _nTerminalIonTypes, _cTerminalIonTypes, _originalFragments);

            // n and c are the fill positions of the terminus arrays. i walks the originals, and j
            // walks the originals from which delta-M copies are built one at a time.
            var n = 0;
            var c = 0;
            //zero based index
            var i = 0;
            var j = 0;

            var originalFragment = _shiftedFragments[i];
            // The copy keeps the fragment, ion type, isotope offset and tolerance, and lowers the
            // mass and window by deltaM; for example, a shifted mass of 500 with deltaM 18 gives
            // 482.
            var deltaMFragment = new TolerantShiftedFragment(originalFragment.ShiftedMass - deltaM,
                originalFragment.Fragment, originalFragment.IonType, originalFragment.IsotopeOffsets,
                deltaM, originalFragment.Tolerance,
                new Range(originalFragment.MatchWindow.Min - deltaM, originalFragment.MatchWindow.Max - deltaM));
            for (int k = 0; k < sortedShiftedFragments.Length; k++)
            {
                // This is a two-way merge on ShiftedMass. The original is taken only while its
                // mass is strictly smaller; ties and an exhausted original cursor take the delta
                // copy. For example, originals 100 and 200 with deltaM 50 give copies 50 and 150,
                // merged as 50, 100, 150, 200.
                if (deltaMFragment == null || (originalFragment != null && originalFragment.ShiftedMass < deltaMFragment.ShiftedMass))
                {
                    if (originalFragment != null)
                    {
                        sortedShiftedFragments[k] = originalFragment;
                        if (originalFragment.IonType.Terminus == Terminus.N)
                        {
                            nShiftedFragments[n] = originalFragment;
                            n++;
                        }
                        else
                        {
                            cShiftedFragments[c] = originalFragment;
                            c++;
                        }
                    }
                    // Moving past the last original leaves it null, so the remaining steps take
                    // only delta copies.
                    i++;
                    if (i < _shiftedFragments.Length)
                    {
                        originalFragment = _shiftedFragments[i];
                    }
                    else
                    {
                        originalFragment = null;
                    }
                }
                else
                {
                    sortedShiftedFragments[k] = deltaMFragment;
                    // Any ion type that is not N-terminal goes to the C-terminal array.
                    if (deltaMFragment.IonType.Terminus == Terminus.N)
                    {
                        nShiftedFragments[n] = deltaMFragment;
                        n++;
                    }
                    else
                    {
                        cShiftedFragments[c] = deltaMFragment;
                        c++;
                    }
                    j++;
                    if (j < _shiftedFragments.Length)
                    {
                        var originalFragment1 = _shiftedFragments[j];
                        deltaMFragment = new TolerantShiftedFragment(originalFragment1.ShiftedMass - deltaM,
                            originalFragment1.Fragment, originalFragment1.IonType, originalFragment1.IsotopeOffsets,
                            deltaM, originalFragment1.Tolerance,
                            new Range(originalFragment1.MatchWindow.Min - deltaM, originalFragment1.MatchWindow.Max - deltaM));
                    }
                    else
                    {
                        deltaMFragment = null;
                    }

                }
            }

            // The new instance holds the same original candidate objects alongside the new copies.
            return new TolerantShiftedFragments(sortedShiftedFragments, nShiftedFragments, cShiftedFragments, _ionTypes, _nTerminalIonTypes, _cTerminalIonTypes, _originalFragments);
        }
    }
}
