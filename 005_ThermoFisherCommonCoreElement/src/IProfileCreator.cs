using System.Collections.ObjectModel;
using ThermoFisher.CommonCore.Element;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Makes the profile of a simulated pattern in place of the built-in Gaussian profile, and
    /// finds its peaks. Create returns false when it cannot make the profile; the builder then
    /// gives no centroids.
    /// </summary>
    public interface IProfileCreator
    {
        bool Create(IProfileBuilder builder);

        ReadOnlyCollection<CentroidResult> FindPeaks(Centroider centroider, IProfileBuilder builder);
    }
}
