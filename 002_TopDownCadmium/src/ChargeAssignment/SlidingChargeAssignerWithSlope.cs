/*
 * Assigns a charge to ions by looking at the slopes of their m/z neighbours. For each ion, Assign
 * scans forward and backward through the list to collect the slopes of ions inside an m/z window
 * and within 300000 of the ion's own slope. The window half-width comes from the resolution
 * calculator when one was given, otherwise from half of a fixed width. The slopes are then either
 * smoothed with a kernel density estimate and centroided to pick the nearest peak, or
 * median-filtered, before the charge finder turns them into a charge. Each result wraps the
 * original ion, so its data show through next to the charge.
 */
using MathNet.Numerics.Statistics;
using System.ComponentModel;
using TopDown.Cadmium.Kernel;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using static System.Linq.Enumerable;

namespace TopDown.Cadmium.ChargeAssignment
{
    public class SlidingChargeAssignerWithSlope : IChargeAssigner
    {
        private MultiSampleChargeFinder ChargeFinder;
        private ResolutionBandwidthCalculator _rescalc;
        private double fixedWindowWidth;
        private BackgroundWorker _worker;
        /// <summary>
        /// Caps the slopes collected in each direction; because the check is &lt;=, up to 1001 can
        /// be added per direction.
        /// </summary>
        int maxIons = 1000;
        /// <summary>
        /// When true, Assign uses the KDE peak path instead of the median-filter path.
        /// </summary>
        private bool _slopeKDEMethod;

        /// <summary>
        /// The window half-width comes from rescalc, and fixedWindowWidth stays 0.
        /// </summary>
        public SlidingChargeAssignerWithSlope(MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, BackgroundWorker worker = null, bool slopeKDEMethod = false)
        {
            ChargeFinder = chargeFinder;
            _rescalc = rescalc;
            _slopeKDEMethod = slopeKDEMethod;
            _worker = worker;
        }
        /// <summary>
        /// Leaves _rescalc null, so Assign uses half of FixedWindowWidth on each side of the ion.
        /// </summary>
        public SlidingChargeAssignerWithSlope(MultiSampleChargeFinder chargeFinder, double FixedWindowWidth, BackgroundWorker worker = null, bool slopeKDEMethod = false)
        {
            ChargeFinder = chargeFinder;
            fixedWindowWidth = FixedWindowWidth;
            _slopeKDEMethod = slopeKDEMethod;
            _worker = worker;
        }

