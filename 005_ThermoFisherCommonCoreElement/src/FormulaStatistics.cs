using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Figures of a formula without its distribution: average mass, mass with the heaviest
    /// isotopes and the elements as read.
    /// </summary>
    [Serializable]
    public struct FormulaStatistics
    {
        public double AverageIsotopeMass { get; set; }

        public double LargestIsotopeMass { get; set; }

        public string Elements { get; set; }
    }
}
