using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// An observed fragment mass moved into residue-mass space for one ion type and isotope
    /// offset, with the tolerance it is matched under.
    /// </summary>
    public interface IShiftedFragment
    {
        double ShiftedMass { get; }

        IInferredNeutralMass Fragment { get; }

        IIonType IonType { get; }

        int IsotopeOffsets { get; }

        double DeltaM { get; }

        ITolerance Tolerance { get; }

        /// <summary>
        /// Negative when the theoretical mass lies below the match window, zero inside it,
        /// positive above it.
        /// </summary>
        int IsWithinMatchWindow(double theoreticalMass);

        /// <summary>
        /// The same fragment with its shifted mass moved down by deltaM.
        /// </summary>
        IShiftedFragment CreatedDeltaMFragment(double deltaM);
    }
}
