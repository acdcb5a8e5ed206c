/*
 * Builds the data grid behind a map plot of scans over time. PrepareData clamps the requested mass
 * range to the source, then ReadAllTraces resets the tables, picks the scans that pass the filter
 * and splits each scan's readings into fixed-width mass bands, storing one value per band and scan
 * in _peaksTable. When MassSpecData is set, a band holds its largest or summed intensity;
 * otherwise it holds the band's average. Draw hands the grid, scan times and mass range to the
 * base class through SetTraces, applies annotations and picks a normalisation before drawing.
 * PrepareData must run before Draw, because Draw reads the tables it fills.
 */
using System;
using System.Drawing;
using static ThermoFisher.CommonCore.MassSpecPlot.CursorRegion;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Draws a Map plot representing a set of scans over a range of time.
    /// Can display base peak or summed peak traces
    /// </summary>
    public class FileMapPlot : MapPlot
    {
        /// <summary>
        /// Gets and sets the mass range of the plot. This should be set before calling PrepareData(Filter)
        /// To set an offset plot mass range, call MapPlot::MassRange
        /// </summary>
        public DoubleRange MassRange
        {
            get
            {
                // Built from the base-class fields _startMass and _endMass, so each get returns a
                // new DoubleRange.
                return new DoubleRange( _startMass, _endMass);
            }
            set
            {
                // Stored as given; PrepareData later clamps both ends to the source's mass range
                // and falls back to the full range if the end ends up below the start.
                _startMass = value.Low;
                _endMass = value.High;
            }
        }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileMapPlot()
        {
        }
        /// <summary>
        /// Copy constructor. Should ensure all member have been copied.
        /// </summary>
        /// <param name="plotToCopy"></param>
        public FileMapPlot(FileMapPlot plotToCopy): base(plotToCopy)
        {
            if (plotToCopy != null)
            {
                // Arrays are assigned by reference, so the new plot shares the scan tables with
                // plotToCopy until either one rebuilds them through PrepareData, which allocates
                // new arrays.
                _baseOfFile = plotToCopy._baseOfFile;
                _firstTraceStart = plotToCopy._firstTraceStart;
                _highestDataMass = plotToCopy._highestDataMass;
                _lowestDataMass = plotToCopy._lowestDataMass;
                _peaks = plotToCopy._peaks;
                _peaksTable = plotToCopy._peaksTable;
                _scanPassedFilter = plotToCopy._scanPassedFilter;
                _scanRead = plotToCopy._scanRead;
                _scanTimeArray = plotToCopy._scanTimeArray;
                _totalTraces = plotToCopy._totalTraces;
                // Sets the base-class _startMass and _endMass from the source plot's values.
                MassRange = plotToCopy.MassRange;
            }
        }
        /// <summary>
        /// Intensity grid indexed as [mass band][filtered scan column], filled by the
        /// Create...Traces methods.
        /// </summary>
        private float[][] _peaksTable;
        /// <summary>
        /// Start time of each scan that passed the filter, in the same column order as _peaksTable.
        /// </summary>
        private double[] _scanTimeArray;
        /// <summary>
        /// Indexed by scan offset from the source's FirstSpectrum, not by column, as is _scanRead.
        /// </summary>
        private bool[] _scanPassedFilter;
        private bool[] _scanRead;
        /// <summary>
        /// Lower mass edge of the first band; band ii ends at _firstTraceStart plus (ii + 1) times
        /// MassBandwidth.
        /// </summary>
        private double _firstTraceStart;
        /// <summary>
        /// Number of scans that passed the filter, which is also the column count of every band
        /// row.
        /// </summary>
        private int _peaks;
        private int _totalTraces;
        /// <summary>
        /// Largest base peak intensity among the filtered scans, used by Draw when BaseOfFile is
        /// set.
        /// </summary>
        private double _baseOfFile = 0;
        /// <summary>
        /// Full mass range of the last prepared source, restored by ResetScaling.
        /// </summary>
        private double _lowestDataMass;
        private double _highestDataMass;

        private void Clear()
        {
            _peaksTable = null;
            _scanTimeArray = null;
            _scanPassedFilter = null;
            _scanRead = null;
        }

        /// <summary>
        /// Sizes all tables for the source. FillDataTables first records every scan's time and
        /// counts the filtered scans into _peaks. Then the band width and _firstTraceStart are
        /// fixed, the band count follows from the source's whole mass range rather than the
        /// requested MassRange, and the filtered scan times are packed into _scanTimeArray.
        /// </summary>
        private void ResetDataTables(MapDataSourceBase data)
        {
            double lowMass = data.LowMass;
            double highMass = data.HighMass;

            int scansInFile = data.Scans;

            Clear();
            double[] allScanTime = new double[scansInFile];
            _scanPassedFilter = new bool[scansInFile];
            _scanRead = new bool[scansInFile];

            _baseOfFile = 0;
            FillDataTables(data, scansInFile, allScanTime);

            // Mass spectrometry data takes the bandwidth the source reports, its first band centred
            // on the whole mass nearest lowMass. PDA data derives a band width from the spacing of
            // its first scan, and that call also sets _firstTraceStart.
            double massBandwidth = (data.MassSpecData) ? data.Bandwidth : GetWidthOfEachTraceForPda(data, lowMass);
            // For example, lowMass 100.3 with a bandwidth of 1 gives (int)100.8 = 100, so the
            // first band runs from 99.5 to 100.5.
            if (data.MassSpecData) _firstTraceStart = (int)(lowMass + 0.5) - (massBandwidth / 2.0);

            MassBandwidth = massBandwidth;
            _totalTraces = NumberOfTraces(new DoubleRange(lowMass, highMass));

            _peaksTable = new float[_totalTraces][];
            // Sized by the filtered count FillDataTables left in _peaks; _peaks is then counted
            // again from zero while the times are packed, ending at the same value.
            _scanTimeArray = new double[_peaks];

            for (int ii = 0; ii < _totalTraces; ii++)
            {
                _peaksTable[ii] = new float[_peaks];
            }

            _peaks = 0;
            for (int ii = 0; ii < scansInFile; ii++)
            {
                if (_scanPassedFilter[ii])
                {
                    _scanTimeArray[_peaks++] = allScanTime[ii];
                }
            }
        }

        /// <summary>
        /// Without a filter, every scan passes and its time comes from StartTime; with a filter,
        /// the time comes from the scan index and PassesFilter decides. Only passing scans raise
        /// _peaks and can raise _baseOfFile.
        /// </summary>
        private void FillDataTables(MapDataSourceBase data, int scansInFile, double[] allScanTime)
        {
            _peaks = 0;
            for (int ii = 0; ii < scansInFile; ii++)
            {
                int scan = ii + data.FirstSpectrum;
                _scanRead[ii] = false;
                if (!data.FilteredData)
                {
                    allScanTime[ii] = data.StartTime(scan);
                    ++_peaks;
                    _scanPassedFilter[ii] = true;

                    GraphicsScan index = data.GetIndex(scan);
                    if (index.BasePeakIntensity > _baseOfFile)
                    {
                        _baseOfFile = index.BasePeakIntensity;
                    }
                    continue;
                }
                else
                {
                    GraphicsScan index = data.GetIndex(scan);
                    allScanTime[ii] = index.StartTime;
                    _scanPassedFilter[ii] = data.PassesFilter(scan);

                    if (_scanPassedFilter[ii])
                    {
                        ++_peaks;
                        if (index.BasePeakIntensity > _baseOfFile)
                        {
                            _baseOfFile = index.BasePeakIntensity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the band width from the spacing of the first scan's first two readings, rounded
        /// and at least 1, and aligns _firstTraceStart to that grid. For readings at 190 and 192
        /// and a minMass of 199.6, the step is 2 and the offset is 200 - 190 = 10. That is five
        /// whole steps, so the first point is 200 and the first band starts at 199. When minMass
        /// rounds to at or below the first reading, or there are fewer than two readings, the first
        /// band starts half a unit below the rounded minMass.
        /// </summary>
        private double GetWidthOfEachTraceForPda(MapDataSourceBase data, double minMass)
        {
            GraphicsScan firstScan = data.GetScan(data.FirstSpectrum);
            double massBandwidth;
            int numOfReadings = firstScan.GetNumberOfReadings(0);
            PeaksPointArray readings = firstScan.GetReadings(0);
            if (numOfReadings > 1)
            {
                double firstPosition = readings[0].Position;
                int positionStep = Math.Max(1, (int)(readings[1].Position - firstPosition + 0.5));
                massBandwidth = positionStep;

                int minIMass = (int)(minMass + 0.5);
                int firstISpacing = (int)(firstPosition + 0.5);
                int offSetIn = minIMass - firstISpacing;
                int firstMassPointIn;
                if (offSetIn > 0)
                {
                    int numOfGoodPoints = offSetIn / positionStep;
                    firstMassPointIn = firstISpacing + (numOfGoodPoints * positionStep);
                    _firstTraceStart = firstMassPointIn - (positionStep / 2.0);
                }
                else
                {
                    firstMassPointIn = (int)(minMass + 0.5);
                    _firstTraceStart = firstMassPointIn - (0.5);
                }
            }
            else
            {
                massBandwidth = 1;
                int firstMassPointIn = (int)(minMass + 0.5);
                _firstTraceStart = firstMassPointIn - 0.5;
            }

            return massBandwidth;
        }

        /// <summary>
        /// Walks the bands in ascending order and consumes peaks in order, so a single pass only
        /// works if positions ascend. Each band takes the largest intensity of the peaks below its
        /// upper edge, and a band with no peaks gets 0. count selects the scan column.
        /// </summary>
        private void CreateBasePeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            int peakArrayLength = scanData.Length;
            double nextTracePosition = _firstTraceStart;
            for (int ii = 0; ii < _totalTraces; ii++)
            {
                nextTracePosition += MassBandwidth;
                double maxIntensity = 0.0;
                // The first peak in a band sets the maximum outright, so a band of negative
                // intensities keeps its largest value rather than 0.
                bool firstPeakOfTrace = false;
                while ((firstPeak < peakArrayLength) && (scanData[firstPeak].Position < nextTracePosition))
                {
                    double thisIntensity = scanData[firstPeak++].Intensity;
                    if (firstPeakOfTrace)
                    {
                        if (thisIntensity > maxIntensity)
                        {
                            maxIntensity = thisIntensity;
                        }
                    }
                    else
                    {
                        firstPeakOfTrace = true;
                        maxIntensity = thisIntensity;
                    }
                }
                _peaksTable[ii][count] = (float)maxIntensity;
            }
        }

        /// <summary>
        /// Same band walk as CreateBasePeakTraces, but each band holds the sum of its intensities.
        /// </summary>
        private void CreateSummedPeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            int peakArrayLength = scanData.Length;
            double nextTracePosition = _firstTraceStart;
            for (int ii = 0; ii < _totalTraces; ii++)
            {
                nextTracePosition += MassBandwidth;
                double sum = 0.0;
                while ((firstPeak < peakArrayLength) && (scanData[firstPeak].Position < nextTracePosition))
                {
                    sum += scanData[firstPeak++].Intensity;
                }
                _peaksTable[ii][count] = (float)sum;
            }
        }

        private void CreateAveragedPeakTraces(int firstPeak, PeaksPointArray scanData, int count)
        {
            int peakArrayLength = scanData.Length;
            double nextTracePosition = _firstTraceStart;
            for (int ii = 0; ii < _totalTraces; ii++)
            {
                nextTracePosition += MassBandwidth;
                double sum = 0.0;
                int pointsInBand = 0;

                while ((firstPeak < peakArrayLength) && (scanData[firstPeak].Position < nextTracePosition))
                {
                    sum += scanData[firstPeak++].Intensity;
                    ++pointsInBand;
                }

                // One point is already its own average and zero points leave 0, so the division
                // happens only for two or more.
                if (pointsInBand > 1)
                {
                    sum = sum / pointsInBand;
                }

                _peaksTable[ii][count] = (float)sum;
            }
        }

        /// <summary>
        /// Rebuilds the tables, then reads each filtered scan's readings into its column. The time
        /// window comes from the first and last filtered scan times, widened by 0.01 on each side.
        /// </summary>
        private void ReadAllTraces(MapDataSourceBase data)
        {
            if (data == null)
                return;

            int scansInFile = data.Scans;

            double lowRangeTime = XAxisDataStart;
            double highRangeTime = XAxisDataEnd;
            bool massSpecOrPda = data.MassSpecData;

            ResetDataTables(data);

            if (_scanTimeArray.Length == 0)
            {
                return;
            }

            lowRangeTime = _scanTimeArray[0];
            highRangeTime = _scanTimeArray[_scanTimeArray.GetLength(0) - 1];

            int firstCount = 0;
            // The time check is skipped when BaseMode is LargestData, unless MassSpecData is set
            // together with BaseOfFile or FixedScale.
            bool readAllScansNoRangeCheck = false;
            if (!(massSpecOrPda && (BaseOfFile || FixedScale))
                &&
                (this.BaseMode == BaseMode.LargestData))
            {
                readAllScansNoRangeCheck = true;
            }

            for (int scan = 0; scan < scansInFile; ++scan)
            {
                // if the scan pass the scan filter
                if (_scanPassedFilter[scan])
                {
                    // FillDataTables resets _scanRead for every scan, so this only stops a scan
                    // being read twice within one call. The time test uses firstCount, the packed
                    // column, not scan.
                    if (_scanRead[scan] == false)
                    {
                        // if this time is in the time range, go and read it
                        if ((readAllScansNoRangeCheck == true)
                            ||
                            ((_scanTimeArray[firstCount] > (lowRangeTime - 0.01)) &&
                             (_scanTimeArray[firstCount] < (highRangeTime + 0.01))))
                        {
                            int selectedSpec = scan + data.FirstSpectrum;
                            GraphicsScan scanData = data.GetScan(selectedSpec);
                            PeaksPointArray peakPointArray = scanData.GetReadings(0);
                            int numberOfPoints = scanData.GetNumberOfReadings(0);

                            int firstPeak = 0;
                            // Skips readings below the first band's lower edge, so the band walk
                            // starts inside the first band.
                            while ((firstPeak < numberOfPoints) &&
                                    (peakPointArray[firstPeak].Position < _firstTraceStart))
                            {
                                ++firstPeak;
                            }

                            if (massSpecOrPda)
                            {
                                if (BasePeakPlot)
                                {
                                    CreateBasePeakTraces(firstPeak, peakPointArray, firstCount);
                                }
                                else
                                {
                                    CreateSummedPeakTraces(firstPeak, peakPointArray, firstCount);
                                }
                            }
                            else
                            {
                                CreateAveragedPeakTraces(firstPeak, peakPointArray, firstCount);
                            }

                            _scanRead[scan] = true;
                        }
                    }
                    // Advances the column for every filtered scan, read or not, keeping columns
                    // aligned with _scanTimeArray.
                    ++firstCount;
                }
            }
            return;
        }

        /// <summary>
        /// Creates and populates the traces of the map plot that are each one trace of a large 2D plot.
        /// Go get the data for display.
        /// </summary>
        /// <param name="data">Data to be displayed in map plot.</param>
        public void PrepareData(MapDataSourceBase data)
        {
            // A missing source or one with no scans leaves the existing tables and mass range
            // untouched.
            if (data == null)
            {
                return;
            }
            if (data.Scans == 0)
            {
                return;
            }

            // Clamps the requested masses to the source: a start of 50 against a LowMass of 100
            // becomes 100. If clamping leaves the end below the start, the full source range is
            // used.
            if (_startMass < data.LowMass)
            {
                _startMass = data.LowMass;
            }
            if (_endMass > data.HighMass)
            {
                _endMass = data.HighMass;
            }

            if ((_endMass < _startMass))
            {
                _endMass = data.HighMass;
                _startMass = data.LowMass;
            }

            ReadAllTraces(data);

            // A range narrower than 0.001 (compared in whole thousandths) stops here after the
            // tables are rebuilt, so the data masses, axis limits and DataPrepared event are not
            // updated.
            if ((int)(_startMass * 1000.0) == (int)(_endMass * 1000.0))
            {
                return;
            }

            _plot3d.FillEdges = data.MassSpecData;
            _lowestDataMass = data.LowMass;
            _highestDataMass = data.HighMass;

            this.XAxisDataMin = XAxisDataStart;
            this.XAxisDataMax = XAxisDataEnd;
            OnDataPrepared(EventArgs.Empty);
            return;
        }

        /// <summary>
        /// Sets the annotations on each of the traces in the plot based on the value in AnnotationList
        /// </summary>
        public void SetAnnotation()
        {
            // Each trace loses its existing labels and receives every label in AnnotationList, so
            // all traces carry the same set.
            if (TraceList != null)
            {
                foreach (TraceBase trace in TraceList)
                {
                    trace.ClearAnnotation();
                    foreach (TextLabel label in this.AnnotationList)
                    {
                        trace.AddAnnotation(label);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the plot by setting the axes and the mass range based on the full data range of the currently displayed data traces.
        /// Thereby the plot will be equal to the full range of the currently displayed data.
        /// </summary>
        public override void ResetScaling()
        {
            // Resets the axes, then returns the mass range to the data range recorded by the last
            // PrepareData that passed its range check.
            RangeFull();
            MassRange = new DoubleRange(_lowestDataMass, _highestDataMass);
        }

        /// <summary>
        /// Draws the plot on the supplied graphics canvas.
        /// </summary>
        /// <param name="graphics">Destination context for drawing the plot.</param>
        public override void Draw(Graphics graphics)
        {
            // SetTraces gets the tables on every draw, before annotations and scaling are applied.
            SetTraces(_peaks, _startMass, _endMass, _lowestDataMass, _peaksTable, _scanTimeArray, TraceType.DefaultTrace, CursorInputType.CursorTime);
            SetAnnotation();
            ResetTracesFixScale();
            // BaseOfFile takes precedence over FixedScale, and both take precedence over the
            // absolute-mode conversion.
            if (BaseOfFile)
            {
                FixedScaleSettings(_baseOfFile);
                NormalizeTo = _baseOfFile;
            }
            else if (FixedScale)
            {
                FixedScaleSettings(NormalizeTo);
            }
            else if (NormalMode == NormalMode.Absolute)
            {
                // Switches absolute mode to percent of base and rescales the Y limits to match.
                // With a base and a maximum of 2,000,000, percentBase is 0.00005 and the maximum
                // becomes 100. A zero base leaves absolute mode in place.
                double baseForTrace = BaseForTrace();
                if (baseForTrace != 0.0)
                {
                    double percentBase = 100.0 / baseForTrace;
                    this.NormalMode = NormalMode.PercentBase;

                    this.YAxisMinimum = this.YAxisMinimum * percentBase;
                    this.YAxisMaximum = this.YAxisMaximum * percentBase;
                }
            }

            base.Draw(graphics);
        }

        /// <summary>
        /// Raised at the end of a PrepareData that passes its range check.
        /// </summary>
        internal event EventHandler<EventArgs> DataPrepared;

        private void OnDataPrepared(EventArgs e)
        {
            if (DataPrepared != null)
            {
                DataPrepared(this, e);
            }
        }
    }
}
