/*
 * Draws a mass spectrum trace as a profile or stick plot, possibly split into several segments,
 * and also builds colour-band rows for image-style ion maps. The first SetPeaks call fills this
 * trace itself, and each later call adds a SegmentTrace whose master is this trace. The indexer,
 * the labelling overrides, the base-locking overrides and Draw all go through that segment list.
 * For band plots, call AllocateBandTable first, because it sets _massBand and _tableLength. Then
 * call FillBandTable once per scan to keep the largest normalised intensity in each band, and
 * finally DrawBand, which turns the table into coloured rectangles through the shared
 * _colorScaler.
 */
namespace ThermoFisher.CommonCore.PlotCore
{
    using ThermoFisher.CommonCore.PlotCore.Interfaces;

    /// <summary>
    ///     Implementation of PeaksTrace where the trace is a spectrum containing fancy coloured legends and shades.
    /// </summary>
    public class SpectrumTrace : PeaksTrace
    {

        /// <summary>
        /// Draw only handles Profile and Stick; Shade falls to the default case and draws nothing
        /// there, and shaded output comes from the band methods.
        /// </summary>
        public enum Style
        {
            Profile,
            Stick,
            Shade
        }

        private Style _style;
        private PlotColor _profileColor;
        private PlotColor _regularColor;
        private PlotColor _saturatedColor;
        private PlotColor _referenceColor;
        private PlotColor _exceptionColor;

        /// <summary>
        /// Holds the shade colours and the gray-scale switch; UseGrayScale and SetShadeColors write
        /// straight into it, and DrawBand builds its colour table from it.
        /// </summary>
        private readonly ColorScaler _colorScaler = new ColorScaler();
        private bool _enhanceDensity;
        private double _enhanceFactor;

        /// <summary>
        /// Segments after the first, so its length is NumberOfSegments - 1; it stays null until
        /// SetPeaks is called a second time.
        /// </summary>
        private SegmentTrace[] _extraSegments;
        /// <summary>
        /// Width of one band in x units, set by AllocateBandTable and read by DrawBand to step
        /// across the plot.
        /// </summary>
        private double _massBand;
        /// <summary>
        /// Number of bands worked out by AllocateBandTable; FillBandTable stops once it reaches
        /// this count.
        /// </summary>
        private int _tableLength;

        /// <summary>
        /// Write-only; it just forwards to the inherited TraceMarker.
        /// </summary>
        public GraphicMarkerList SpectrumTraceMarker
        {
            set { TraceMarker = value; }
        }

        public IonMarkerList SpectrumTraceIonMarker
        {
            set { TraceIonMarker = value; }
        }

        #region Simple Get/Sets

        internal Style SpectrumStyle
        {
            get { return _style; }
            set { _style = value; }
        }

        public bool UseGrayScale
        {
            set { _colorScaler.IsGrayScale = value; }
            get { return _colorScaler.IsGrayScale; }
        }

        public bool EnhanceDensity
        {
            get { return _enhanceDensity; }
            set { _enhanceDensity = value; }
        }

        public double EnhanceFactor
        {
            get { return _enhanceFactor; }
            set { _enhanceFactor = value; }
        }

        /// <summary>
        /// In segmented display mode the x extent is the requested StartRange rather than the
        /// smallest x in the data.
        /// </summary>
        public override double TraceMinimumXdata()
        {
            if (!DoSegmentedDisplay())
            {
                return base.TraceMinimumXdata();
            }
            return StartRange;
        }

        public override double TraceMaximumXdata()
        {
            if (!DoSegmentedDisplay())
            {
                return base.TraceMaximumXdata();
            }
            return EndRange;
        }

        public int SpectrumScanIndex
        {
            get { return ScanIndex; }
            set { ScanIndex = value; }
        }
        #endregion

        public void SetProfileColor(PlotColor profileColor)
        {
            _profileColor = profileColor;
        }

        public void SetShadeColors(PlotColor zeroColor, PlotColor cr20Color, PlotColor cr40Color, PlotColor cr60Color, PlotColor cr80Color, PlotColor fullColor, bool grayScale, bool enhanceDensity, double enhanceFactor)
        {
            _colorScaler.ColorZero = zeroColor;
            _colorScaler.Color20 = cr20Color;
            _colorScaler.Color40 = cr40Color;
            _colorScaler.Color60 = cr60Color;
            _colorScaler.Color80 = cr80Color;
            _colorScaler.ColorFull = fullColor;
            _colorScaler.IsGrayScale = grayScale;
            _enhanceDensity = enhanceDensity;
            _enhanceFactor = enhanceFactor;
        }

