// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): a spectrum with header, scan event, precursor, centroids and profile, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class MassSpectrum
    {
        public MassSpectrum()
        {
            Header = new SpectrumHeader();
            ScanEvent = new ScanEvent();
            // An MS1 spectrum has an empty precursor (no monoisotopic peaks), so HasPrecursor is false.
            Precursor = new PrecursorInformation();
            PeakCentroids = new List<MassCentroid>();
            ProfilePoints = new List<ProfilePoint>();
        }

        public SpectrumHeader Header { get; set; }
        public ScanEvent ScanEvent { get; set; }
        public PrecursorInformation Precursor { get; set; }
        public List<MassCentroid> PeakCentroids { get; private set; }
        public List<ProfilePoint> ProfilePoints { get; private set; }

        public SpectrumTraits Traits { get { return new SpectrumTraits(ScanEvent); } }

        public bool HasPrecursor { get { return Precursor != null && Precursor.MonoisotopicPeakCentroids.Count > 0; } }
        public bool HasPeakCentroids { get { return PeakCentroids.Count > 0; } }
        public bool HasProfilePoints { get { return ProfilePoints.Count > 0; } }

        public MassSpectrum Clone()
        {
            var s = (MassSpectrum)MemberwiseClone();
            s.Header = Header == null ? null : Header.Clone();
            s.ScanEvent = ScanEvent == null ? null : ScanEvent.Clone();
            s.Precursor = Precursor == null ? null : Precursor.Clone();
            s.PeakCentroids = PeakCentroids.Select(x => x.Clone()).ToList();
            s.ProfilePoints = ProfilePoints.Select(x => new ProfilePoint(x.Position, x.Intensity)).ToList();
            return s;
        }
    }
}
