using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// What the matcher needs of one spectrum: its precursors and their mass type, and its shifted
    /// fragments and their mass type.
    /// </summary>
    public interface IMatcherTargetInfo
    {
        IInferredNeutralMass[] Precursors { get; }

        MassType PrecursorMassType { get; }

        IShiftedFragments ShiftedFragments { get; }

        MassType FragmentMassType { get; }
    }
}
