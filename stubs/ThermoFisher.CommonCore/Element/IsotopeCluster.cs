// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A monoisotopic peak and the isotope peaks found for it.
    /// </summary>
    [Serializable]
    public class IsotopeCluster
    {
        public IsotopeCluster()
        {
            ListOfIsotopes = new List<IsotopePeak>();
        }

        public double MonoisotopicMass { get; set; }

        public List<IsotopePeak> ListOfIsotopes { get; }
    }
}