        /// <summary>
        /// An ion yields a result only when at least three slopes survive, so the result can be
        /// shorter than cips, and empty input gives an empty list. The window scans stop at the
        /// first ion outside the window, so cips is expected to be ordered by m/z.
        /// </summary>
        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default, IProgress<double> progress = null)
        {
            int prevPercent = 0;

            // These helpers are built once per call and reused for every ion.
            NormalDistFactory normalFac = new NormalDistFactory(100000);
            KdeSlopeCreator KDEcreator = new KdeSlopeCreator(5000, normalFac);
            Centroider centroider = new Centroider();

            List<IChargeAssignedIon> chargeList = new List<IChargeAssignedIon>(cips.Count);
            for (int i = 0; i < cips.Count; i++)
            {
                // With a worker, progress maps onto 50–100, e.g. i=250 of 1000 reports 62;
                // otherwise whole percents go to the console. A value is reported only when it
                // rises.
                if (_worker != null)
                {
                    int currentProgress = 50 + (int)((((double)i / (double)cips.Count) * 50));

                    if (currentProgress > prevPercent)
                    {
                        prevPercent = currentProgress;
                        _worker.ReportProgress(prevPercent);
                    }
                }
                else
                {
                    if ((int)(((double)i / (double)cips.Count) * 100) > prevPercent)
                    {
                        prevPercent = (int)(((double)i / (double)cips.Count) * 100);
                        Console.WriteLine(prevPercent);
                    }
                }

                double range;
                
                // Resolution mode uses the full theoretical width on each side, while fixed mode
                // uses half the width; e.g. a fixed width of 0.02 at m/z 800 gives a window of
                // 799.99–800.01.
                if (_rescalc != null)
                {
                    range = _rescalc.GetTheoreticalWidth(cips[i].Mz) * 1;
                }
                else
                {
                    range = fixedWindowWidth / 2;
                }

                double minMz = cips[i].Mz - range;
                double maxMz = cips[i].Mz + range;

                double minSlope = cips[i].Slope - 300000;
                double maxSlope = cips[i].Slope + 300000;


                List<double> slopes = new List<double>();

                // The forward scan starts at the next ion and is skipped for the last one; the
                // break keeps i + offset inside the list.
                int offset = 1;
                int counter = 0;
                if (i != cips.Count - 1)
                {
                    while (cips[i + offset].Mz <= maxMz && counter <= maxIons)
                    {
                        if (minSlope < cips[i + offset].Slope && cips[i + offset].Slope < maxSlope)
                        {
                            slopes.Add(cips[i + offset].Slope);
                            counter++;
                        }
                        if (i + offset >= cips.Count - 1) break;
                        offset++;

                    }
                }
                // The backward scan starts at offset 0, so the ion's own slope is included; it
                // stops at index 0.
                offset = 0;
                counter = 0;

                while (cips[i - offset].Mz >= minMz && counter <= maxIons)
                {
                    if (minSlope < cips[i - offset].Slope && cips[i - offset].Slope < maxSlope)
                    {
                        slopes.Add(cips[i - offset].Slope);
                        counter++;
                    }
                    if (i - offset == 0) break;
                    offset++;
                }

                if (_slopeKDEMethod)
                {
                    // Fewer than three slopes means no charge and no output for this ion.
                    if (slopes.Count > 2)
                    {
                        // The slope density is treated as a profile spectrum, with slopes in the
                        // m/z role, so the centroider can find its peaks.
                        var (x, y) = KDEcreator.Create(slopes);
                        double[] Mzs = x;
                        double[] intensities = y;

                        ProfileSpectrum slopeSpectrum = new ProfileSpectrum(Mzs, intensities, null);

                        ICentroidSpectrum slopeCentroid = centroider.CalculateCentroidData(slopeSpectrum, null);

                        // With one peak, that peak is used; with several, the peak nearest this
                        // ion's slope wins. A closestSlope of 0 marks that no peak has been
                        // compared yet.
                        double bestHighSlopeMatch = slopeCentroid.FirstMz;

                        if (slopeCentroid.Length > 1)
                        {
                            ISingleIon cip = cips[i];
                            double closestSlope = 0;
                            foreach (double highSlope in slopeCentroid.GetMz())
                            {
                                if (Math.Abs(cip.Slope - highSlope) < closestSlope || closestSlope == 0)
                                {
                                    closestSlope = Math.Abs(cip.Slope - highSlope);
                                    bestHighSlopeMatch = highSlope;
                                }
                            }
                        }

                        chargeList.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(bestHighSlopeMatch, 1).BestResult.Charge, 1, 0));
                    }
                }
                else
                {
                    if (slopes.Count > 2)
                    {

                        // Sorting is needed for the median; e.g. four slopes average indices 2 and
                        // 1, and five slopes use index 2 twice.
                        slopes.Sort();

                        float rMedian = (float)(slopes.ElementAt(slopes.Count / 2) + slopes.ElementAt((slopes.Count - 1) / 2));
                        rMedian = rMedian / 2;



                        // Slopes above 1.3 times the median or below median/1.3 are dropped, e.g.
                        // a median of 100 keeps about 76.9 to 130. They are gathered first because
                        // the list can't change while it is being enumerated.
                        List<double> outliers = new List<double>();
                        foreach (double slope in slopes)
                        {
                            if (slope > rMedian * 1.3 || slope < rMedian / 1.3)
                                outliers.Add(slope);
                        }



                        foreach (double badSlope in outliers)
                        {
                            // Each Remove drops the first equal value, and duplicates appear once
                            // per copy in outliers, so every copy is removed.
                            slopes.Remove(badSlope);
                        }


                        // Checked again because filtering may leave fewer than three slopes.
                        if (slopes.Count() > 2)
                        {
                            chargeList.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(slopes).BestResult.Charge, 1, 0));
                        }
                    }
                }
            }
            return chargeList;
        }
    }

    /// <summary>
    /// Pairs a single ion with an assigned charge, passing every ion property through to the
    /// wrapped instance.
    /// </summary>
    public class WrappingChargeAssignedIon : IChargeAssignedIon
    {
        private ISingleIon _ion;

        public WrappingChargeAssignedIon(ISingleIon ion, int charge, double intensity = 1, double chargeScore = 0)
        {
            _ion = ion;
            Charge = charge;
            ChargeScore = chargeScore;
            // Both intensities take the same value.
            MzIntensity = intensity;
            MassIntensity = intensity;
        }

        public int ScanNumber => _ion.ScanNumber;
        public int IonNumber => _ion.IonNumber;
        /// <summary>
        /// Computed on each read from the wrapped m/z and the current Charge, so setting Charge
        /// changes Mass.
        /// </summary>
        public double Mass => ProteomicsUtility.ConvertMzToMass(_ion.Mz, Charge);
        public int Charge { get; set; }
        public double ChargeScore { get; set; }
        public double MzIntensity { get; }
        public double MassIntensity { get; }
        public double Mz => _ion.Mz;
        public double Slope => _ion.Slope;
        public double? TimeOfBirth => _ion.TimeOfBirth;
        public double? TimeOfDeath => _ion.TimeOfDeath;
        public int StoriGroupId => _ion.StoriGroupId;
        public double? RSquared => _ion.RSquared;
        public bool IsMultiIonProduct => _ion.IsMultiIonProduct;
        public double InverseInjectionTimeSeconds => _ion.InverseInjectionTimeSeconds;
        public double? FrequencyCorrectionMzDistance => _ion.FrequencyCorrectionMzDistance;
    }

}
