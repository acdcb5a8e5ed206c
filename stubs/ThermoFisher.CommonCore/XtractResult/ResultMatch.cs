// Stand-in for the instrument vendor's data SDK (XtractResult): one charge state of a deisotoped cluster, written from its callers.
using System;

namespace ThermoFisher.CommonCore.XtractResult
{
    [Serializable]
    public class ResultMatch
    {
        public int ChargeState { get; set; }

        /// <summary>Neutral monoisotopic mass of this charge state.</summary>
        public double MonoisotopicMass { get; set; }

        /// <summary>m/z of the observed monoisotopic peak (the calculated one when it was not seen).</summary>
        public double MonoisotopicMtoz { get; set; }

        /// <summary>Monoisotopic m/z worked out from all peaks of the cluster.</summary>
        public double CalcMonoisotopicMtoz { get; set; }

        /// <summary>Neutral mass from the averaged monoisotopic m/z.</summary>
        public double AveragedMonoisotopicMass { get; set; }

        public double MostAbundantMtoz { get; set; }

        public double MostAbundantIntensity { get; set; }

        public double SumIntensity { get; set; }

        /// <summary>Fit of the cluster to the averagine pattern, percent deviation (0 is a perfect fit).</summary>
        public double DeviationFactor { get; set; }

        public double DeviationLeft { get; set; }

        public double DeviationRight { get; set; }

        /// <summary>Scale from averagine percent to observed intensity.</summary>
        public double ScalingFactor { get; set; }

        public int ItemState { get; set; }

        /// <summary>Number of observed isotope peaks.</summary>
        public int PeakCount { get; set; }
    }
}