        public void SetStickColors(PlotColor regularColor, PlotColor saturatedColor, PlotColor referenceColor, PlotColor exceptionColor)
        {
            _regularColor = regularColor;
            _saturatedColor = saturatedColor;
            _referenceColor = referenceColor;
            _exceptionColor = exceptionColor;
        }

        #region Constructors

        /// <summary>
        ///     SpectrumTrace Constructor.
        /// </summary>
        public SpectrumTrace()
        {
            // defaults.
            _style = Style.Stick;
            _profileColor = PlotColor.FromRgb(0, 0, 0);

            // Only the zero and full shade colours get defaults here; the 20% to 80% colours are
            // set only through SetShadeColors.
            _colorScaler.ColorZero = PlotColor.FromRgb(200, 200, 200);
            _colorScaler.ColorFull = PlotColor.FromRgb(0, 0, 0);

            _regularColor = PlotColor.FromRgb(0, 0, 0);
            _saturatedColor = PlotColor.FromRgb(64, 64, 192);
            _referenceColor = PlotColor.FromRgb(150, 50, 110);
            _exceptionColor = PlotColor.FromRgb(210, 120, 30);

            // Starts at zero so that the first SetPeaks call raises it to 1 and sends the data to
            // the base trace.
            NumberOfSegments = 0;
        }
        #endregion

        #region Overrides of PeaksTrace
        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorMass;
        }

        /// <summary>
        /// Negative-going peaks are only allowed in stick style.
        /// </summary>
        public override bool CanHaveNegativePeaks => SpectrumStyle == Style.Stick;

        public override void SetPeaks(IPeaksTraceData pointArray)
        {
            // Each call adds one segment. On call 1 the count becomes 1 and the base stores the
            // peaks. On call 2 a one-element array is made and nothing is copied. On call 3 a
            // two-element array is made, the old entry is copied into slot 0, and the new segment
            // goes into slot 1.
            NumberOfSegments++;
            if (NumberOfSegments == 1)
            {
                base.SetPeaks(pointArray);
            }
            else
            {
                SegmentTrace[] temp = new SegmentTrace[NumberOfSegments - 1];

                if (NumberOfSegments >= 3)
                {
                    for (int i = 0; i < NumberOfSegments - 2; i++)
                    {
                        temp[i] = _extraSegments[i];
                    }
                }

                // The back-reference to this trace gives the new segment access to the master's
                // settings.
                temp[NumberOfSegments - 2] = new SegmentTrace { m_masterTrace = this };
                _extraSegments = temp;
                _extraSegments[NumberOfSegments - 2].SetPeaks(pointArray);
            }
        }

        // ReSharper disable once OptionalParameterHierarchyMismatch
        public override void SetLabeling(bool labelWithPosition, int decimalPlaces, bool extraLabelMass, bool labelMarkers, bool labelBasePeak, double offset, bool rotateLabels, bool boxLabels, double minimumLabel, int basePeakDecimal = 2)
        {
            // ReSharper disable once IntroduceOptionalParameters.Global
            base.SetLabeling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers, labelBasePeak, offset, rotateLabels, boxLabels, minimumLabel);

