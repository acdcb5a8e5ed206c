/*
 * Reinterprets one observed fragment under a given ion type, isotope offset and optional delta-m.
 * ShiftedMass is the residue mass sum this reading implies, and the matcher compares it with
 * running residue sums.
 */
using TopDown.SpectralProcessing;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Search
{
    public class ShiftedFragment : IShiftedFragment
    {
        public ShiftedFragment(double shiftedMass, IInferredNeutralMass fragment, IIonType ionType, int isotopeOffsets,
            double deltaM, ITolerance tolerance)
        {
            ShiftedMass = shiftedMass;
            Fragment = fragment;
            IonType = ionType;
            IsotopeOffsets = isotopeOffsets;
            DeltaM = deltaM;
            Tolerance = tolerance;
        }

        public double ShiftedMass { get; private set; }

        public IInferredNeutralMass Fragment { get; private set; }

        public IIonType IonType { get; private set; }

        public int IsotopeOffsets { get; private set; }

        public double DeltaM { get; private set; }

        public ITolerance Tolerance { get; private set; }
        
        /// <summary>
        /// Passes the theoretical mass first and ShiftedMass second to the tolerance; the matcher
        /// reads 0 as a hit and the sign as which index to advance.
        /// </summary>
        public virtual int IsWithinMatchWindow(double theoreticalMass)
        {
            return Tolerance.IsWithinTolerance(theoreticalMass, ShiftedMass);
        }

        /// <summary>
        /// The copy's ShiftedMass is lowered by deltaM, e.g. 1000 with deltaM 16 gives 984, and its
        /// DeltaM is replaced, not accumulated.
        /// </summary>
        public virtual IShiftedFragment CreatedDeltaMFragment(double deltaM)
        {
            return new ShiftedFragment(ShiftedMass - deltaM, Fragment, IonType, IsotopeOffsets, deltaM, Tolerance);
        }
    }
}
