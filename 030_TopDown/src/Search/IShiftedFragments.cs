using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// The observed fragments of one spectrum expanded over ion types and isotope offsets, sorted
    /// by shifted mass, in full and per terminus.
    /// </summary>
    public interface IShiftedFragments
    {
        IIonType[] NTerminalIonTypes { get; }

        IIonType[] CTerminalIonTypes { get; }

        IList<IInferredNeutralMass> OriginalFragments { get; }

        IShiftedFragment[] GetShiftedFragments();

        IShiftedFragment[] GetShiftedFragments(Terminus terminus);

        /// <summary>
        /// A copy whose shifted masses are all moved by deltaM.
        /// </summary>
        IShiftedFragments CreateNewWithDeltaMFragments(double deltaM);
    }
}
