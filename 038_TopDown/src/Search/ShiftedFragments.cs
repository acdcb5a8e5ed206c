/*
 * Expands deconvolved fragment masses into every ion-type and isotope-offset reading, sorted by
 * ShiftedMass, so the matcher can merge them against running residue sums. CreateFromFragments
 * builds the combined array and splits it into N- and C-terminal arrays that keep the ascending
 * order, and GetShiftedFragments(terminus) hands one of these to the matcher.
 * CreateNewWithDeltaMFragments builds a second instance that also holds every entry shifted down
 * by a delta mass, merged back into the same order. Ion types and original fragments are shared by
 * reference between an instance and its delta-m copy.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search
{
    public class ShiftedFragments : IShiftedFragments
    {
        protected IShiftedFragment[] _shiftedFragments;
        protected IShiftedFragment[] _nShiftedFragments;
        protected IShiftedFragment[] _cShiftedFragments;
        protected IIonType[] _ionTypes;
        protected IIonType[] _nTerminalIonTypes;
        protected IIonType[] _cTerminalIonTypes;
        protected IList<IInferredNeutralMass> _originalFragments;

        private ShiftedFragments(IShiftedFragment[] shiftedFragments, IShiftedFragment[] nShiftedFragments,
            IShiftedFragment[] cShiftedFragments, IIonType[] ionTypes, IIonType[] nTerminalIonTypes,
            IIonType[] cTerminalIonTypes, IList<IInferredNeutralMass> originalFragments)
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

        public IShiftedFragment[] GetShiftedFragments()
        {
            return _shiftedFragments;
        }

        /// <summary>
        /// Any terminus other than N returns the C-terminal array.
        /// </summary>
        public IShiftedFragment[] GetShiftedFragments(Terminus terminus)
        {
            if (terminus == Terminus.N)
            {
                return _nShiftedFragments;
            }

            return _cShiftedFragments;
        }

        /// <summary>
        /// Each fragment yields ionTypes.Length × (2 × maxIsotopeShifts + 1) entries, e.g. 10
        /// fragments, 2 ion types and maxIsotopeShifts 1 give 60. With 0 only the unshifted reading
        /// is made, and a negative value makes none.
        /// </summary>
        public static ShiftedFragments CreateFromFragments(ICoreInformationProvider standardInformationProvider,
            IEnumerable<IInferredNeutralMass> fragments, IIonType[] ionTypes, MassType massType, int maxIsotopeShifts,
            ITolerance tolerance, IShiftedFragmentFactory shiftedFragmentFactory)
        {
            var shiftedFragments = new List<IShiftedFragment>();
            var originalFragments = new List<IInferredNeutralMass>();
            

            foreach (var fragment in fragments)
            {
                originalFragments.Add(fragment);
                for (var i = 0; i < ionTypes.Length; i++)
                {
                    var ionType = ionTypes[i];

                    for (var j = -maxIsotopeShifts; j <= maxIsotopeShifts; j++)
                    {
                        // Offset j adds j isotope spacings to the subtracted shift, so j = 1
                        // explains a fragment observed one isotope peak high; every entry starts
                        // with DeltaM 0.
                        var shift = ionType.GetMass(massType) +
                                    j * standardInformationProvider.GetIsotopeDifferenceMass();
                        shiftedFragments.Add(
                            shiftedFragmentFactory.CreateShiftedFragment(shift, fragment, ionType, j, 0, tolerance));
                    }
                }
            }

            var nTerminalIonTypesList = new List<IIonType>();
            var cTerminalIonTypesList = new List<IIonType>();
            for (var i = 0; i < ionTypes.Length; i++)
            {
                var ionType = ionTypes[i];

                // Ion types whose terminus is neither N nor C stay in the combined list but enter
                // neither per-terminus list.
                switch (ionType.Terminus)
                {
                    case Terminus.N:
                        nTerminalIonTypesList.Add(ionType);
                        break;
                    case Terminus.C:
                        cTerminalIonTypesList.Add(ionType);
                        break;
                }
            }

            var nTerminalIonTypes = nTerminalIonTypesList.ToArray();
            var cTerminalIonTypes = cTerminalIonTypesList.ToArray();


            
            // OrderBy is stable, so equal ShiftedMass values keep their creation order, and
            // filtering the sorted array keeps each terminus array ascending, as the matcher's
            // walk needs.
            var orderedFragments = shiftedFragments.OrderBy(s => s.ShiftedMass).ToArray();
            var nShiftedFragments =
                orderedFragments.Where(f => f.IonType.Terminus == Terminus.N).ToArray();
            
            var cShiftedFragments = orderedFragments.Where(f => f.IonType.Terminus == Terminus.C).ToArray();
                

            return new ShiftedFragments(orderedFragments, nShiftedFragments, cShiftedFragments, ionTypes,
                nTerminalIonTypes,
                cTerminalIonTypes, originalFragments);
        }

        /// <summary>
        /// Subtracting a constant keeps the copies in order, so a two-pointer merge of originals
        /// and copies gives one sorted array twice as long. Originals [100, 200] with deltaM 50
        /// give copies [50, 150] and the result [50, 100, 150, 200]. On equal masses the copy goes
        /// first because the comparison is strict, and entries not N-terminal go to the C array.
        /// </summary>
        public IShiftedFragments CreateNewWithDeltaMFragments(double deltaM)
        {
            IShiftedFragment[] newShifteFragments;
            IShiftedFragment[] nNewShifteFragments;
            IShiftedFragment[] cNewShifteFragments;
            // These arrays are created as ShiftedFragment[], so through array covariance only
            // ShiftedFragment instances or subclasses can be stored in them; any other
            // IShiftedFragment would throw on assignment.
            newShifteFragments = new ShiftedFragment[_shiftedFragments.Length * 2];
            nNewShifteFragments = new ShiftedFragment[_nShiftedFragments.Length * 2];
            cNewShifteFragments = new ShiftedFragment[_cShiftedFragments.Length * 2];
            var i1 = 0;
            var i2 = 0;

            var i = 0;
            var j = 0;

            IShiftedFragment next1;
            IShiftedFragment next2;

            // With no fragments both are null and the merge writes nothing.
            next1 = _shiftedFragments.Length > 0 ? _shiftedFragments[i] : null;
            next2 = next1?.CreatedDeltaMFragment(deltaM);

            // Each pass takes one element from whichever side is lighter, so after 2n passes both
            // sources are exhausted and every slot of the combined array is filled.
            for (var z = 0; z < newShifteFragments.Length; z++)
            {
                if (next2 == null || (next1 != null && next1.ShiftedMass < next2.ShiftedMass))
                {
                    if (next1 != null)
                    {
                        newShifteFragments[z] = next1;
                        if (next1.IonType.Terminus == Terminus.N)
                        {
                            nNewShifteFragments[i1] = next1;
                            i1++;
                        }
                        else
                        {
                            cNewShifteFragments[i2] = next1;
                            i2++;
                        }
                    }

                    i++;
                    if (i < _shiftedFragments.Length)
                    {
                        next1 = _shiftedFragments[i];
                    }
                    else
                    {
                        next1 = null;
                    }
                }
                else
                {
                    if (next2 != null)
                    {
                        newShifteFragments[z] = next2;
                        if (next2.IonType.Terminus == Terminus.N)
                        {
                            nNewShifteFragments[i1] = next2;
                            i1++;
                        }
                        else
                        {
                            cNewShifteFragments[i2] = next2;
                            i2++;
                        }
                    }

                    j++;
                    if (j < _shiftedFragments.Length)
                    {
                        next2 = _shiftedFragments[j].CreatedDeltaMFragment(deltaM);
                    }
                    else
                    {
                        next2 = null;
                    }
                }
            }

            // The new instance reuses this instance's ion-type arrays and original fragment list
            // rather than copies.
            return new ShiftedFragments(newShifteFragments, nNewShifteFragments, cNewShifteFragments, _ionTypes,
                _nTerminalIonTypes,
                _cTerminalIonTypes, _originalFragments);
        }
    }
}
