// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the precursor of an MSn spectrum, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class PrecursorInformation
    {
        public PrecursorInformation()
        {
            MonoisotopicPeakCentroids = new List<MassCentroid>();
            Header = new SpectrumHeader();
            ScanEvent = new ScanEvent();
        }

        public short Charge { get; set; }
        public double Intensity { get; set; }
        public short InstrumentDeterminedCharge { get; set; }
        public MassValue SinglyChargedMass { get; set; }
        public MassValue InstrumentDeterminedMonoisotopicMass { get; set; }
        public List<MassCentroid> MonoisotopicPeakCentroids { get; private set; }
        /// <summary>The MS1 spectrum the precursor was isolated from.</summary>
        public MassSpectrum PrecursorSpectrum { get; set; }
        public SpectrumHeader Header { get; set; }
        public ScanEvent ScanEvent { get; set; }

        public PrecursorInformation Clone()
        {
            var p = (PrecursorInformation)MemberwiseClone();
            p.MonoisotopicPeakCentroids = MonoisotopicPeakCentroids.Select(x => x.Clone()).ToList();
            p.Header = Header == null ? null : Header.Clone();
            p.ScanEvent = ScanEvent == null ? null : ScanEvent.Clone();
            return p;
        }
    }
}
