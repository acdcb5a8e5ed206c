// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): reads the stand-in's own text spectrum file, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    /// <summary>
    /// Reads what SpectrumFileWriter wrote. An MSn spectrum gets its precursor from the line's
    /// precursor m/z and charge and the MS1 scan it names (its PrecursorSpectrum). With
    /// TransformSpectraToPeakLists set, profile points are not passed on and an MS1 scan without
    /// centroids gets them from its profile: each local maximum at or above the given percentage
    /// of the base peak.
    /// </summary>
    public class SpectrumFileReader : ISpectrumFileReader
    {
        private readonly List<MassSpectrum> _spectra = new List<MassSpectrum>();

        public int LastSpectrumNumber { get; private set; }
        public bool TransformSpectraToPeakLists { get; set; }
        public double PercentBasePeakIntensityThresholdForPeakLists { get; set; }

        public void Open(string path)
        {
            var c = System.Globalization.CultureInfo.InvariantCulture;
            var byScan = new Dictionary<int, MassSpectrum>();
            MassSpectrum current = null;
            foreach (var line in System.IO.File.ReadAllLines(path))
            {
                var f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                if (f[0] == "S")
                {
                    current = new MassSpectrum();
                    var scan = int.Parse(f[1], c);
                    current.Header.SpectrumID = _spectra.Count + 1;
                    current.Header.SpectrumIdentifiers.Add(new SpectrumIdentifier { ScanNumber = scan, RetentionTime = double.Parse(f[2], c) });
                    current.ScanEvent.MSOrder = (MSOrderType)int.Parse(f[3], c);
                    current.ScanEvent.ActivationTypes = (ActivationTypes)int.Parse(f[4], c);
                    current.ScanEvent.MassAnalyzer = (MassAnalyzerType)int.Parse(f[5], c);
                    current.ScanEvent.IsolationMass = double.Parse(f[6], c);
                    var precursorScan = int.Parse(f[7], c);
                    if (current.ScanEvent.MSOrder != MSOrderType.Ms)
                    {
                        var p = new PrecursorInformation();
                        var precursorMz = double.Parse(f[8], c);
                        p.Charge = short.Parse(f[9], c);
                        p.InstrumentDeterminedCharge = p.Charge;
                        if (precursorMz > 0)
                        {
                            p.MonoisotopicPeakCentroids.Add(new MassCentroid(precursorMz, 0, p.Charge));
                            p.InstrumentDeterminedMonoisotopicMass = new MassValue(precursorMz);
                        }
                        MassSpectrum ms1;
                        if (byScan.TryGetValue(precursorScan, out ms1))
                        {
                            p.PrecursorSpectrum = ms1;
                            p.Header = ms1.Header.Clone();
                            p.ScanEvent = ms1.ScanEvent.Clone();
                        }
                        current.Precursor = p;
                    }
                    byScan[scan] = current;
                    _spectra.Add(current);
                    LastSpectrumNumber = Math.Max(LastSpectrumNumber, scan);
                }
                else if (f[0] == "C")
                    current.PeakCentroids.Add(new MassCentroid(double.Parse(f[1], c), double.Parse(f[2], c), int.Parse(f[3], c), double.Parse(f[4], c), double.Parse(f[5], c)));
                else if (f[0] == "P")
                    current.ProfilePoints.Add(new ProfilePoint(double.Parse(f[1], c), double.Parse(f[2], c)));
            }
        }

        public Chromatogram ReadChromatogram(ChroTraceType traceType)
        {
            var chromatogram = new Chromatogram(traceType);
            foreach (var s in _spectra.Where(x => x.ScanEvent.MSOrder == MSOrderType.Ms))
            {
                chromatogram.RetentionTimes.Add(s.Header.SpectrumIdentifiers[0].RetentionTime);
                var intensities = s.PeakCentroids.Select(x => x.Intensity).Concat(s.ProfilePoints.Select(x => x.Intensity)).ToList();
                chromatogram.Intensities.Add(intensities.Count == 0 ? 0.0 : traceType == ChroTraceType.BasePeak ? intensities.Max() : intensities.Sum());
            }
            return chromatogram;
        }

        public IEnumerable<MassSpectrum> ReadFilteredSpectra(SpectrumFilter filter)
        {
            foreach (var s in _spectra)
            {
                var spectrum = s.Clone();
                if (TransformSpectraToPeakLists)
                {
                    if (spectrum.PeakCentroids.Count == 0)
                        spectrum.PeakCentroids.AddRange(PickPeaks(spectrum.ProfilePoints));
                    spectrum.ProfilePoints.Clear();
                }
                if (filter == null || filter.IsMatching(spectrum))
                    yield return spectrum;
            }
        }

        private IEnumerable<MassCentroid> PickPeaks(List<ProfilePoint> points)
        {
            if (points.Count == 0)
                yield break;
            var threshold = points.Max(x => x.Intensity) * PercentBasePeakIntensityThresholdForPeakLists / 100.0;
            for (int i = 1; i < points.Count - 1; i++)
            {
                var p = points[i];
                if (p.Intensity >= threshold && p.Intensity > 0 && p.Intensity >= points[i - 1].Intensity && p.Intensity > points[i + 1].Intensity)
                    yield return new MassCentroid(p.Position, p.Intensity, 0);
            }
        }

        public void Dispose()
        {
            _spectra.Clear();
        }
    }
}