            // The bound NumberOfSegments - 1 matches the length of _extraSegments, so each extra
            // segment gets the same labelling as the base.
            for (int i = 0; i < NumberOfSegments - 1; i++)
            {
                _extraSegments[i].SetLabeling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers, labelBasePeak, offset, rotateLabels, boxLabels, minimumLabel);
            }
        }

        public override void SetMassLabelOffset(double massLabelOffset)
        {
            base.SetMassLabelOffset(massLabelOffset);

            for (int i = 0; i < NumberOfSegments - 1; i++)
            {
                _extraSegments[i].SetMassLabelOffset(massLabelOffset);
            }
        }

        public override void SetExtraLabeling(int labelExtraPosition, double labelExtraValue)
        {
            base.SetExtraLabeling(labelExtraPosition, labelExtraValue);

            for (int i = 0; i < NumberOfSegments - 1; i++)
            {
                _extraSegments[i].SetExtraLabeling(labelExtraPosition, labelExtraValue);
            }
        }

        /// <summary>
        /// With no data the method returns before touching any segment.
        /// </summary>
        public override void Draw(IPlotRender context)
        {
            if (DataToPlot == null)
            {
                return;
            }

            for (int i = 0; i < NumberOfSegments; i++)
            {
                Style style = _style;

                // A single point cannot form a connected line, so profile style falls back to
                // sticks. The test uses this trace's DataToPlot length for every segment.
                if (style == Style.Profile && DataToPlot.Length == 1)
                {
                    style = Style.Stick;
                }

                // Segments take the master's font, so all labels match.
                this[i].DrawFont = DrawFont;
                // The flag is reset before each segment draws, so one segment's result does not
                // carry over into the next.
                DrawDetails.HasOnlyNegativeGoingPeakLabels = false;

                switch (style)
                {
                    case Style.Profile:
                        ((PeaksTrace)this[i]).DrawConnected(context, _profileColor);
                        break;
                    case Style.Stick:
                        ((PeaksTrace)this[i]).DrawLines(context, _regularColor, _saturatedColor, _referenceColor, _exceptionColor);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion /* end Overrides of PeaksTrace */

        #region Segment related
        /// <summary>
        /// Segment 0, or any index when there is only one segment, returns this trace. Otherwise
        /// the index is shifted by one; for example, with 3 segments, this[2] is _extraSegments[1].
        /// </summary>
        public override TraceBase this[int segment]
        {
            get { return NumberOfSegments == 1 ? this : segment == 0 ? this : _extraSegments[segment - 1]; }
        }

        public override void LockBase()
        {
            base.LockBase();

            // The loop starts at 1 because segment 0 is the base call above; i - 1 maps it onto
            // _extraSegments.
            for (int i = 1; i < NumberOfSegments; i++)
            {
                _extraSegments[i - 1].LockBase();
            }
        }

        public override void LockBase(double lockToValue)
        {
            base.LockBase(lockToValue);

            for (int i = 1; i < NumberOfSegments; i++)
            {
                _extraSegments[i - 1].LockBase(lockToValue);
            }
        }

        public override void UnlockBase()
        {
            base.UnlockBase();

            for (int i = 1; i < NumberOfSegments; i++)
            {
                _extraSegments[i - 1].UnlockBase();
            }
        }

        private bool _doSegmentedDisplay;

        public void SetDisplayMode(bool doSegmentedDisplay)
        {
            _doSegmentedDisplay = doSegmentedDisplay;
        }

        /// <summary>
        /// Used by TraceMinimumXdata and TraceMaximumXdata to choose between the data extent and
        /// the requested range.
        /// </summary>
        public override bool DoSegmentedDisplay()
        {
            return _doSegmentedDisplay;
        }

        #endregion

        #region Drawing complete bands of ion maps


        /// <summary>
        ///     Creates the band table for accumulating the data
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="create">The create.</param>
        /// <returns>
        ///     The _band table.
        /// </returns>
        public double[] AllocateBandTable(IPlotRender graphics, bool create)
        {
            // Returns null when create is false; the call then only updates _massBand and
            // _tableLength.
            double[] bandTable = null;
            int width = RectangleRegion.Width;
            double totalRange = EndRange - StartRange;
            const int pixelsPerBand = 2;

            // Case for two or more pixels per x unit. For example, width 400 over a range of 100
            // gives _massBand = 0.5 and _tableLength = (int)(200 + 2.5) = 202.
            if (width > 0 && width >= pixelsPerBand * totalRange)
            {
                _massBand = totalRange * pixelsPerBand / width;
                _tableLength = (int)(totalRange / _massBand + 2.5);
            }
            else if (width > 0 && width < (pixelsPerBand * totalRange / 2.0))
            {
                // Case where the range exceeds the width. For example, width 100 over a range of
                // 500 gives _massBand = 10 and _tableLength = (int)(50 + 2.5) = 52.
                _massBand = totalRange * pixelsPerBand / width;
                _tableLength = (int)(totalRange / _massBand + 2.5);
            }
            else
            {
                // Case for between one and two pixels per unit, or a width of zero or less: one
                // band per whole unit. For example, a range from 100.3 to 250.7 rounds to 100 and
                // 251, giving a length of 153.
                _massBand = 1.0;
                int start = (int)(StartRange + 0.5);
                int end = (int)(EndRange + 0.5);
                _tableLength = end - start + 2;
            }

            if (create)
            {
                // A new double array starts at zero, and FillBandTable relies on that as the floor
                // for its running maximum.
                bandTable = new double[_tableLength];
                bandTable.Initialize();
            }

            return bandTable;
        }

        /// <summary>
        ///     Supports complete-format band (image-type) plots such as an ion map. Has to look at all
        ///     the bands that could be in the table - not just those that are in the mass range.
        ///     This is so that it can be efficient when adding lots of scans.
        ///     Note that the _massBand is from the previous AllocateBandTable. The x-axis range is a scan
        ///     rather than mass range.
        /// </summary>
        /// <param name="bandTable">The _band table.</param>
        public void FillBandTable(double[] bandTable)
        {
            int length = DataToPlot.Length;

            double range = GetScalingMode().IntensityRange;
            // A zero or negative intensity range would make the multiplier below divide by zero,
            // so nothing is filled.
            if (range <= 0)
            {
                return;
            }

            double valueMultiplier = 1.0 / range;

            // only ever plot a single trace.
            int i = DataToPlot.FindFirstPeak(StartRange);
            if (i < 0)
            {
                return;
            }

            // Bands sit on half-integer edges around whole values. For example, StartRange 10.2
            // gives 9.5, so band 0 covers positions from 9.5 up to 10.5.
            double scanTop = (int)(StartRange + 0.5) - 0.5;
            int index = i;

            bool useAmplifier = Amplifier != null && Amplifier.Filled();
            if (useAmplifier)
            {
                // The amplifier is prepared before its Factor is read for each point.
                Amplifier.BeginPlot();
            }

            double bottomBand;
            // Bands are one unit wide here. The loop ends at EndRange, at the end of the data, or
            // at _tableLength, whichever comes first.
            for (int bandIndex = 0; scanTop < EndRange && index < length && bandIndex < _tableLength; bandIndex++, scanTop = bottomBand)
            {
                bottomBand = scanTop + 1.0;
                double maxPoint = 0.0;

                // Peaks are taken in order and index is never reset, so each peak is counted in
                // exactly one band.
                while (index < length && DataToPlot[index].Position < bottomBand)
                {
                    double point = DataToPlot[index].Intensity;

                    if (useAmplifier)
                    {
                        point *= Amplifier.Factor(DataToPlot[index].Position);
                    }

                    if (point > maxPoint)
                    {
                        maxPoint = point;
                    }

                    index++;
                }

                maxPoint *= valueMultiplier;

                // The band keeps the larger of its stored and new values, so repeated calls for
                // many scans build up a per-band maximum.
                if (maxPoint > bandTable[bandIndex])
                {
                    bandTable[bandIndex] = maxPoint;
                }
            }
        }

        /// <summary>
        ///     Draws a band of colours with each colour representing the intensity at a point.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="bandTable">A table of values for colour intensities already determined.</param>
        public void DrawBand(IPlotRender graphics, double[] bandTable)
        {
            PlotRectangle zeroBand = default(PlotRectangle);
            int pixelsInX = RectangleRegion.Width;

            // Pixels per x unit; UpdateBandRect uses it to place each band edge.
            double pixelsPerMass = pixelsInX / (EndRange - StartRange);

            _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor);

            PlotRectangle bandRect = DrawnRectangle.CreateRectangle(
                                                     RectangleRegion.Left,
                                                     RectangleRegion.Top,
                                                     RectangleRegion.Right + 1,
                                                     RectangleRegion.Bottom + 1);

            zeroBand.UpdateTop(RectangleRegion.Top);
            zeroBand.UpdateBottom(RectangleRegion.Bottom + 1);

            // start from whole mass, so it will round down
            double startBand;
            if (_massBand == 1.0)
            {
                // One-unit bands start on the same half-integer edge that FillBandTable uses, so
                // band indexes line up.
                startBand = (int)(StartRange + 0.5) - 0.5;
            }
            else
            {
                // Wider or narrower bands are centred on StartRange by starting half a band to its
                // left.
                startBand = StartRange - (_massBand / 2.0);
            }

            // Right is set to the left edge so that the first UpdateBandRect starts the first band
            // at the region's left.
            bandRect.UpdateRight(RectangleRegion.Left);

            double massToPixel = (pixelsPerMass);

            _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor);
            int band = 0;
            bool runOfZero = false;

            double nextBand;
            for (double prevBand = startBand; prevBand < EndRange; prevBand = nextBand)
            {
                nextBand = prevBand + _massBand;
                bandRect = UpdateBandRect(bandRect, nextBand, massToPixel);
                // band moves in step with the loop, so the table must come from AllocateBandTable
                // for the same range and width.
                double color = bandTable[band++];
                zeroBand = PlotBandPoint(zeroBand, bandRect, color, ref runOfZero, graphics);
            }

            PlotRemainingZeros(zeroBand, runOfZero, graphics);
        }

        private PlotRectangle PlotBandPoint(PlotRectangle zeroBand, PlotRectangle bandRect, double color,
                                            ref bool runOfZero, IPlotRender graphics)
        {
            // Zero bands are not drawn one at a time; a run of them is merged into one rectangle,
            // whose left edge is recorded at the first zero.
            if (color == 0.0)
            {
                // only update the rectangle the first time through ...
                if (!runOfZero)
                {
                    runOfZero = true;
                    zeroBand.UpdateLeft(bandRect.Left);
                }
            }
            else
            {
                if (runOfZero)
                {
                    runOfZero = false;
                    // A non-zero band closes the open zero run by drawing it up to this band's
                    // left edge before drawing the band itself.
                    zeroBand = PlotZeroBand(zeroBand, bandRect, graphics);
                }
                PlotBandPoint(bandRect, color, graphics);
            }

            return zeroBand;
        }

        private PlotRectangle UpdateBandRect(PlotRectangle bandRect, double nextBand, double massToPixel)
        {
            bandRect.UpdateLeft(bandRect.Right);
            // The pixel edge is the band's offset from StartRange times pixels per unit, plus the
            // region's left, plus one. For example, StartRange 100, left 50, 4 px per unit and
            // nextBand 100.5 give a right edge of 53.
            bandRect.UpdateRight((int)(((nextBand - StartRange) * massToPixel) + RectangleRegion.Left) + 1);

            // Clamped so the last band cannot paint past the plot region.
            if (bandRect.Right > RectangleRegion.Right)
            {
                bandRect.UpdateRight(RectangleRegion.Right + 1);
            }

            return bandRect;
        }

        private void PlotBandPoint(PlotRectangle bandRect, double color, IPlotRender graphics)
        {
            // Maps a normalised intensity to an RGB colour from the table built in DrawBand.
            _colorScaler.ConvertToColor(color, out int red, out int green, out int blue);
            PlotBrush brush = new PlotSolidColorBrush(PlotColor.FromRgb((byte)red, (byte)green, (byte)blue));
            graphics.DrawRectangle(brush, null, bandRect);
        }

        private PlotRectangle PlotZeroBand(PlotRectangle zeroBand, PlotRectangle bandRect, IPlotRender graphics)
        {
            zeroBand.UpdateRight(bandRect.Left);
            PlotBrush brush = new PlotSolidColorBrush(_colorScaler.ColorZero);
            graphics.DrawRectangle(brush, null, zeroBand);
            return zeroBand;
        }

        private void PlotRemainingZeros(PlotRectangle zeroBand, bool runOfZero, IPlotRender graphics)
        {
            // Nothing to close when the last band was non-zero.
            if (!runOfZero)
            {
                return;
            }

            // A trailing zero run extends to the region's right edge.
            zeroBand.UpdateRight(RectangleRegion.Right + 1);
            PlotBrush zeroBrush = new PlotSolidColorBrush(_colorScaler.ColorZero);
            graphics.DrawRectangle(zeroBrush, null, zeroBand);
        }
        #endregion /* end drawing complete bands of ion maps */

        public virtual void AddPointsToPeaksPointArray(PeaksPoint[] peakData)
        {
            // Points are appended only when the data is a PeaksPointArray; otherwise the call does
            // nothing. After appending, the normalization is invalidated, since the new points can
            // change the intensity scaling.
            if (DataToPlot is PeaksPointArray pointArray)
            {
                pointArray.Append(peakData);
                InvalidateNormalization();
            }
        }
    }
}
