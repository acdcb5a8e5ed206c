/*
 * Builds one extracted-ion chromatogram per deconvolved component. For every scan, it sums the
 * raw-file intensities that fall within an m/z tolerance of each of the component's charge-state
 * m/z values, then finds a peak, its area and its apex time. The two PrepareXICs overloads turn
 * Xtract or ReSpect results into component and charge-state lists, choose centroided or segmented
 * scan data, and pass both lists to GenerateTraces. The RT range, the tolerance and the range
 * flags are instance state read during that call, so they must be set before PrepareXICs runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.PeakDetect;
using ThermoFisher.LargeMoleculePeakDetectors;
using ThermoFisher.ProteinDeconvolution.DataStructure;

namespace ThermoFisher.ProteinDeconvolution.Access
{
    /// <summary>
    /// Per-component summary built by PrepareXICs. The profile holds each charge state's share of
    /// the component's summed intensity, ordered like the charge states' iChargeStateID values, and
    /// startRT and stopRT later centre the peak-search window.
    /// </summary>
    internal class ComponentInfo
    {
        /// <summary>
        /// Key under which the component's result is stored in the dictionary GenerateTraces
        /// returns.
        /// </summary>
        internal string ComponentID;
        internal int ID;
        internal int nChargeStates;
        internal double startRT;
        internal double stopRT;
        internal List<double> profile;
    }

    internal class ChargeStateInfo
    {
        /// <summary>
        /// Position of the owning component in the component list passed to GenerateTraces, used
        /// there as an array index rather than the component's ID.
        /// </summary>
        internal int iComponentID;
        internal int iChargeStateID;
        /// <summary>
        /// The m/z that scan points are matched against; the list must be sorted ascending by this
        /// value before GenerateTraces runs.
        /// </summary>
        internal double mz;
        /// <summary>
        /// Matched intensity and point count for the scan currently being processed; both are reset
        /// at the start of each scan, so they never accumulate across scans.
        /// </summary>
        internal double sumIntensity;
        internal int nPoints;
    }

    internal class CreateXICs
    {
        private const double DefaultMzTolerance = 0.5;
        /// <summary>
        /// Half-width of the matching window: a point matches a charge state when its m/z lies
        /// within mz plus or minus this value.
        /// </summary>
        private double _mzTolerance = DefaultMzTolerance;   // default m/z accuracy for calculating XICs

        /// <summary>
        /// Chooses the scan data GenerateTraces reads: centroided data for 0, segmented data
        /// otherwise. Only the PrepareXICs overloads set it, so a direct GenerateTraces call uses
        /// the value left by the last one, or 0 initially.
        /// </summary>
        private int _deconvolutionType = 0;   // 0: Xtract, 1: ReSpect

        /// <summary>
        /// Refreshed from the run header on each GenerateTraces call, and every scan between the
        /// two limits, inclusive, is read.
        /// </summary>
        private int _firstScanFromHeader;   // scan limits from the Header
        private int _lastScanFromHeader;

        private double _startRT = 0.0;   // RT range
        private double _stopRT = 0.0;
        /// <summary>
        /// Set only by SpecifyRTRange and cleared by ResetRTRange; it gates the RT filtering of
        /// peak candidates and of area integration.
        /// </summary>
        private bool _haveRTRange = false;   // flag for the RT range set
        private bool _doUseRTRange = true;   // flag to use the RT range set

        private bool _doChargeStateTraces = false;   // flag to generate XIC traces for each individual observed charge state

        /// <summary>
        /// When true, trace points from scans before the first one past _startRT, or after the last
        /// one before _stopRT, are left at time 0 and intensity 0 rather than dropped, so every
        /// trace keeps the same length.
        /// </summary>
        internal bool DoRestrictRTRange { get; set; }   // property value to stipulate if all the traces should run for only the RT range selected

        private bool _doFindXICPeaks = true;   // flat to find peaks in the detected traces
        /// <summary>
        /// Example: if the component's RT range spans trace indices 300 to 500, the middle is 400,
        /// so the search starts at index 200 and covers indices 200 to 599.
        /// </summary>
        private int _jMinus = 200;   // peak finding starts _jMinus scans before the middle of the component's RT range
        private int _nPlus = 400;   // and covers at most _nPlus scans

        /// <summary>
        /// Passed to the peak detector as its limit on peaks per trace.
        /// </summary>
        private int _maximumNumberOfPeaksToDetect = 16;   // maximum number of peaks to detect

        internal CreateXICs()
        {
        }

        /// <summary>
        /// Accepts zero or any positive tolerance; a negative value restores the 0.5 default and
        /// returns false.
        /// </summary>
        internal bool SetMzTolerance(double mzToleranceIn)
        {
            if (mzToleranceIn < 0.0)
            {
                _mzTolerance = DefaultMzTolerance;
                return false;
            }
            _mzTolerance = mzToleranceIn;
            return true;
        }

        internal bool SetDoChargeStateTraces(bool doChargeStateTracesIn)
        {
            // Returns the previous setting so a caller can restore it.
            bool doChargeStateTracesOut = _doChargeStateTraces;
            _doChargeStateTraces = doChargeStateTracesIn;
            return doChargeStateTracesOut;
        }

        public bool SpecifyRTRange(double startRT, double stopRT)
        {
            // A reversed range is rejected and the current range stays unchanged; equal start and
            // stop are accepted.
            if (startRT > stopRT)
            {
                return false;
            }
            _startRT = startRT;
            _stopRT = stopRT;
            _haveRTRange = true;
            return true;
        }

        public bool ResetRTRange()
        {
            // Zeroing the bounds matters even though _haveRTRange is cleared, because the scan
            // limits used by DoRestrictRTRange read _startRT and _stopRT directly.
            _startRT = 0.0;
            _stopRT = 0.0;
            _haveRTRange = false;
            return true;
        }

        // generate traces for Xtract component results
        public Dictionary<string, ComponentXICData> PrepareXICs(IRawData rawDataIn, CollectionGroupResultData<ItemResultDataXtract> xtractComponents, double mzToleranceIn)
        {
            // Xtract results are matched against centroided scan data.
            this._deconvolutionType = 0;

            var chargestateData = new List<ChargeStateInfo>();
            var componentData = new List<ComponentInfo>();
            for (var i = 0; i < xtractComponents.Count; i++)
            {
                double sumIntensity = 0.0;
                var relativeAbundance = new List<double>();
                List<ItemResultDataXtract> xtractChargeStates = xtractComponents[i].ItemResultDataList;
                for (int j = 0; j < xtractChargeStates.Count; j++)
                {
                    // A component's charge-state intensities are summed so the profile below can
                    // express each one as a fraction of the total.
                    sumIntensity += xtractChargeStates[j].SumIntensity;
                    relativeAbundance.Add(xtractChargeStates[j].SumIntensity);
                    // Each charge state records its component's list position i and its own
                    // position j; its per-scan sums start at zero and are filled in by
                    // GenerateTraces.
                    ChargeStateInfo cstate = new ChargeStateInfo
                    {
                        iComponentID = i,
                        iChargeStateID = j,
                        mz = xtractChargeStates[j].MostAbundantMz,
                        sumIntensity = 0.0,
                        nPoints = 0
                    };
                    chargestateData.Add(cstate);
                }
                // Normalisation example: intensities 2, 6 and 2 sum to 10 and become 0.2, 0.6 and
                // 0.2. With a zero sum the raw values are kept, which avoids division by zero.
                if (sumIntensity > 0.0)
                {
                    for (int j = 0; j < relativeAbundance.Count; j++)
                    {
                        relativeAbundance[j] = relativeAbundance[j] / sumIntensity;
                    }
                }
                ComponentInfo comp = new ComponentInfo
                {
                    ComponentID = xtractComponents[i].ComponentID,
                    ID = xtractComponents[i].ID,
                    nChargeStates = relativeAbundance.Count,
                    startRT = xtractComponents[i].StartRT,
                    stopRT = xtractComponents[i].StopRT,
                    profile = new List<double>()
                };
                comp.profile.AddRange(relativeAbundance);
                componentData.Add(comp);
            }
            // Charge states of all components are pooled and sorted by m/z because GenerateTraces
            // matches them to scan points in one ascending sweep.
            chargestateData.Sort(delegate(ChargeStateInfo x, ChargeStateInfo y)
            {
                return x.mz.CompareTo(y.mz);
            });

            return GenerateTraces(rawDataIn, componentData, chargestateData, mzToleranceIn);
        }

        // generate traces for ReSpect component results
        public Dictionary<string, ComponentXICData> PrepareXICs(IRawData rawDataIn, CollectionGroupResultData<ItemResultDataReSpect> reSpectComponents, double mzToleranceIn)
        {
            // ReSpect results are matched against segmented scan data; the steps below mirror the
            // Xtract overload, using each charge state's Intensity and Mz.
            this._deconvolutionType = 1;

            var chargestateData = new List<ChargeStateInfo>();
            var componentData = new List<ComponentInfo>();
            for (var i = 0; i < reSpectComponents.Count; i++)
            {
                double sumIntensity = 0.0;
                var relativeAbundance = new List<double>();
                List<ItemResultDataReSpect> reSpectChargeStates = reSpectComponents[i].ItemResultDataList;
                for (int j = 0; j < reSpectChargeStates.Count; j++)
                {
                    sumIntensity += reSpectChargeStates[j].Intensity;
                    relativeAbundance.Add(reSpectChargeStates[j].Intensity);
                    ChargeStateInfo cstate = new ChargeStateInfo
                    {
                        iComponentID = i,
                        iChargeStateID = j,
                        mz = reSpectChargeStates[j].Mz,
                        sumIntensity = 0.0,
                        nPoints = 0
                    };
                    chargestateData.Add(cstate);
                }
                if (sumIntensity > 0.0)
                {
                    for (int j = 0; j < relativeAbundance.Count; j++)
                    {
                        relativeAbundance[j] = relativeAbundance[j] / sumIntensity;
                    }
                }
                ComponentInfo comp = new ComponentInfo
                {
                    ComponentID = reSpectComponents[i].ComponentID,
                    ID = reSpectComponents[i].ID,
                    nChargeStates = relativeAbundance.Count,
                    startRT = reSpectComponents[i].StartRT,
                    stopRT = reSpectComponents[i].StopRT,
                    profile = new List<double>()
                };
                comp.profile.AddRange(relativeAbundance);
                componentData.Add(comp);
            }
            // Same ascending m/z sort, required by the sweep in GenerateTraces.
            chargestateData.Sort(delegate(ChargeStateInfo x, ChargeStateInfo y)
            {
                return x.mz.CompareTo(y.mz);
            });

            return GenerateTraces(rawDataIn, componentData, chargestateData, mzToleranceIn);
        }


        // common code for calculating the XIC traces
        public Dictionary<string, ComponentXICData> GenerateTraces(IRawData rawDataIn, List<ComponentInfo> componentInfo, List<ChargeStateInfo> chargeStateInfo, double mzToleranceIn)
        {
            // Returns null when either list is null or empty, for example when no component has
            // any charge state; the later unconditional use of the first charge state relies on
            // this check.
            if (componentInfo.IsNullOrEmpty() || chargeStateInfo.IsNullOrEmpty())
            {
                return null;
            }
            int nComponents = componentInfo.Count;
            // A tolerance of zero or less, as GenerateXICs passes, keeps the one set by SetMzTolerance.
            double mzTolerance = (mzToleranceIn > 0.0 ? mzToleranceIn : _mzTolerance);

            // find the most abundant charge state within each component
            int[] mostAbundantChargeStates = new int[nComponents];
            int[] chargeStates = new int[nComponents];
            for (int iComponent = 0; iComponent < nComponents; iComponent++)
            {
                if (componentInfo[iComponent].profile.IsNullOrEmpty())
                {
                    chargeStates[iComponent] = 0;
                    mostAbundantChargeStates[iComponent] = 0;
                }
                else
                {
                    // find the charge state with the highest relative abundance
                    chargeStates[iComponent] = componentInfo[iComponent].profile.Count;
                    double maximumRelativeAbundance = -1.0;
                    for (int iChargeState = 0; iChargeState < componentInfo[iComponent].profile.Count; iChargeState++)
                    {
                        if (componentInfo[iComponent].profile[iChargeState] >= maximumRelativeAbundance)
                        {
                            maximumRelativeAbundance = componentInfo[iComponent].profile[iChargeState];
                            mostAbundantChargeStates[iComponent] = iChargeState;
                        }
                    }
                }
            }

            // scan limits from the Header
            _firstScanFromHeader = rawDataIn.RunHeader.FirstSpectrum;
            _lastScanFromHeader = rawDataIn.RunHeader.LastSpectrum;

            // traces
            int firstScanNumber = _firstScanFromHeader;
            // Example: header spectra 1 to 1000 give 1000 scans, read with offsets 0 to 999.
            int numberOfScans = _lastScanFromHeader + 1 - _firstScanFromHeader;

            // scanIndex maps each trace position to its scan offset. Scans lacking the needed data
            // are skipped, so the two can differ, which is why the RT limits below are kept as
            // scan offsets.
            List<int> scanIndex = new List<int>();
            List<double[]> componentRetentionTimes = new List<double[]>();
            List<double[]> componentRelativeAbundance = new List<double[]>();

            // startIndex becomes the first scan offset whose start time exceeds _startRT, and
            // stopIndex the last offset whose start time is below _stopRT; each stays -1 when no
            // scan qualifies.
            int startIndex = -1;
            int stopIndex = -1;
            for (int iScan = 0; iScan < numberOfScans; iScan++)
            {
                int scanNumber = firstScanNumber + iScan;

                // get the scan statistics
                var scan = Scan.FromFile(rawDataIn, scanNumber);

                double retentionTime = scan.ScanStatistics.StartTime;
                if (retentionTime > this._startRT && startIndex < 0)
                {
                    startIndex = iScan;
                }
                if (retentionTime < this._stopRT)
                {
                    stopIndex = iScan;
                }

                // get the data, Xtract results are centroided data, ReSpect results are segmented data
                var centroidMasses = scan.CentroidScan.Masses;
                var centroidIntensities = scan.CentroidScan.Intensities;
                var segmentedPostions = scan.SegmentedScan.Positions;
                var segmentedIntensities = scan.SegmentedScan.Intensities;

                // check we have the correct type of results, Xtract = centroided, ReSpect = segmented
                if (_deconvolutionType == 0)
                {
                    // A scan without the data type the results came from contributes no trace
                    // point.
                    if (centroidMasses is null)
                    {
                        continue;
                    }
                }
                else
                {
                    if (segmentedPostions is null)
                    {
                        continue;
                    }
                }

                int nPoints = (this._deconvolutionType == 0 ? centroidMasses.Length : segmentedPostions.Length);
                int iChargeState = 0;
                // Holds the m/z of the charge state currently being matched, starting from the
                // lowest because the list is sorted.
                double mostAbundantChargeStateMz = chargeStateInfo[iChargeState].mz;
                // Clear the previous scan's sums so each scan's totals stand alone.
                foreach (var cs in chargeStateInfo)
                {
                    cs.sumIntensity = 0.0;
                    cs.nPoints = 0;
                }

                // Sweep the scan points, taken in ascending m/z order, against the sorted charge
                // states. lastMatchedPoint keeps the last point seen below the current window, so
                // when the sweep moves to the next charge state it rewinds there, and points in
                // overlapping windows are counted for both charge states.
                int lastMatchedPoint = 0;
                int iPoint = 0;
                while (iPoint < nPoints)
                {
                    double mz;
                    double intensity;
                    if (this._deconvolutionType == 0)
                    {
                        mz = centroidMasses[iPoint];
                        intensity = centroidIntensities[iPoint];
                    }
                    else
                    {
                        mz = segmentedPostions[iPoint];
                        intensity = segmentedIntensities[iPoint];
                    }
                    if (mz < mostAbundantChargeStateMz - mzTolerance)
                    {
                        lastMatchedPoint = iPoint;
                    }
                    else if (mz > mostAbundantChargeStateMz + mzTolerance)
                    {
                        // Example with tolerance 0.5 and charge states at 1000.0 and 1000.6: a
                        // point at 1000.3 is added to the first window, 999.5 to 1000.5. A point
                        // at 1000.7 then moves the sweep to the second charge state and rewinds,
                        // so 1000.3 is also added to the window 1000.1 to 1001.1.
                        iChargeState++;
                        if (iChargeState >= chargeStateInfo.Count)
                        {
                            // Points above the last charge state's window cannot match anything,
                            // so the rest of the scan is skipped.
                            break;
                        }
                        iPoint = lastMatchedPoint;
                        mostAbundantChargeStateMz = chargeStateInfo[iChargeState].mz;
                        chargeStateInfo[iChargeState].sumIntensity = 0.0;
                        chargeStateInfo[iChargeState].nPoints = 0;
                    }
                    else
                    {
                        chargeStateInfo[iChargeState].sumIntensity += intensity;
                        chargeStateInfo[iChargeState].nPoints++;
                    }
                    iPoint++;
                }

                // record the data
                scanIndex.Add(iScan);
                // One row per kept scan, indexed by component; a component without any charge
                // state keeps time 0 in every row.
                componentRetentionTimes.Add(new double[nComponents]);
                componentRelativeAbundance.Add(new double[nComponents]);
                int maxIndex = scanIndex.Count - 1;
                for (int j = 0; j < chargeStateInfo.Count; j++)
                {
                    var iComponent = chargeStateInfo[j].iComponentID;
                    componentRetentionTimes[maxIndex][iComponent] = retentionTime;
                    // A component's value for this scan is the sum of all its charge states'
                    // matched intensities, so the trace follows total intensity, not the
                    // normalised profile.
                    componentRelativeAbundance[maxIndex][iComponent] += chargeStateInfo[j].sumIntensity;
                }
            }

            // now we have all the data organized, build the XICs
            var xicTime = new List<double[]>();
            var xicIntensity = new List<double[]>();

            // The per-scan rows are transposed into one time array and one intensity array per
            // component, all of the same length.
            int nPointsInTraces = scanIndex.Count;
            for (int i = 0; i < nComponents; i++)
            {
                xicTime.Add(new double[nPointsInTraces]);
                xicIntensity.Add(new double[nPointsInTraces]);
            }

            for (int i = 0; i < nPointsInTraces; i++)
            {
                int ii = scanIndex[i];
                // ii is a scan offset, the same unit as startIndex and stopIndex, so the
                // comparison holds even when scans were skipped; excluded points stay 0 in both
                // arrays.
                if (DoRestrictRTRange && (ii < startIndex || ii > stopIndex))
                {
                    continue;
                }
                for (int j = 0; j < nComponents; j++)
                {
                    xicTime[j][i] = componentRetentionTimes[i][j];
                    xicIntensity[j][i] = componentRelativeAbundance[i][j];
                }
            }
            // detect peaks and calculate the area under each peak
            LargeMoleculePeakDetector peakDetector = new LargeMoleculePeakDetector
            {
                DoAutoPeakIntensity = false,
                DoAutoSmoothing = false,
                DoSmoothing = true,
                MaximumNumberOfPeaksToDetect = _maximumNumberOfPeaksToDetect,
                RelativePeakIntensity = 5.0,
                SmoothingPoints = 5,
                SmoothRepeat = 3
            };

            var xicData = new Dictionary<string, ComponentXICData>();
            for (int j = 0; j < nComponents; j++)
            {
                // The full trace is kept for the result; peak detection below uses only a window
                // of it.
                var xicsSignal = new Signal[] { Signal.FromTimeAndIntensity(xicTime[j], xicIntensity[j]) };

                ItemCollection<Peak> peaks = null;
                var iSelectedPeak = -1;
                if (_doFindXICPeaks)
                {
                    // jMinus and jPlus end as the last trace positions whose time is below the
                    // component's startRT and stopRT respectively, or 0 when there is none.
                    int jMinus = 0;
                    int jPlus = 0;
                    for (int i = 0; i < xicTime[j].Length; i++)
                    {
                        if (xicTime[j][i] < componentInfo[j].startRT)
                        {
                            jMinus = i;
                        }
                        if (xicTime[j][i] < componentInfo[j].stopRT)
                        {
                            jPlus = i;
                        }
                    }
                    jMinus = Math.Max(((jMinus + jPlus) / 2) - _jMinus, 0);
                    // The window is clamped to the trace end: a 1000-point trace with the window
                    // starting at 700 yields only 300 points.
                    int nPts = Math.Min(_nPlus, xicTime[j].Length - jMinus);

                    Signal[] xicSignal = { Signal.FromTimeAndIntensity(xicTime[j].Skip(jMinus).Take(nPts).ToArray(), xicIntensity[j].Skip(jMinus).Take(nPts).ToArray()) };

                    // autopeak the XIC
                    peaks = peakDetector.DetectPeaksInSignal(xicSignal[0]);

                    // find the highest peak within the RT range
                    double maximumPeakIntensity = 0.0;
                    for (int k = 0; k < peaks.Count; k++)
                    {
                        var leftPeakRT = peaks[k].Left.RetentionTime;
                        var rightPeakRT = peaks[k].Right.RetentionTime;
                        // When an RT range is set, only peaks overlapping it are candidates.
                        if (_haveRTRange && (rightPeakRT < _startRT || leftPeakRT > _stopRT))
                        {
                            continue;
                        }
                        var peakIntensity = peaks[k].Apex.HeightAboveBaseline;
                        // Because the comparison is >= and the running maximum starts at 0, the
                        // later of equal-height peaks wins and a peak with negative height above
                        // baseline is never chosen. With no candidate, iSelectedPeak stays -1.
                        if (peakIntensity >= maximumPeakIntensity)
                        {
                            maximumPeakIntensity = peakIntensity;
                            iSelectedPeak = k;
                        }
                    }
                }
                // With no peak selected, Area and RT stay 0 and Peak stays null.
                var xicArea = 0.0;
                var xicRT = 0.0;

                // use peak based XIC values
                Peak xicPeak = null;
                if (_doFindXICPeaks)
                {
                    if (iSelectedPeak >= 0 && peaks != null)
                    {
                        // calculate the area
                        xicPeak = peaks[iSelectedPeak];
                        // The area is integrated over the full trace between the selected peak's
                        // left and right retention times, not over the detection window.
                        var leftBoundary = xicPeak.Left.RetentionTime;
                        var rightBoundary = xicPeak.Right.RetentionTime;
                        xicRT = xicPeak.Apex.RetentionTime;
                        for (int i = 0; i < xicTime[j].Length; i++)
                        {
                            if (_doUseRTRange)
                            {
                                if (!_haveRTRange || leftBoundary > xicTime[j][i] || xicTime[j][i] > rightBoundary)
                                {
                                    continue;
                                }
                            }
                            if (i < xicTime[j].Length - 2)
                            {
                                // Trapezoid rule: points (1.0, 10) and (1.1, 30) add 0.5 × (10 +
                                // 30) × 0.1 = 2.0.
                                xicArea += 0.5 * (xicIntensity[j][i + 1] + xicIntensity[j][i]) * (xicTime[j][i + 1] - xicTime[j][i]);
                            }
                        }
                    }
                }
                else
                {
                    // use time based XIC values
                    double xicIntensityMaximum = 0.0;
                    // Without peak detection, the area and the time of highest intensity come from
                    // the trace points directly; when _doUseRTRange is set, only points inside the
                    // specified RT range count.
                    for (int i = 0; i < xicTime[j].Length; i++)
                    {
                        if (_doUseRTRange)
                        {
                            if (!_haveRTRange || this._startRT > xicTime[j][i] || xicTime[j][i] > this._stopRT)
                            {
                                continue;
                            }
                        }

                        // calculate the area
                        if (i < xicTime[j].Length - 2)
                        {
                            xicArea += 0.5 * (xicIntensity[j][i + 1] + xicIntensity[j][i]) * (xicTime[j][i + 1] - xicTime[j][i]);
                        }

                        // find the maximum RT
                        if (xicIntensityMaximum <= xicIntensity[j][i])
                        {
                            // With <=, the last of several equal maxima sets the RT.
                            xicIntensityMaximum = xicIntensity[j][i];
                            xicRT = xicTime[j][i];
                        }
                    }
                }

                // No per-charge-state traces are built here, so this stays null.
                List<ChargeStateXICData> chargeStateXIC = null;

                string componentID = componentInfo[j].ComponentID;
                ComponentXICData data = new ComponentXICData
                {
                    Area = xicArea,
                    RT = xicRT,
                    Peak = xicPeak,
                    XICTrace = xicsSignal,
                    ChargeStateXICTraces = chargeStateXIC
                };
                // Dictionary.Add throws on a repeated key, so every ComponentID in the input must
                // be unique.
                xicData.Add(componentID, data);
            }
            return xicData;
        }
    }
}
