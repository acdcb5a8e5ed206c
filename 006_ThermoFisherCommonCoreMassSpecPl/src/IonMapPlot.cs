using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// This class extends MapPlot and tries to conform to the common interface.
    /// </summary>
    public class IonMapPlot : MapPlot
    {
        #region Constants

        private const int SFms2 = 2;
        private const int SFms10 = 10;
        private const double Tolerance = 1.0;  // Range to find precursor mass

        #endregion

        #region Data Members
        private int _order = SFms2;
        private int _cachedOrder;
        /// <summary>
        /// One entry per MS order 2 to 10, so order n lives at index n - 2; entries beyond index 8
        /// are never used.
        /// </summary>
        private readonly RangeInfo[] _massLimits = new RangeInfo[MaxPrecursors]; // Max order of any instruments we will run
        private double _baseOfFile;
        private float[][] _peaksTable;
        private GraphicsScan[] _rawScans;
        private double[] _scanTime;
        private int _peaks;
        private int _totalTraces;
        private bool _dataValid;

        /// <summary>
        /// "MaxPrecursors" comes in part from the fact that a user can click on a product m/z
        /// on a product m/z spectrum and then see the corresponding precursor m/z spectrum.
        /// If they click on a peak in that spectrum, another product spectrum comes up, and
        /// so on. In theory these four-dimensional data could be viewed this way as many times
        /// as the user wished but practically they are limited to 10, 15, ... precursor spectra.
        /// The expense (we thought) would be to allow them to do this 100, 1000, ... times.
        /// The memory cost is therefore only per level of precursor spectral depth at double
        /// precision, a JIT-created array of 8 bytes.
        /// </summary>
        private const int MaxPrecursors = 15;

        private double _productStartMass;
        private double _productEndMass;
        #endregion Data Members

        #region Public functions


        public int MSOrder
        {
            get { return _order; }
            set { _order = value; }
        }

        public IonMapPlot()
        {
            Style = MapStyleEnums.Style.ColoredSeparate;
            Layout = MapLayout.Density;
        }

        public IonMapPlot(IonMapPlot newIonMap)
          : base(newIonMap)
        {
            if (newIonMap != null)
            {
                _productStartMass = newIonMap._productStartMass;
                _productEndMass = newIonMap._productEndMass;
            }
        }

        public void PrepareData(IonMapDataSourceBase source)
        {
            if (source == null)
            {
                return;
            }
            ReadAllTraces(source);

            if (source.MassSpecData && BaseOfFile)
            {
                NormalizeTo = _baseOfFile;
            }
        }

        public override void Draw(Graphics graphics)
        {
            RightAxisType = CursorRegion.CursorInputType.CursorProductMass;

            // Assumes MSOrder is 2 to 10; any other value reads outside the used entries or
            // throws.
            RangeInfo range = _massLimits[MSOrder - 2];

            // Fix range if not already valid (should not happen)
            if (_productStartMass < range._minProduct)
            {
                _productStartMass = range._minProduct;
            }
            if (_productEndMass > range._maxProduct)
            {
                _productEndMass = range._maxProduct;
            }
            if (_productEndMass < _productStartMass)
            {
                _productEndMass = range._maxProduct;
            }

            // Don't draw a range of 0 (e.g. something like prod 299.998 to 299.999 will appear to be 0 in the button)
            if ((int)(1000.0 * _productStartMass) == (int)(1000.0 * _productEndMass))
            {
                return;
            }

            // The precursor masses stored in _scanTime serve as the X values of the map.
            SetTraces(_peaks, _productStartMass, _productEndMass, range._minProduct, _peaksTable, _scanTime,
              CursorRegion.TraceType.IonMapTrace, CursorRegion.CursorInputType.CursorPrecursorMass);

            base.Draw(graphics);
        }

        #endregion

        private void Clear()
        {
            _peaksTable = null;
            _scanTime = null;
            _rawScans = null;
            _baseOfFile = 0.0;
            _dataValid = false;
        }

        /// <summary>
        /// When they click from plot to plot UpdateRangePlotLimits gets called to set the x range of 
        /// the new plot to cover the full range of what is in the file.
        /// </summary>
        protected override void UpdateRangePlotLimits()
        {
            // Orders outside 2 to 10 have no mass-limit entry, so the plot limits are left alone.
            if (MSOrder < 2 || MSOrder > 10)
            {
                return;
            }
            if (_dataValid)
            {
                RangeInfo range = _massLimits[MSOrder - 2];
                if (XAxisDataStart != range._minPrecursor || XAxisDataEnd != range._maxPrecursor)
                {
                    if (IsPlotFromStart)
                    {
                        XAxisDataStart = range._minPrecursor;
                    }
                    if (IsPlotToEnd)
                    {
                        XAxisDataEnd = range._maxPrecursor;
                    }
                }
            }
        }

        public override bool RangeFull()
        {
            if (MSOrder < 2 || MSOrder > 10)
            {
                return false;
            }

            if (_dataValid) // Valid
            {
                RangeInfo range = _massLimits[MSOrder - 2];
                if (XAxisDataStart != range._minPrecursor || XAxisDataEnd != range._maxPrecursor)
                {
                    XAxisDataStart = range._minPrecursor;
                    XAxisDataEnd = range._maxPrecursor;
                    return true;
                }
            }
            else
            {
                // The range -2 to -1 marks "no data"; ReadAllTraces checks for -2 to reset the
                // range once data is valid.
                XAxisDataStart = -2;
                XAxisDataEnd = -1;  // This is an EMPTY range
            }

            return false;
        }

        public bool SetProductMassRange(DoubleRange range)
        {
            _productStartMass = range.Low;
            _productEndMass = range.High;
            return true;
        }

        public DoubleRange GetPrecursorRange()
        {
            return new DoubleRange(XAxisDataStart, XAxisDataEnd);
        }

        /// <summary>
        /// property to expose limits, so they can be used to calculate width of the file
        /// </summary>
        public DoubleRange MassLimits
        {
            get
            {
                DoubleRange temp = new DoubleRange(0, 0);

                // Unlike Draw, this checks the order first and falls back to 0 to 200 for an order
                // with no limits.
                if (SFms2 <= _order && _order <= SFms10)
                {
                    temp.Low = _massLimits[MSOrder - 2]._minProduct;
                    temp.High = _massLimits[MSOrder - 2]._maxProduct;
                }
                else
                {
                    temp.Low = 0.0;
                    temp.High = 200.0;
                }
                return temp;
            }
        }

        public DoubleRange ProductMassRange
        {
            get { return new DoubleRange(_productStartMass, _productEndMass); }
        }

        private void ReadAllTraces(IonMapDataSourceBase source)
        {
            // Skips re-reading only when the source is unchanged, the MS order is the same, and
            // scans are already loaded.
            if (source.Same && _order == _cachedOrder && _rawScans != null)
            {
                return;
            }

            // Set before the data is read, so a source that fails the checks below is still
            // treated as already read until Same is cleared again.
            source.Same = true;
            _cachedOrder = _order;

            //if not valid, start over
            Clear();

            if (_order < SFms2 || _order > SFms10)
            {
                // Valid values are 2,3,...10
                return;
            }

            InitializePrecursorMassLimits();

            XAxisName = "Precursor m/z";
            SetZAxisRelativeLabels("Product m/z");

            var index = 0;
            var sortArray = new List<SortStruct>(100);

            // Determine the number of peaks in the range
            _peaks = 0;
            var peakCount = 0;

            //actually gather the masses and indices for each mass
            var badScan = CalculateMassLimitsForFile(source, sortArray, ref peakCount);

            //now we've done our calcs, now get the actual X axis range

            var limits = MassLimits;

            //don't draw a range of 0.
            //something like prod 299.998 to 299.999 will appear to be 0 in the button.
            if ((int)(limits.Low * 1000.0) == (int)(limits.High * 1000.0))
            {
                return;
            }

            if (peakCount == 0)
            {
                return;
            }

            //sort array so everything comes out in accending order
            if (badScan)
            {
                // The comparer sorts ascending; List.Sort is not stable, so scans with equal
                // masses may change their relative order.
                IComparer<SortStruct> comparer = new CompareMasses();
                sortArray.Sort(comparer);
            }

            var multipleIndexes = new List<SortStruct>(25);

            var previousMassStamp = -1.0;
            var previousMassStampCount = 0;
            // Counts distinct precursor masses in _peaks; each run of repeats is recorded as mass
            // plus count of extra scans, which ExtractScans merges into one column.
            for (index = 0; index < peakCount; index++)
            {
                //see if this is a multiple
                if (previousMassStamp == sortArray[index]._massStamp)
                {
                    // The count is of extra scans beyond the first; for example three scans at
                    // 500.12 record a count of 2.
                    previousMassStampCount++;
                }
                else
                {
                    //this is a new one
                    _peaks++;
                    if (previousMassStampCount != 0)
                    {
                        //so we need to remember how many multiples we had when we come back
                        var point = new SortStruct {_index = previousMassStampCount, _massStamp = previousMassStamp};
                        multipleIndexes.Add(point);
                        previousMassStampCount = 0;
                    }
                    previousMassStamp = sortArray[index]._massStamp;
                }
            }

            if (previousMassStampCount != 0)
            {
                //we had a total for the last point
                var point = new SortStruct {_index = previousMassStampCount, _massStamp = previousMassStamp};
                multipleIndexes.Add(point);
            }

            _rawScans = new GraphicsScan[_peaks];
            for (var i2 = 0; i2 < _peaks; i2++)
            {
                _rawScans[i2] = null;
            }

            //figure out what our y bandwidth is.
            MassBandwidth = 1.0;

            _totalTraces = NumberOfTraces(limits);

            //make arrays for data
            _peaksTable = new float[_totalTraces][];

            _scanTime = new double[_peaks];

            for (var index2 = 0; index2 < _totalTraces; index2++)
            {
                // m/z per row
                _peaksTable[index2] = new float[_peaks];
            }

            //note how wide we make things
            var widthOfEachTrace = 1;

            //the bottom of the first trace
            var firstTraceStart = ((int)(limits.Low + 0.5) - 0.5);

            ExtractScans(source, sortArray, peakCount, multipleIndexes, widthOfEachTrace, firstTraceStart);
            _dataValid = true;
            // A range still at the empty marker left by RangeFull is replaced by the real
            // precursor limits now that the data is valid.
            if (XAxisDataStart == -2)
            {
                RangeFull();
            }
        }

        private void ExtractScans(IonMapDataSourceBase source, List<SortStruct> matchedIndexes, int peakCount, List<SortStruct> multipleIndexes, int widthOfEachTrace, double firstTraceStart)
        {
            int indexValue;

            var next = 0;

            var found = 0;
            for (indexValue = 0; indexValue < peakCount; indexValue++)
            {
                // Here _index means a scan number, while in multipleIndexes the same field holds a
                // repeat count.
                _rawScans[found] = source.GetScan(matchedIndexes[indexValue]._index);

                //first we must slave all the peaks into one array
                if (next < multipleIndexes.Count && matchedIndexes[indexValue]._massStamp == multipleIndexes[next]._massStamp)
                {
                    //we have to combine data from multiple peaks
                    for (var merge = multipleIndexes[next]._index; merge != 0; merge--)
                    {
                        // Each merge moves indexValue on by one, so the outer loop continues past
                        // the merged scans.
                        indexValue = ExtractScan(indexValue, found, source, matchedIndexes);
                    }
                    next++;
                }

                if (_rawScans[found].BasePeakIntensity > _baseOfFile)
                {
                    _baseOfFile = _rawScans[found].BasePeakIntensity;
                }
                // The column's X value is its rounded precursor mass, not a time, despite the
                // array's name.
                _scanTime[found] = matchedIndexes[indexValue]._massStamp;
                var points = _rawScans[found].GetReadings(0);
                var pointsInScan = _rawScans[found].GetNumberOfReadings(0);

                var peakPosition = firstTraceStart;

                //skip past the ones that get dumped
                var index2 = 0;
                // Readings below the first trace fall outside every bin and are skipped.
                while (index2 < pointsInScan && points[index2].Position < firstTraceStart)
                {
                    index2++;
                }

                for (var index3 = 0; index3 < _totalTraces; index3++)
                {
                    var nextPeakPosition = peakPosition + widthOfEachTrace;
                    double amount = 0.0;

                    // Adds up the intensity of all readings within each 1 m/z bin; readings above
                    // the last bin are dropped.
                    while (index2 < pointsInScan && points[index2].Position < nextPeakPosition)
                    {
                        amount += points[index2++].Intensity;
                    }
                    _peaksTable[index3][found] = (float)amount;
                    peakPosition = nextPeakPosition;
                }
                found++;
            }
        }

        /// <summary>
        /// Merges the next matched scan into the stored scan.
        /// </summary>
        /// <param name="index">Index into the array of matched indices.</param>
        /// <param name="storedIndex"></param>
        /// <param name="source"></param>
        /// <param name="matchedIndexes">List of match</param>
        /// <returns>The index of the merged scan.</returns>
        private int ExtractScan(int index, int storedIndex, IonMapDataSourceBase source, List<SortStruct> matchedIndexes)
        {
            index = index + 1;
            var scan = source.GetScan(matchedIndexes[index]._index);

            // Merges two position-sorted reading lists into one sorted list; equal positions take
            // the second scan's point first.
            var points1 = _rawScans[storedIndex].GetReadings(0).PointsArray();
            var points2 = scan.GetReadings(0).PointsArray();
            var allPointsLength = points1.Length + points2.Length;
            var allPoints = new PeaksPoint[allPointsLength];
            int i1 = 0, i2 = 0, i = 0;
            while (i < allPointsLength)
            {
                if (i1 < points1.Length)
                {
                    var a = points1[i1].Position;
                    if (i2 < points2.Length)
                    {
                        var b = points2[i2].Position;
                        if (a < b)
                        {
                            allPoints[i++] = points1[i1++];
                        }
                        else
                        {
                            allPoints[i++] = points2[i2++];
                        }
                    }
                    else
                    {
                        allPoints[i++] = points1[i1++];
                    }
                }
                else
                {
                    allPoints[i++] = points2[i2++];
                }
            }
            var readings1 = new PeaksPointArray();
            readings1.PointsArray(allPoints);
            _rawScans[storedIndex].Segments = 1;
            // The merged readings become the one segment of the stored scan, and its mass range is
            // widened to cover both scans.
            _rawScans[storedIndex].SetReadings(readings1, readings1.Length, 0);
            _rawScans[storedIndex].LowMass = Math.Min(_rawScans[storedIndex].LowMass, scan.LowMass);
            _rawScans[storedIndex].HighMass = Math.Max(_rawScans[storedIndex].HighMass, scan.HighMass);
            return index;
        }

        private bool CalculateMassLimitsForFile(IonMapDataSourceBase source, List<SortStruct> matchedIndexes, ref int peakCount)
        {
            bool twoSpectraMatched = false;
            for (var index = source.FirstSpectrum; index <= source.LastSpectrum; index++)
            {
                var scan = source.GetIndex(index);
                var precMass = source.GetPrecursorMasses(scan);
                var order = precMass.MSOrder;
                if (SFms2 <= order && order <= SFms10)
                {
                    var mass = precMass.PrecursorMass(precMass.MSOrder - 2);

                    //round to two decimal places
                    mass *= 100.0;
                    // Rounds to two decimals; for example 500.126 becomes 50013 hundredths, giving
                    // 500.13. Scans this close share one column.
                    mass = (int)(mass + 0.5);
                    mass /= 100;

                    //remember min and max for each order of spectra
                    var range = _massLimits[order - 2];

                    if (range._minPrecursor > mass)
                    {
                        range._minPrecursor = mass;
                    }
                    if (range._maxPrecursor < mass)
                    {
                        range._maxPrecursor = mass;
                    }
                    if (range._minProduct > scan.LowMass)
                    {
                        range._minProduct = scan.LowMass;
                    }
                    if (range._maxProduct < scan.HighMass)
                    {
                        range._maxProduct = scan.HighMass;
                    }
                    _massLimits[order - 2] = range;

                    //filter out bad values
                    if (source.PassesFilter(index))
                    {
                        //check to see if it's really in order
                        var point = new SortStruct {_index = index, _massStamp = mass};
                        matchedIndexes.Add(point);
                        // Turns true as soon as one mass is lower than the one before it.
                        twoSpectraMatched = twoSpectraMatched || (peakCount != 0 && matchedIndexes[peakCount - 1]._massStamp > mass);

                        peakCount++;
                    }
                }
            }

            return twoSpectraMatched;
        }

        /// <summary>
        /// Initialize the mass limits so that the first scans found will update them.
        /// </summary>
        private void InitializePrecursorMassLimits()
        {
            for (var i = 0; i < _massLimits.Length; i++)
            {
                // Huge minimums and zero maximums ensure the first scan of each order sets all
                // four limits.
                _massLimits[i]._minPrecursor = _massLimits[i]._minProduct = 1e+100;  // Force update
                _massLimits[i]._maxPrecursor = _massLimits[i]._maxProduct = 0.0;
            }
        }

        /// <summary>
        /// Compares a pair of SortStruct_t's. Reverses the usual arg1 - arg2 results.
        /// </summary>
        internal class CompareMasses : IComparer<SortStruct>
        {
            #region IComparer<SortStruct> Members

            /// <summary>
            /// Gives ascending order by mass; equal masses compare as 0.
            /// </summary>
            int IComparer<SortStruct>.Compare(SortStruct arg1, SortStruct arg2)
            {
                var retValue = 1;
                if (arg1._massStamp == arg2._massStamp)
                {
                    retValue = 0;
                }
                else if (arg1._massStamp < arg2._massStamp)
                {
                    retValue = -1;
                }

                return retValue;
            }
            #endregion
        }

        private struct RangeInfo
        {
            public double _minPrecursor;
            public double _maxPrecursor;
            public double _minProduct;
            public double _maxProduct;
        }

        private struct SortStruct
        {
            public int _index;
            public double _massStamp;
        }

        protected void SetTraces(int numberOfScans, double startMass, double endMass, double lowestMass, float[][] data, double[] scanTime, CursorRegion.TraceType traceType, CursorRegion.CursorInputType xType)
        {
            // New range; make and use a new set of arrays
            var totalTraces = NumberOfTraces(new DoubleRange(startMass, endMass));

            InitTraceList(numberOfScans, totalTraces, startMass, endMass, scanTime);

            // The result is one less than the trace count, so it is zero-based: the number of 1
            // m/z traces below the start mass.
            var startTrace = NumberOfTraces(new DoubleRange(lowestMass, _startMass)) - 1;

            _lowMass = (int)(_startMass + 0.5);
            _highMass = (int)(_lowMass + (totalTraces - 1) * MassBandwidth);
            if (_highMass > _endMass && _endMass > _lowMass)
            {
                _highMass = endMass;
            }
            // Create MapDataTraces from data
            CreateTracesFromData(numberOfScans, data, traceType, xType, startTrace);
        }

        public GraphicsScan CreateProductScan(double parentMass)
        {
            var index = -1;
            double closestMass = 0;
            for (var i = 0; i < _peaks; i++)
            {
                // Picks the stored scan whose precursor mass is nearest; on a tie the earliest
                // wins. Returns null when nothing is loaded.
                if (closestMass > Math.Abs(parentMass - _scanTime[i]) || index == -1)
                {
                    closestMass = Math.Abs(parentMass - _scanTime[i]);
                    index = i;
                }
            }

            if (index != -1)
            {
                return _rawScans[index];
            }

            return null;
        }
        public GraphicsScan CreatePrecursorScan(double productMass)
        {
            var points = new List<PeaksPoint>(50);
            var scans = 0;
            var first = -1;
            var lowest = 100000.0;
            double highest = 0.0;
            const double MASS_TOLERANCE = 1.0;

            for (var i = 0; i < _peaks; i++)
            {
                var scan = _rawScans[i];
                var pointsInScan = scan.GetNumberOfReadings(0);
                var points2 = scan.GetReadings(0);
                var found = false;
                while (pointsInScan-- != 0)
                {
                    // Includes every reading within 1 m/z of the product mass, and plots it at the
                    // precursor mass of its scan.
                    if (points2[pointsInScan].Position >= productMass - MASS_TOLERANCE &&
                        points2[pointsInScan].Position <= productMass + MASS_TOLERANCE)
                    {
                        if (first == -1)
                        {
                            first = i;
                        }
                        var newPoint = points2[pointsInScan];
                        newPoint.Position = _scanTime[i];
                        if (highest < _scanTime[i])
                        {
                            highest = _scanTime[i];
                        }
                        if (lowest > _scanTime[i])
                        {
                            lowest = _scanTime[i];
                        }

                        points.Add(newPoint);

                        found = true;
                    }
                }
                if (found)  // from points loop just above
                {
                    scans++;
                }
            }
            // The padded lowest and highest values are computed but never given to the new scan.
            if (lowest < highest)
            {
                var threshold = (highest - lowest) * 0.05;  // If range too small, make it bigger
                lowest -= threshold;
                highest += threshold;
            }
            else if (lowest == highest)
            {
                lowest -= 5;
                highest += 5;
            }

            var newScan = new GraphicsScan(1);

            var finalPoints = new PeaksPointArray();
            finalPoints.PointsArray(points.ToArray());
            newScan.SetReadings(finalPoints, finalPoints.Length, 0);
            // Low and high mass come from the first and last points in collection order, which
            // follows scan order and, within each scan, descending readings.
            if (finalPoints.Length > 0)
            {
                // Set low and high masses for data
                newScan.LowMass = finalPoints[0].Position;
                newScan.HighMass = finalPoints[finalPoints.Length - 1].Position;
            }

            newScan.IsCentroid = true;

            return newScan;
        }

        public GraphicsScan CreateNeutralLossScan(double neutralLossMass)
        {
            var points = new List<PeaksPoint>(50);
            var scans = 0;
            var first = -1;
            var lowest = 100000.0;
            double highest = 0.0;

            for (var i = 0; i < _peaks; i++)
            {
                var scan = _rawScans[i];
                var pointsInScan = scan.GetNumberOfReadings(0);
                var points2 = scan.GetReadings(0);
                var found = false;
                while (pointsInScan-- != 0)
                {
                    var preCursor = _scanTime[i];
                    var product = points2[pointsInScan].Position;
                    // The neutral loss is precursor mass minus product position, accepted within 1
                    // of the requested loss.
                    var diff = preCursor - product;

                    if (diff >= neutralLossMass - 1.0 && diff <= neutralLossMass + 1.0)
                    {
                        if (first == -1)
                        {
                            first = i;
                        }
                        var newPoint = points2[pointsInScan];
                        newPoint.Position = preCursor;
                        if (highest < preCursor)
                        {
                            highest = preCursor;
                        }
                        if (lowest > preCursor)
                        {
                            lowest = preCursor;
                        }
                        points.Add(newPoint);
                        found = true;
                    }
                }
                if (found)  // from points loop just above
                {
                    scans++;
                }
            }
            if (lowest < highest)
            {
                var threshold = (highest - lowest) * 0.05;  // If range too small, make it bigger
                lowest -= threshold;
                highest += threshold;
            }
            else if (lowest == highest)
            {
                lowest -= 5;
                highest += 5;
            }

            var newScan = new GraphicsScan(1);

            var finalPoints = new PeaksPointArray();
            finalPoints.PointsArray(points.ToArray());
            newScan.SetReadings(finalPoints, finalPoints.Length, 0);
            if (finalPoints.Length > 0)
            {
                // Set low and high masses for data
                newScan.LowMass = finalPoints[0].Position;
                newScan.HighMass = finalPoints[finalPoints.Length - 1].Position;
            }
            newScan.IsCentroid = true;

            return newScan;
        }

    }
}
