using TopDown.Interfaces;

namespace ProSightPC.Shared
{
    /// <summary>
    /// The information provider the search nodes hand to the core's search: amino acids,
    /// modifications and their equivalents (the core's extended provider).
    /// </summary>
    public interface IProSightExtendedCoreInformationProvider : IExtendedInformationProvider, IPtmGroupProvider
    {
    }
}
