// Stand-in for the instrument vendor's data SDK (Xtraction): deisotoping settings, written from its callers.
using System;
using ThermoFisher.CommonCore.Basics;

namespace ThermoFisher.CommonCore.Xtraction
{
    [Serializable]
    public class XtractAttribute
    {
        public XtractAttribute()
        {
            AveragineTableName = string.Empty;
            StartCharge = 1;
            EndCharge = 30;
            StartMass = 0;
            EndMass = 0;
            ThresholdSN = 3;
            ResolutionAt400 = 60000;
            ResolutionDistribution = ResolutionDistribution.OrbitrapDistribution;
            MaxDeviation = 56;
            RemainderThreshold = 25;
            AdductElement = Formula.AdductElement.H;
        }

        public string AveragineTableName { get; set; }

        public int StartCharge { get; set; }

        /// <summary>Zero means no upper limit (taken as 100).</summary>
        public int EndCharge { get; set; }

        /// <summary>Lowest m/z considered.</summary>
        public double StartMass { get; set; }

        /// <summary>Highest m/z considered; zero or less means no limit.</summary>
        public double EndMass { get; set; }

        /// <summary>Minimum (intensity - baseline) / noise of a peak, where noise is known.</summary>
        public double ThresholdSN { get; set; }

        public double ThresholdLowestIntensity { get; set; }

        public double ResolutionAt400 { get; set; }

        public ResolutionDistribution ResolutionDistribution { get; set; }

        /// <summary>Largest accepted deviation from the averagine pattern, percent; zero or less accepts all.</summary>
        public int MaxDeviation { get; set; }

        /// <summary>With ConsiderOverlaps: a peak stays available while more than this percent of it remains.</summary>
        public int RemainderThreshold { get; set; }

        public bool ConsiderOverlaps { get; set; }

        public bool AddRemainderAfterwards { get; set; }

        public bool IsNegativeIon { get; set; }

        public bool LowDeviationFirst { get; set; }

        public bool TryCharges { get; set; }

        public int OptionalSets { get; set; }

        public int ExpectedIntensityError { get; set; }

        public Formula.AdductElement AdductElement { get; set; }

        /// <summary>When set, CustomAdductMass is the charge-carrier mass instead of AdductElement's.</summary>
        public bool UseCustomAdductMass { get; set; }

        public double CustomAdductMass { get; set; }

        public SubstitutionType SubstitutionStyle { get; set; }

        public string ResultFileName { get; set; }

        /// <summary>The charge-carrier mass in use.</summary>
        public double CarrierMass
        {
            get { return UseCustomAdductMass ? CustomAdductMass : Formula.AdductMass(AdductElement); }
        }
    }
}
