// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A profile made outside the profile builder: the first PointsInProfScan samples of the
    /// mass and abundance arrays, their abundance sum and largest abundance.
    /// </summary>
    public class ProfileResult
    {
        public double[] ProfileMasses { get; set; }

        public double[] ProfileAbundances { get; set; }

        public int PointsInProfScan { get; set; }

        public double AbundanceSum { get; set; }

        public double MaxProfileAbundance { get; set; }
    }
}
