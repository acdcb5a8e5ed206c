// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the header of a spectrum, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    /// <summary>
    /// Holds the header values of one spectrum; scan numbers and retention times are recomputed
    /// from SpectrumIdentifiers on each read, and Clone also copies the identifiers and the
    /// ScanRange array.
    /// </summary>
    public class SpectrumHeader
    {
        public SpectrumHeader()
        {
            SpectrumIdentifiers = new List<SpectrumIdentifier>();
        }

        public int SpectrumID { get; set; }
        public List<SpectrumIdentifier> SpectrumIdentifiers { get; private set; }
        public double TotalIntensity { get; set; }
        public double LowPosition { get; set; }
        public double HighPosition { get; set; }
        public double BasePeakPosition { get; set; }
        public double BasePeakIntensity { get; set; }
        public bool Persisted { get; set; }
        /// <summary>The scanned m/z range.</summary>
        public double[] ScanRange { get; set; }

        public IList<int> ScanNumbers { get { return SpectrumIdentifiers.Select(x => x.ScanNumber).ToList(); } }
        public IEnumerable<double> RetentionTimes { get { return SpectrumIdentifiers.Select(x => x.RetentionTime); } }

        public SpectrumHeader Clone()
        {
            var h = (SpectrumHeader)MemberwiseClone();
            h.SpectrumIdentifiers = SpectrumIdentifiers.Select(x => x.Clone()).ToList();
            h.ScanRange = ScanRange == null ? null : (double[])ScanRange.Clone();
            return h;
        }
    }
}
