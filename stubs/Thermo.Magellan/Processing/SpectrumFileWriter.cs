// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): writes spectra into the stand-in's own text spectrum file, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    /// <summary>
    /// The stand-in's spectrum file: one block per scan, a line each.
    /// S scan rt msorder activation analyzer isolationMass precursorScan precursorMz precursorCharge
    /// C mz intensity charge resolution signalToNoise    (a centroid)
    /// P mz intensity           (a profile point)
    /// An MS1 scan has precursorScan 0. Numbers use the invariant culture.
    /// </summary>
    public static class SpectrumFileWriter
    {
        public static void Write(string path, IEnumerable<MassSpectrum> spectra)
        {
            var c = System.Globalization.CultureInfo.InvariantCulture;
            using (var w = new System.IO.StreamWriter(path))
            {
                foreach (var s in spectra)
                {
                    var id = s.Header.SpectrumIdentifiers.FirstOrDefault() ?? new SpectrumIdentifier();
                    var p = s.Precursor;
                    var precursorScan = p == null ? 0 : p.Header.SpectrumIdentifiers.Select(x => x.ScanNumber).FirstOrDefault();
                    var precursorMz = p == null || p.MonoisotopicPeakCentroids.Count == 0 ? 0.0 : p.MonoisotopicPeakCentroids[0].Position;
                    var precursorCharge = p == null ? 0 : p.Charge;
                    w.WriteLine(string.Format(c, "S {0} {1} {2} {3} {4} {5} {6} {7} {8}", id.ScanNumber, id.RetentionTime, (int)s.ScanEvent.MSOrder,
                        (int)s.ScanEvent.ActivationTypes, (int)s.ScanEvent.MassAnalyzer, s.ScanEvent.IsolationMass, precursorScan, precursorMz, precursorCharge));
                    foreach (var x in s.PeakCentroids)
                        w.WriteLine(string.Format(c, "C {0} {1} {2} {3} {4}", x.Position, x.Intensity, x.Charge, x.Resolution, x.SignalToNoise));
                    foreach (var x in s.ProfilePoints)
                        w.WriteLine(string.Format(c, "P {0} {1}", x.Position, x.Intensity));
                }
            }
        }
    }
}
