using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// The matching data of one search target: the matcher's view of it plus its observed
    /// fragments, ion types and fragmentation method.
    /// </summary>
    public interface ITargetMatchInfo : IMatcherTargetInfo
    {
        ICollection<IInferredNeutralMass> Fragments { get; }

        ICollection<IIonType> IonTypes { get; }

        string FragmentationMethodId { get; }
    }
}
