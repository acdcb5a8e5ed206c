// Stand-in for the instrument vendor's data SDK (PeakDetect): a detected chromatographic peak, written from its callers.
using System;

namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// A detected peak: its start, apex and end, the fitted shape and the peaks merged into it.
    /// MergePeaks and MergedPeaks are one list under two names.
    /// </summary>
    [Serializable]
    public class Peak : ICloneable
    {
        private ItemCollection<Peak> _mergedPeaks = new ItemCollection<Peak>();

        public PeakPoint Left { get; set; }

        public PeakPoint Apex { get; set; }

        public PeakPoint Right { get; set; }

        /// <summary>0 for a Gaussian fit, 1 for an exponentially modified (tailed) fit.</summary>
        public int FittedFunction { get; set; }

        /// <summary>Gaussian sigma (time units) of the fit.</summary>
        public double FittedWidth { get; set; }

        /// <summary>Right half width over left half width at half height.</summary>
        public double FittedAsymmetry { get; set; }

        public double Area { get; set; }

        public double SignalToNoise { get; set; }

        public double Noise { get; set; }

        public ItemCollection<Peak> MergedPeaks
        {
            get { return _mergedPeaks; }
            set { _mergedPeaks = value ?? new ItemCollection<Peak>(); }
        }

        public ItemCollection<Peak> MergePeaks
        {
            get { return _mergedPeaks; }
        }

        public object Clone()
        {
            Peak copy = (Peak)MemberwiseClone();
            copy._mergedPeaks = (ItemCollection<Peak>)_mergedPeaks.Clone();
            return copy;
        }
    }
}
