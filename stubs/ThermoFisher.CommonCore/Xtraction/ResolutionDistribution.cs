// Stand-in for the instrument vendor's data SDK (Xtraction): how resolution changes with m/z, written from its callers.
namespace ThermoFisher.CommonCore.Xtraction
{
    public enum ResolutionDistribution
    {
        /// <summary>Resolution falls as 1/(m/z).</summary>
        FTDistribution,
        /// <summary>Resolution falls as 1/sqrt(m/z).</summary>
        OrbitrapDistribution,
        /// <summary>Constant peak width in m/z.</summary>
        QuadDistribution,
        /// <summary>Constant resolution.</summary>
        SectorDistribution,
        /// <summary>Constant resolution.</summary>
        ProfileTof
    }
}
