/*
 * Builds three spectra in memory for the host to feed to the nodes: an MS1 scan holding isotope
 * clusters of one intact mass at three charges, an HCD MS2 scan of fragment clusters, and a
 * two-peak ion-trap CID MS2 scan. Cluster computes each isotope cluster's m/z values from the
 * averagine intensities, NewMs2 gives both MS2 scans the same precursor, and WriteRun saves a
 * fresh MakeRun result to a file.
 */
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.MassSpec;
using ThermoFisher.CommonCore.Averagine;

namespace DiscovererHost
{
    /// <summary>
    /// Makes a small LC-MS run: one high-resolution MS1 scan of an intact protein (profile and
    /// centroids), a high-resolution HCD MS2 scan of it whose fragments are isotope clusters, and a
    /// low-resolution ion-trap CID MS2 scan.
    /// </summary>
    public static class SampleData
    {
        public const double Proton = 1.00727646688;
        public const double IntactMass = 10000.0;
        public const int PrecursorCharge = 10;
        public static readonly double[] FragmentMasses = { 1500.0, 2500.0, 3500.0, 4500.0, 5500.0 };

        /// <summary>
        /// With these constants, (10000 + 10 × 1.00727646688) / 10 ≈ 1001.00728; both MS2 scans use
        /// it as isolation mass and precursor m/z.
        /// </summary>
        public static double PrecursorMz { get { return (IntactMass + PrecursorCharge * Proton) / PrecursorCharge; } }

        /// <summary>Averagine isotope peaks of a molecule of the given monoisotopic mass at charge z.</summary>
        public static IEnumerable<MassCentroid> Cluster(double mass, int z, double scale)
        {
            var entry = Averagines.Calculate(mass);
            for (int i = 0; i < entry.Intensities.Length; i++)
            {
                // Isotope peaks with an averagine intensity below 1 are dropped.
                if (entry.Intensities[i] < 1) continue;
                // The i-th peak sits i isotope steps above the monoisotopic peak, divided by z
                // because the spacing shrinks with charge; for mass 1500 at z 2 the first peak is
                // (1500 + 2 × 1.00727646688) / 2 ≈ 751.00728.
                var mz = (mass + z * Proton) / z + i * Averagines.IsotopeStep / z;
                yield return new MassCentroid(mz, scale * entry.Intensities[i], z, 60000, 100);
            }
        }

        public static List<MassSpectrum> MakeRun()
        {
            var ms1 = new MassSpectrum();
            ms1.Header.SpectrumIdentifiers.Add(new SpectrumIdentifier { ScanNumber = 1, RetentionTime = 10.0 });
            ms1.ScanEvent.MSOrder = MSOrderType.Ms;
            ms1.ScanEvent.MassAnalyzer = MassAnalyzerType.FourierTransform;
            foreach (var z in new[] { 9, 10, 11 })
                ms1.PeakCentroids.AddRange(Cluster(IntactMass, z, 1000));
            // Clusters are added charge by charge (z 9 near m/z 1112, z 10 near 1001, z 11 near
            // 910), so the list is sorted by m/z afterwards, and the profile points below follow
            // that order.
            ms1.PeakCentroids.Sort((a, b) => a.Position.CompareTo(b.Position));
            foreach (var c in ms1.PeakCentroids)
            {
                // Each centroid becomes a three-point triangle, with half-height points 0.002 on
                // either side.
                ms1.ProfilePoints.Add(new ProfilePoint(c.Position - 0.002, c.Intensity * 0.5));
                ms1.ProfilePoints.Add(new ProfilePoint(c.Position, c.Intensity));
                ms1.ProfilePoints.Add(new ProfilePoint(c.Position + 0.002, c.Intensity * 0.5));
            }

            var ms2 = NewMs2(2, 10.05, ActivationTypes.HCD, MassAnalyzerType.FourierTransform);
            foreach (var m in FragmentMasses)
                foreach (var z in new[] { 2, 3 })
                    ms2.PeakCentroids.AddRange(Cluster(m, z, 500));
            // Fragment clusters at z 2 and 3 interleave (5500 at z 3 lies near 1834, 1500 at z 2
            // near 751), hence the sort.
            ms2.PeakCentroids.Sort((a, b) => a.Position.CompareTo(b.Position));

            var ms2LowRes = NewMs2(3, 10.1, ActivationTypes.CID, MassAnalyzerType.IonTrap);
            // Two singly charged peaks only, with no isotope clusters.
            ms2LowRes.PeakCentroids.Add(new MassCentroid(500.3, 100, 1, 2000, 20));
            ms2LowRes.PeakCentroids.Add(new MassCentroid(650.4, 80, 1, 2000, 20));

            return new List<MassSpectrum> { ms1, ms2, ms2LowRes };
        }

        private static MassSpectrum NewMs2(int scan, double rt, ActivationTypes activation, MassAnalyzerType analyzer)
        {
            var ms2 = new MassSpectrum();
            ms2.Header.SpectrumIdentifiers.Add(new SpectrumIdentifier { ScanNumber = scan, RetentionTime = rt });
            ms2.ScanEvent.MSOrder = MSOrderType.Ms2;
            ms2.ScanEvent.ActivationTypes = activation;
            ms2.ScanEvent.MassAnalyzer = analyzer;
            ms2.ScanEvent.IsolationMass = PrecursorMz;
            ms2.Precursor = new PrecursorInformation { Charge = PrecursorCharge };
            ms2.Precursor.MonoisotopicPeakCentroids.Add(new MassCentroid(PrecursorMz, 1000, PrecursorCharge));
            // The precursor refers to scan 1 at retention time 10.0, the MS1 scan made in MakeRun.
            ms2.Precursor.Header.SpectrumIdentifiers.Add(new SpectrumIdentifier { ScanNumber = 1, RetentionTime = 10.0 });
            return ms2;
        }

        /// <summary>Writes the run as the stand-in's spectrum file.</summary>
        public static void WriteRun(string path)
        {
            // Each call builds new spectra through MakeRun.
            SpectrumFileWriter.Write(path, MakeRun());
        }
    }
}
