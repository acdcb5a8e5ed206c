using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Speed and size settings of an isotope distribution: the dynamic range kept (largest peak
    /// over smallest), whether per-element tables are cached and how many entries a cached table
    /// may hold, and the power-series step of the element tables (0 or 1: plain powers).
    /// </summary>
    [Serializable]
    public class DistributionOptimizations
    {
        public double DynamicRangeLimit { get; set; } = CompoundDistribution.DynamicRangeLimitDefault;

        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        public int ElementIsotopeCutoffKeepAbundances { get; set; }

        public int ElementIsotopePowerSeriesOptimization { get; set; }
    }
}
