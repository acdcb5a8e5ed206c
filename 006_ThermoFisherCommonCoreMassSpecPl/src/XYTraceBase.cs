/*
 * Draws one XY trace inside a rectangular plot region, either as vertical lines rising from a
 * baseline (DrawAsLines) or as joined points (DrawConnected), and then lays peak labels,
 * annotations, flags and cursor regions over it. SetRange stores the display range and an optional
 * alternate range and invalidates the cached maxima that MaximumYdataValue returns for intensity
 * scaling. Each draw converts data to pixels with scale factors, hands the plotting loop to a
 * plotter object that fills an ApexLabelCandidate table, builds the collision height cache, and
 * then passes the candidates, or points supplied by PeakLabelBuilderInterface, to the derived
 * class's MakeApexLabelList. The Collision and ClashBox objects are shared by every label-drawing
 * step, and the custom label passes swap ClashBox for a temporary one and put the saved one back.
 * Setting BioPeaks rebuilds the detected-annotation labels that both draw methods render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Collections.ObjectModel;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// To ensure that we can annotate a trace, we provide
	/// a common base which is found in all XY Trace objects.
	/// Because the objects are not Spectra or Peak to Peak related
	/// we use the term apex.
	/// </summary>
	internal abstract class XYTraceBase : TraceBase {

        #region Private members
        /// <summary>
        /// True only when SetRange received an alternate range that was not both zeros; GetAltRange
        /// falls back to the display range while this is false.
        /// </summary>
        private bool _alternateRangeSet;
		private double _alternateRangeStart;
		private double _alternateRangeEnd;

        /// <summary>
        /// One color per fragment type, indexed 0 to 15; the entries keep their default value until
        /// InitPeakColors or BioPeakColor assigns them.
        /// </summary>
        private readonly Color[] _peakColors = new Color[16];
        /// <summary>
        /// Receives one cursor region per placed peak label; while it is null,
        /// CreateCursorRegionsForPeakLabels does nothing.
        /// </summary>
        private CursorInput _labelRegions;
        private BioPeak[] _bioPeaks;
        /// <summary>
        /// Number of decimals used both in the detected-label format "{0:fN}" and in the peak-label
        /// format "FN".
        /// </summary>
        private int _decimalPlaces;
        /// <summary>
        /// Maximum label shift measured in widths of the test character; with 2.0 and a character
        /// 7.6 pixels wide, labels may move up to 15 pixels.
        /// </summary>
        private double _labelOffset;
        private bool _rotateLabels;
        private double _minimumLabelIntensity;
        private bool _labelMarkers;

        /// <summary>
        /// Labels built from BioPeaks; GenerateDetectedLabels refills this list and the draw
        /// methods render it after the user annotations.
        /// </summary>
        private List<TextLabel> _detectedAnnotationList = new List<TextLabel>();
        #endregion 
        #region Constructor
		/// <summary>
		/// Defaults give one decimal place, a shift limit of two character widths, black label text
		/// and dark olive joining lines; line thickness starts at zero.
		/// </summary>
		protected XYTraceBase()
        {
            _decimalPlaces = 1;
            _labelOffset = 2.0;
            ApexLabelColor = Color.Black;
            ApexLabelLineColor = Color.DarkOliveGreen;
        }
        #endregion
        #region Abstract methods that must exist in derived classes
        /// <summary>
        /// Implemented by derived classes to fill the label list from the first label entries of
        /// the candidate table using format s; the three flags are switched between passes in
        /// CreateCustomPeakLabels.
        /// </summary>
        protected abstract void MakeApexLabelList(Graphics graphics, TextLabel list, ApexLabelCandidate[] table, int label, string s, Size pixels, bool noFormulae, bool replaceCustomLabels, bool compact);
        /// <summary>
        /// Returns the object that ConnetedLineLabeller uses in DrawConnected to record label
        /// candidates and marker labels while points are plotted.
        /// </summary>
        protected abstract IConnectedPlotAutoLabelSupport GetLabelSupport(SizeF o, bool peaks, ApexLabelCandidate[] table, TextLabel markers);
        #endregion 
        #region Apex Label Properties
        /// <summary>
		/// Gets or sets the Apex Label color.
		/// </summary>
		internal Color ApexLabelColor{get; set;}

		/// <summary>
		/// Gets or sets the Apex Label Line Color.
		/// </summary>
		internal Color ApexLabelLineColor{get; set;}

		/// <summary>
		/// Gets or sets the Apex LIne Thickness.
		/// </summary>
		internal int ApexLabelLineThickness{get; set;}

        /// <summary>
        /// Gets or set the Apex Label joining line smoothing.
        /// </summary>
        internal bool ApexLabelSmoothJoiningLine { get; set; }
		#endregion 
        #region Contained Properties
        /// <summary>
		/// If an ionMarker object has been set, include it in scaling calculations iff the property
		/// does not equal false.
		/// </summary>
		internal bool IncludeMarkersInScaling { get; set; }

	    /// <summary>
	    /// Get or set connected lines to have smooth curves between points.
	    /// </summary>
	    internal bool SmoothConnectedLines{ get; set; }

	    /// <summary>
	    /// Gets or sets the XY Data being displayed or operated on.
	    /// </summary>
	    internal IXYData XYData{ get; set; }

	    /// <summary>
	    /// Gets or sets the line dash style
	    /// </summary>
	    public DashStyle TraceDashStyle { get; set; }

        /// <summary>
        /// A value of 0 makes DrawConnected use the default pen width for the graphics; any other
        /// value is passed on to DrawnRectangle.GetPenWidth.
        /// </summary>
        public int Thickness { get; set; }
        /// <summary>
        /// DrawConnected resets this to false before scaling, and while it is true that method
        /// skips scaling and peak labelling.
        /// </summary>
        protected bool Overlaid { get; set; }
        /// <summary>
        /// Start and end of the displayed X range, in data units; SetRange keeps EndRange at or
        /// above StartRange.
        /// </summary>
        internal double StartRange { get; set; }

        internal double EndRange { get; set; }
		#endregion

        /// <summary>
        /// Returns the display range exactly as SetRange stored it, after any clamping.
        /// </summary>
        public void GetRange(out double start, out double end)
        {
	        start = StartRange;
            end = EndRange;
        }

        /// <summary>
        /// Stores the display range and the optional alternate range, then marks the cached
        /// display-range and alternate-range maxima as stale so that the next MaximumYdataValue
        /// call recomputes them. The whole-data maximum cache is not touched here.
        /// </summary>
        public override void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
        {
            // Two zeros mean that no alternate range is given, so any earlier alternate range is
            // dropped and GetAltRange falls back to the display range.
            if (altRangeStart == 0.0 && altRangeEnd == 0.0)
            {
                _alternateRangeSet = false;
            }
            else
            {
                _alternateRangeSet = true;
                _alternateRangeStart = altRangeStart;
                _alternateRangeEnd = altRangeEnd;
            }
            StartRange = startRange;
            EndRange = endRange;
            // An inverted range collapses to one point; for example, SetRange(500, 400, 0, 0)
            // leaves both StartRange and EndRange at 500.
            if (EndRange < StartRange)
            {
                EndRange = StartRange;
            }
            // Force the cached computation to be repeated
            NormalizeToDisplayRangeValid = false;
            NormalizeToAltRangeValid = false;
        }

        /// <summary>
        /// Returns the largest Y value used for scaling, chosen by BaseModeForTrace: the whole data
        /// set, only the displayed X range, or the alternate range. Each mode caches its result in
        /// base-class fields until the matching Valid flag is cleared. Null or empty data gives 0.
        /// </summary>
        internal override double MaximumYdataValue()
        {
            // Sentinel value: it stays unchanged when no mode case runs and is turned into 0 at
            // the end of the method.
            double value = -1.0e50;

            IXYData yD = XYData;
		    if (yD == null)
		    {
		        return 0d;
		    }

            if (XYData.Length == 0)
            {
                return 0d;
            }

            // A mode other than these three leaves value at the sentinel, so the method returns 0.
            switch (BaseModeForTrace)
            {
                case BaseMode.LargestData:

                    // The whole-data maximum is cached once and is not invalidated by SetRange,
                    // because it does not depend on the range.
                    if (NormalizeFullValid)
                    {
                        value = NormalizeFullDataValue;
                    }
                    else
                    {
                        value = yD.GetMaximumY();

                        if (IncludeMarkersInScaling)
                        {
                            value = Math.Max(TraceMarker.GetMaximumY(), value);
                        }

                        // Storing the result and setting the flag together means that later calls
                        // return the cached number until something clears the flag.
                        NormalizeFullDataValue = value;
                        NormalizeFullValid = true;
                    }
                    break;
                case BaseMode.LargestDisplayed:
                    if (NormalizeToDisplayRangeValid)
                    {
                        value = NormalizeToDisplayRangeDataValue;
                    }
                    else
                    {
                        // Only points whose X lies in the display range count, so zooming changes
                        // the scale; SetRange clears this cache for that reason.
                        value = XYData.GetMaximumYOverXRange(StartRange, EndRange);

                        if (IncludeMarkersInScaling)
                        {
                            value = Math.Max(TraceMarker.GetMaximumYOverXRange(StartRange, EndRange), value);
                        }

                        NormalizeToDisplayRangeDataValue = value;
                        NormalizeToDisplayRangeValid = true;
                    }
                    break;
                case BaseMode.LargestAltRange:
                    if (NormalizeToAltRangeValid)
                    {
                        value = NormalizeToAltRangeDataValue;
                    }
                    else
                    {
                        double AltRangeStart;
                        double AltRangeEnd;
                        // Uses the alternate range when one was set; otherwise this mode gives the
                        // same window as LargestDisplayed.
                        GetAltRange(out AltRangeStart, out AltRangeEnd);
                        value = XYData.GetMaximumYOverXRange(AltRangeStart, AltRangeEnd);

                        if (IncludeMarkersInScaling)
                        {
                            value = Math.Max(TraceMarker.GetMaximumYOverXRange(StartRange, EndRange), value);
                        }

                        NormalizeToAltRangeDataValue = value;
                        NormalizeToAltRangeValid = true;
                    }
                    break;
            }
            // A maximum that equals the sentinel exactly is reported as 0 rather than as a huge
            // negative number.
            if (value == -1.0e50)
            {
                value = 0.0;
            }
            return value;
        }

        /// <summary>
        /// Gives the alternate range when SetRange received a non-zero one, otherwise the display
        /// range.
        /// </summary>
        private void GetAltRange(out double startRange, out double endRange)
        {
            if (_alternateRangeSet)
            {
                startRange = _alternateRangeStart;
                endRange = _alternateRangeEnd;
            }
            else
            {
                startRange = StartRange;
                endRange = EndRange;
            }
        }

        /// <summary>
        /// Null data gives 0; otherwise the lowest Y value over all the data, with no range filter
        /// and no caching.
        /// </summary>
        protected override double MinimumYdataValue()
        {
            double value;
            if (XYData == null)
            {
                value = 0.0;
            }
            else
            {
                value = XYData.GetMinimumY();
            }
            return value;
        }

        /// <summary>
        /// Reads the X value of the first stored point, which is the minimum only when the points
        /// are in ascending X order; null or empty data gives 0.
        /// </summary>
        public override double TraceMinimumXdata()
        {
            double value;
            if (XYData == null || XYData.Length <= 0)
            {
                value = 0.0;
            }
            else
            {
                value = XYData.X(0);
            }
            return value;
        }

        /// <summary>
        /// Reads the X value of the last stored point, the counterpart of TraceMinimumXdata; null
        /// or empty data gives 0.
        /// </summary>
        public override double TraceMaximumXdata()
        {
            double value;
            if (XYData == null || XYData.Length <= 0)
            {
                value = 0.0;
            }
            else
            {
                value = XYData.X(XYData.Length - 1);
            }
            return value;
        }

		/// <summary>
		/// Index of the first point after StartRange as found by the data object; DrawConnected
		/// treats a negative result as nothing to draw.
		/// </summary>
		protected int FindFirstPointAfterStart()
		{
			return XYData.FindFirstPointAfterStart(StartRange,EndRange);
		}

        /// <summary>
        /// Fills the areas under peaks for the current marker list between the two intensity
        /// bounds; TraceMarker must be non-null, and DrawConnected checks this before calling.
        /// </summary>
        protected void FillAllPeaks(double startIntensity, double endIntensity, Graphics graphics)
        {
	        ReadOnlyCollection<GraphicMarkerBase> ionMarkers = TraceMarker.MarkerList;
            if (ionMarkers != null)
            {
                // The filler receives the current range, amplifier, collision and trace number, so
                // it matches the scaling of the line plot drawn in the same call.
                var filler = new PeakFiller(graphics, Amplifier, RectangleRegion, Collision, XYData, StartRange, EndRange,
                    startIntensity, endIntensity, TraceNumber);
                    filler.FillPeaks(ionMarkers);
            }
        }

		/// <summary>
		/// Converts one annotation from data to pixel coordinates and draws it. Clash-box and
		/// collision testing are attached only when the label asks for them, and a shiftable label
		/// may move by at most LabelOffset character widths.
		/// </summary>
		protected void GenerateAnnotation(TextLabel annotationItem, Graphics graphics, double dataToPixel, double intensityToPixel,
			double dStartIntensity, SizeF bigO)
		{
			// Data X maps from StartRange to RectangleRegion.Left, and intensity maps from
			// dStartIntensity to RectangleRegion.Bottom.
			annotationItem.Convert(intensityToPixel, dStartIntensity, RectangleRegion.Bottom, dataToPixel, StartRange, RectangleRegion.Left, Amplifier);
			annotationItem.RectangleRegion = LabelRectangleRegion;
			if (annotationItem.TestClashBox)
			{
				annotationItem.ClashBox = ClashBox;
			}
			if (annotationItem.TestCollision)
			{
				annotationItem.Collision = Collision;
			}
			annotationItem.DrawFont = DrawFont;

			if (annotationItem.PermitShift)
			{
				// For example, an offset of 2.0 and a test character 6.4 pixels wide give MaxShift
				// = (int)12.8 = 12 pixels.
				annotationItem.MaxShift = (int) (_labelOffset*bigO.Width);
			}
			annotationItem.Draw(graphics);
		}

		/// <summary>
		/// Draws the user annotations. Unlike GenerateAnnotation, it always attaches the collision
		/// and clash box and leaves MaxShift unchanged.
		/// </summary>
		protected void DrawAnnotations(Graphics graphics, double massToPixel, double intensityToPixel, double startIntensity)
		{
			foreach (TextLabel annotationItem in AnnotationList)
			{
				annotationItem.Convert(intensityToPixel, startIntensity, RectangleRegion.Bottom,
					massToPixel, StartRange, RectangleRegion.Left, Amplifier);
				annotationItem.RectangleRegion = LabelRectangleRegion;
				// Attaching the shared Collision and ClashBox lets these labels avoid the trace
				// and the labels that were placed earlier.
				annotationItem.Collision = Collision;
				annotationItem.ClashBox = ClashBox;

				annotationItem.DrawFont = DrawFont;
				annotationItem.Draw(graphics);
			}
		}

		/// <summary>
		/// Sets the set of label regions that are located at the top left of the window.
		/// As the object is derived from TraceBase, the need to have a static local variable
		/// reference to this object goes away.
		/// </summary>
		internal CursorInput LabelRegions { set { _labelRegions = value; } }

		/// <summary>
		/// Calling this method will add to each peak label that has been placed on the screen
		/// a corresponding cursor region on the top left of the screen. CursorRegions only know how
		/// to place themselves with mass and intensity data so the conversion has to be made using
		/// this trace's data membership variables.
		/// There should be no need for this method to call Repaint using LabelRegions.
		/// </summary>
		protected void CreateCursorRegionsForPeakLabels()
		{
			// Each clash-box entry that has client data becomes a cursor region covering the
			// label's pixel rectangle, carrying the data position stored with the label.
			if (_labelRegions != null)
			{
				// Boxes without ClientData are skipped, so only labels that recorded a data point
				// produce regions.
				foreach (ClashBox.BoxInt boxInt in ClashBox.Boxes)
				{
					Rectangle r=new Rectangle();
					double dataMass = 0.0;
					double dataIntensity = 0.0;
					object oPoint = boxInt.ClientData;
					if (oPoint != null)
					{
						r.X = boxInt.Left;
						r.Width = boxInt.Right - boxInt.Left;
						r.Y = boxInt.Top;
						r.Height = boxInt.Bottom - boxInt.Top;
						// Both Point and PointF are accepted. Client data of any other type still
						// produces a region, but its mass and intensity stay 0.
						if (oPoint is Point)
						{
                            Point point = (Point)oPoint;
                            dataMass = point.X;
                            dataIntensity = point.Y;
						}
                        else if (oPoint is PointF)
                        {
                            PointF point = (PointF)oPoint;
                            dataMass = point.X;
                            dataIntensity = point.Y;
                        }
						// The mass and intensity ranges each collapse to one value, and the inner
						// and outer rectangles are the same box, so the region matches the label
						// area exactly.
						CursorRegion c=new CursorRegion(CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorIntensity, dataMass, dataMass, dataIntensity, dataIntensity, CursorRegion.TraceType.DefaultTrace, 1.0, "", -1)
						{
							Outer = r, 
							Inner = r, 
							TraceId = 0
						};
						_labelRegions.Add(c);
					}
				}
			}
		}
        #region Bio Peak Colors
        /// <summary>
        /// This method allows us to change the color of up to 16 different fragment types.
        /// Default colors are provided.
        /// </summary>
        /// <param name="nIndex">index of color to change=0-15</param>
        /// <param name="crColor">color to change to</param>
        /// <returns>true for success, false for a bad index. Pre-existing color not restored.</returns>
        public bool BioPeakColor(int nIndex, Color crColor)
        {
            // An index outside 0 to 15 changes nothing and returns false.
            bool fSuccess = false;
            if (nIndex >= 0 && nIndex < 16)
            {
                _peakColors[nIndex] = crColor;
                fSuccess = true;
            }
            return fSuccess;
        }

        /// <summary>
        /// The first nine fragment types get fixed ARGB colors and types 9 to 15 are black; this
        /// overwrites any earlier BioPeakColor changes.
        /// </summary>
        protected void InitPeakColors()
        {
	        // Specify the colors that correspond to up to 16 ion types
            _peakColors[0] = Color.FromArgb(unchecked((int)0xFF0000FF));
            // unchecked allows an ARGB literal with the top bit set to be converted to the signed
            // int that Color.FromArgb takes.
            _peakColors[1] = Color.FromArgb(unchecked((int)0xFF00FF00));
            _peakColors[2] = Color.FromArgb(unchecked((int)0xFFFF0000));
            _peakColors[3] = Color.FromArgb(unchecked((int)0xFF00FFFF));
            _peakColors[4] = Color.FromArgb(unchecked((int)0xFFFFFF00));
            _peakColors[5] = Color.FromArgb(unchecked((int)0xFFFF00FF));
            _peakColors[6] = Color.FromArgb(unchecked((int)0xFF808000));
            _peakColors[7] = Color.FromArgb(unchecked((int)0xFF800080));
            _peakColors[8] = Color.FromArgb(unchecked((int)0xFF008080));
            for (int i = 9; i < 16; i++)
            {
                _peakColors[i] = Color.Black;
            }
        }

        /// <summary>
        /// Wraps the shared 16-entry color array together with the peaks and the pen; both draw
        /// methods call this with 10 as the second argument.
        /// </summary>
        protected PeakColorTable CreatePeakColorTable(BioPeak[] peaks, int i, Pen pen)
        {
            return new PeakColorTable(_peakColors, peaks, i, pen);
        }
        #endregion
        
        /// <summary>
        /// Draws the marker flag labels in a font three quarters the size of DrawFont, with
        /// rotation and boxing turned off and protection switched on through SetProtection(true,
        /// true).
        /// </summary>
        protected void DrawFlags(Graphics graphics, TextLabel textLabelMarkers)
		{
			// The smaller font is disposed when the block exits, so the label is drawn inside it.
			using (Font font = new Font(DrawFont.FontFamily, DrawFont.Size * 0.75f, DrawFont.Style))
            {
                textLabelMarkers.RectangleRegion = LabelRectangleRegion;
                textLabelMarkers.Collision = Collision;
                textLabelMarkers.ClashBox = ClashBox;
                textLabelMarkers.Rotate = false;
                textLabelMarkers.DrawFont = font;
                textLabelMarkers.SetProtection(true, true);
                textLabelMarkers.Boxed = false;
                textLabelMarkers.Draw(graphics);
            }
        }

		/// <summary>
		/// Counts the points from first onward that lie at or below EndRange while X does not
		/// decrease. For example, with X = 1,2,3,4,5,6, first 0, lastPeak 6 and EndRange 3.5, the
		/// loop counts three points, stops at index 3, and one point past the end is then added,
		/// giving 4.
		/// </summary>
		protected int GetPeaksToPlot(int first,int lastPeak)
		{
			int peaksToPlot;
			int endPeakCounter = 0;
			bool fMonotonic = true;
			double massNext;
			double massPrevious = XYData.X(first);

			peaksToPlot = first;
			while (peaksToPlot < lastPeak)
			{
				massNext = XYData.X(peaksToPlot);
				if (massNext > EndRange)
				{
					break;
				}
				// Stops at the first decrease in X, and in that case no extra point is added after
				// the loop.
				if (massNext < massPrevious)
				{
					fMonotonic = false;
					break;
				}
				massPrevious = massNext;
				endPeakCounter++;
				peaksToPlot++;
			}
			// One extra point is counted only after a monotonic stop with at least two indices
			// left before lastPeak; stopping at lastPeak or at lastPeak - 1 adds nothing.
			if (fMonotonic)
			{
				if (peaksToPlot + 1 < lastPeak)
				{
					endPeakCounter++;
				}
			}
			return endPeakCounter;
		}

        #region Peak labelling and annotations
        /// <summary>
        /// Setting the peaks rebuilds the detected-annotation labels at once; a null value keeps
        /// the old labels.
        /// </summary>
        public BioPeak[] BioPeaks
		{
			get {return _bioPeaks;}
			set 
			{
				_bioPeaks = value;
				// Labels are built with the DecimalPlaces value in effect at this moment; later
				// changes to the decimals take effect only when BioPeaks is set again.
				GenerateDetectedLabels();
			}
		}

        protected int DecimalPlaces
        {
            get
            {
                return _decimalPlaces;
            }
            set
            {
                _decimalPlaces = value;
            }
        }

        protected double LabelOffset
        {
            get
            {
                return _labelOffset;
            }
            set 
            {
                _labelOffset = value;
            }
        }

        protected bool RotateLabels
        {
            get
            {
                return _rotateLabels;
            }
            set
            {
                _rotateLabels = value;
            }
        }

        protected List<TextLabel> DetectedAnnotationList
        {
            get
            {
                return _detectedAnnotationList;
            }
            set
            {
                _detectedAnnotationList = value;
            }
        }

        protected double MinimumLabelIntensity
        {
            get
            {
                return _minimumLabelIntensity;
            }
            set
            {
                _minimumLabelIntensity = value;
            }

        }

        protected bool LabelMarkers
        {
            get
            {
                return _labelMarkers;
            }
            set
            {
                _labelMarkers = value;
            }
        }

        /// <summary>
        /// Replaces the detected labels with one label per bio peak. The format string, scratch
        /// buffers and flags are created once and shared by every CreateLabel call in the loop.
        /// </summary>
        private void GenerateDetectedLabels()
        {
            // When there are no peaks the list is left as it was, not cleared.
            if (_bioPeaks != null)
            {
                _detectedAnnotationList.Clear();
				string[] parts=new string[2];
                StringBuilder sAmplified = new StringBuilder();
                StringBuilder formatAmplified = new StringBuilder();
                // Builds a composite format such as "{0:f1}" for one decimal place or "{0:f3}" for
                // three.
                formatAmplified.Append("{0:f");
                formatAmplified.AppendFormat("{0:d}", _decimalPlaces);
                formatAmplified.Append("}");
                bool[] composite = new bool[] {true, false};
                foreach (BioPeak peakItem in _bioPeaks)
                {
					TextLabel annotationItem = peakItem.CreateLabel(parts, sAmplified, formatAmplified, composite, _decimalPlaces);
                    _detectedAnnotationList.Add(annotationItem);
                }
            }
        }

		/// <summary>
		/// Builds and draws the apex labels for the current draw. When a label builder has custom
		/// labels for this trace, the candidate table may be replaced by builder points and the
		/// two-pass custom path runs; otherwise the derived class fills the list directly.
		/// labelTable and label are passed by reference because the builder path swaps the table
		/// and resets the count.
		/// </summary>
		protected void GeneratePeakLabels(Graphics graphics, double dataToPixel, ref ApexLabelCandidate[] labelTable, ref int label, ref SizeF bigO, ref Size bigOPixels)
		{
		    // Numeric format string such as "F1", built from DecimalPlaces.
		    StringBuilder labelFormat = new StringBuilder(20) {Length = 0};
		    labelFormat.Append("F");
			labelFormat.AppendFormat("{0:d}", DecimalPlaces);
			// Maps a label position, stored as a float, to its index in labelTable;
			// CreateCustomPeakLabels uses it to find the entries whose labels survived the test
			// pass.
			Hashtable labelsByPosition = new Hashtable();
            bool allDataCustomLabelled = false;

            if (CustomLabelsAvailable())
            {
                DoubleRange[] pts = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
                // A null point list means the whole trace is custom labelled; an empty list keeps
                // the table and count received from the caller.
                if (pts == null)
                {
                    allDataCustomLabelled = true;
                }
                else if (pts.Length > 0)
                {
                    // Because the arrays are dynamically allocated, we use an integral table for scratch pad
                    // that creates labels, if fewer than 10 points, just expand the table. Its contents will not
                    // be adversely corrupted.
                    labelTable = new ApexLabelCandidate[pts.Length];
                    labelsByPosition = new Hashtable(pts.Length);
                    label = 0;
                    while (label < pts.Length)
                    {
						double position = pts[label].Low;
						double priority = pts[label].High;
                        labelTable[label].Priority = priority;
                        labelTable[label].Position = position;
                        ref ApexLabelCandidate candidate = ref labelTable[label];
						// Converts the builder's position to a pixel column: with StartRange 400,
						// dataToPixel 2.0 and Left 50, a position of 412.5 gives (int)25 + 50 =
						// 75.
						candidate.X = (int)((position - StartRange) * dataToPixel) + RectangleRegion.Left;
                        // The label's starting height is the collision height above that column,
                        // so the label sits over whatever has already been drawn there.
                        labelTable[label].Y = Collision.Above(labelTable[label].X, labelTable[label].X);
                        try
                        {
                            // Hashtable.Add throws ArgumentException on a repeated key, so the
                            // first index stored for a position is kept.
                            labelsByPosition.Add((float)labelTable[label].Position, label);
                        }
                        catch (ArgumentException)
                        {
                            // Ignore duplicate positions; there's really no need for this point to be special-cased.
                        }
                        label++;
                    }
                }
            }

			// One label list carries the shared region, collision, clash box, font, colors and
			// line settings for every apex label of this draw.
			TextLabel labelList = new TextLabel
			{
				RectangleRegion = LabelRectangleRegion,
				Collision = Collision,
				ClashBox = ClashBox
			};
			labelList.SetProtection(true, true);
			// Same shift limit as in GenerateAnnotation: LabelOffset multiplied by the test
			// character width.
			labelList.MaxShift = (int)(_labelOffset * bigO.Width);
			labelList.Rotate = _rotateLabels;
            labelList.DrawFont = DrawFont;
            labelList.TextColor = ApexLabelColor;
            labelList.LineColor = ApexLabelLineColor;
            labelList.LineThickness = ApexLabelLineThickness;
            labelList.SmoothJoiningLine = ApexLabelSmoothJoiningLine;
            if (CustomLabelsAvailable())
            {
                CreateCustomPeakLabels(graphics, labelTable, label, bigOPixels, labelFormat, labelsByPosition,
                    allDataCustomLabelled, labelList);
            }
            else
            {
                // Without custom labels a single pass is enough: fill the list, draw it, then
                // publish cursor regions for the labels that were placed.
                MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, true, false, false);
			    labelList.Draw(graphics);
			    CreateCursorRegionsForPeakLabels();
            }
		}

        /// <summary>
        /// Custom labels are used only when a builder exists and reports custom labels for this
        /// trace's id.
        /// </summary>
        private bool CustomLabelsAvailable()
        {
            return PeakLabelBuilderInterface != null && PeakLabelBuilderInterface.HasCustomLabels(TraceId);
        }

        /// <summary>
        /// Runs a test pass against a temporary clash box, then a second pass against the restored
        /// one that draws the final labels. The two flavours differ: when everything is custom
        /// labelled both passes use compact output and only the second replaces custom labels;
        /// otherwise the test pass marks which candidates received a box as CustomLabel.
        /// </summary>
        private void CreateCustomPeakLabels(Graphics graphics, ApexLabelCandidate[] labelTable, int label, Size bigOPixels,
            StringBuilder labelFormat, Hashtable labelsByPosition, bool allDataCustomLabelled, TextLabel labelList)
        {
	        ClashBox save;
            string format;

            if (allDataCustomLabelled)
            {
                save = ClashBox;
                // The temporary clash box is constructed from the saved one, so the test pass sees
                // the existing boxes while its own placements are dropped when the saved box is
                // put back.
                ClashBox = new ClashBox(save);
                labelList.ClashBox = ClashBox;
                format = labelFormat.ToString();

                MakeApexLabelList(graphics, labelList, labelTable, label, format, bigOPixels, true, false, true);
                // TestDraw places labels so the clash box is filled, but the visible drawing
                // happens only in the second pass.
                labelList.TestDraw(graphics);

                // Don't consider bump scoring in this second run, or we'll end up with half the labels
                // lined up, and the other half staggered. Clear off the ClashBox and use a new one.
                labelList.ClashBox.Clear();
                labelList.Clear();

                ClashBox.Clear();
                // The saved clash box is restored on both the object and the label list, so the
                // final pass and later code share the same instance.
                ClashBox = save;
                labelList.ClashBox = ClashBox;
                // Second pass: formulae are no longer suppressed and custom labels replace the
                // default text.
                MakeApexLabelList(graphics, labelList, labelTable, label, format, bigOPixels, false, true, true);
                labelList.Draw(graphics);

                CreateCursorRegionsForPeakLabels();
                return;
            }

            // Since we make a few passes through the label generation code in this case,
            // we need to reset the clash box or the labels end up being drawn backwards,
            // like the highest priority labels are clashing with the lesser candidates,
            // and preventing them from being drawn.
            save = ClashBox;
            // Same swap as above, so the test pass does not leave its boxes in the clash box that
            // the final drawing uses.
            ClashBox = new ClashBox(save);
            labelList.ClashBox = ClashBox;
            MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, true, false, false);
            labelList.TestDraw(graphics);
            // After the test pass, every box that holds client data belongs to a label that found
            // room; its position identifies the candidate.
            foreach (ClashBox.BoxInt boxInt in ClashBox.Boxes)
            {
                if (boxInt.ClientData != null)
                {
                    // The cast requires the client data to be a PointF here, and its X value must
                    // equal the float key stored in labelsByPosition.
                    PointF point = (PointF)boxInt.ClientData;
                    // Positions not supplied by the builder give -1 and are left unmarked.
                    int index = labelsByPosition.ContainsKey(point.X) ? (int)labelsByPosition[point.X] : -1;
                    if (index > -1)
                    {
                        labelTable[index].CustomLabel = true;
                    }
                }
            }

            // Now run the second pass through the label code to draw the labels we picked
            labelList.ClashBox.Clear();
            labelList.Clear();

            // Clear and reset clash box reference
            ClashBox.Clear();
            ClashBox = save;
            labelList.ClashBox = ClashBox;
            // Final pass with every flag false; the derived class can now use the CustomLabel
            // marks set above.
            MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, false, false, false);
            labelList.Draw(graphics);

            CreateCursorRegionsForPeakLabels();
        }
        #endregion 

        #region Drawing methods
        /// <summary>
        /// Draws the user annotations first and then the detected labels, so the detected labels
        /// must avoid the user annotations already placed in the collision and clash state.
        /// </summary>
        protected void GenerateAnnotations(Graphics graphics, double dataToPixel, double intensityToPixel, 
			double dStartIntensity, SizeF bigO)
		{
			foreach(TextLabel labelItem in AnnotationList)
			{
				GenerateAnnotation(labelItem, graphics, dataToPixel, intensityToPixel, dStartIntensity, bigO);
			}
			foreach(TextLabel labelItem in _detectedAnnotationList)
			{
				GenerateAnnotation(labelItem, graphics, dataToPixel, intensityToPixel, dStartIntensity, bigO);
			}
		}
        /// <summary>
        /// Draws the detected labels with the same conversion and shared collision settings as
        /// DrawAnnotations, without the shift limit or optional testing of GenerateAnnotation.
        /// </summary>
        protected void CreateDetectedAnnotations(Graphics graphics, double massToPixel, double intensityToPixel, double startIntensity)
        {
            foreach (TextLabel annotationItem in _detectedAnnotationList)
            {
                annotationItem.Convert(intensityToPixel, startIntensity, RectangleRegion.Bottom,
                    massToPixel, StartRange, RectangleRegion.Left, Amplifier);
                annotationItem.RectangleRegion = LabelRectangleRegion;
                annotationItem.Collision = Collision;
                annotationItem.ClashBox = ClashBox;
                annotationItem.DrawFont = DrawFont;
                annotationItem.Draw(graphics);
            }
        }

        /// <summary>
        /// Replaces the candidate table with the builder's points for the current range and returns
        /// the new count. Without custom labels, or with a null or empty point list, the table is
        /// kept and labelIndex comes back unchanged.
        /// </summary>
        protected int GetLabelsFromBuilder(int labelIndex, ref ApexLabelCandidate[] labelTable, double massToPixel)
        {
            if (CustomLabelsAvailable())
            {
                DoubleRange[] pts = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
                // Unlike GeneratePeakLabels, a null list is treated here the same as an empty one.
                if (pts != null && pts.Length > 0)
                {
                    // Because the arrays are dynamically allocated, we use an integral table for scratch pad
                    // that creates labels, if fewer than 10 points, just expand the table. Its contents will not
                    // be adversely corrupted.
                    labelTable = new ApexLabelCandidate[pts.Length];
                    labelIndex = 0;
                    for (; labelIndex < pts.Length; labelIndex++)
                    {
                        labelTable[labelIndex].Priority = pts[labelIndex].High;
                        labelTable[labelIndex].Position = pts[labelIndex].Low;
						ref ApexLabelCandidate candidate = ref labelTable[labelIndex];
						// Same data-to-pixel conversion as in GeneratePeakLabels: the offset from
						// StartRange times the scale factor, plus the region's left edge.
						candidate.X = (int)((pts[labelIndex].Low - StartRange) * massToPixel) + RectangleRegion.Left;
                        labelTable[labelIndex].Y = Collision.Above(labelTable[labelIndex].X, labelTable[labelIndex].X);
                    }
                }
            }
            return labelIndex;
        }
        #endregion
        #region Concrete Drawing methods dealing with this trace
        /// <summary>
        /// When set, supplies the pen source for DrawAsLines; when null, a ColorForPeak built from
        /// the bio peak colors is used. The returned pen is disposed at the end of each DrawAsLines
        /// call.
        /// </summary>
        public PeakColorSupplier PeakColors { get; set; }

        /// <summary>
        /// Draws the data as vertical lines from a baseline. It finds the first and last points in
        /// range, derives pixel scale factors, draws markers, lets VerticalLinePlotter draw the
        /// lines and collect label candidates, builds the collision height cache, then draws peak
        /// labels, markers, annotations and flags on top. An empty range or a non-positive
        /// intensity range returns before anything is drawn.
        /// </summary>
        protected void DrawAsLines(IPeakFlagger flagger, Graphics graphics, bool labelPeaks)
        {
            int xPixelRange = (RectangleRegion.Right - RectangleRegion.Left);
            // Top minus Bottom is negative in screen coordinates, so higher intensities map to
            // smaller y values; for example, Top 20 and Bottom 420 give -400.
            int yPixelRange = (RectangleRegion.Top - RectangleRegion.Bottom);
            int peaksToPlot = 0;
            int Length = XYData.Length;

            StringBuilder sLabelFormat = new StringBuilder(20);// For first guess about big O
            TextLabel labelList = new TextLabel();	// We'll do this one right
            Pen regularPen = flagger.RegularPen;
            TextLabel annotation = new TextLabel();
            SizeF bigO = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
            Size bigOPixels = new Size((int)bigO.Width, (int)bigO.Height);

            // A negative index means no point at or after StartRange, so nothing is drawn.
            int first = XYData.FindFirstPeak(StartRange);
            if (first < 0)
            {
                return;
            }

            IPeakPen peakPen;
            if (PeakColors == null)
            {
                IPeakPen legacy = new ColorForPeak(CreatePeakColorTable(BioPeaks, 10, flagger.RegularPen), XYData);
                peakPen = legacy;
            }
            else
            {
                peakPen = PeakColors.Invoke(XYData);
            }

            // The peak pen is disposed when this block ends, whether it came from the supplier or
            // from the color table.
            using (peakPen)
            {
                ScalingInfo info = GetScalingMode();
                double startIntensity = info.ScaleFrom;
                double endIntensity = info.ScaleTo;
                // A negative ScaleTo means the whole scale lies below zero. fromBelowZero is set only
                // when the scale crosses zero, and in that case the baseline moves up to the pixel
                // where zero intensity falls.
                bool toBelowZero = info.ScaleTo < 0;
                bool fromBelowZero = info.ScaleFrom < 0 && !toBelowZero;

                // The point found for EndRange may lie just past it; it is stepped back once so
                // the last plotted point stays inside the range.
                int last = XYData.FindPoint(EndRange);
                if (last < 0)
                {    // Nothing to plot
                    return;
                }
                if (XYData.X(last) > EndRange) last--;
                if (last < first)
                {    // Nothing to plot
                    return;
                }
                // For example, first 120 and last 139 give 20 points to plot.
                int plotRange = last - first + 1;

                double intensityRange = info.IntensityRange;
                // A zero or negative intensity span gives no usable vertical scale, so nothing is
                // drawn.
                if (plotRange == 0 || intensityRange <= 0.0)
                {    // Nothing to plot
                    return;
                }
                double massRange = EndRange - StartRange;
                // With 800 pixels across and a mass range of 200, each data unit is 4 pixels wide.
                double massToPixel = ScaleFactorDataToPixels(massRange, xPixelRange);
                double intensityToPixel = ScaleFactorDataToPixels(intensityRange, yPixelRange);

                // The baseline is normally the bottom edge. When the scale crosses zero it moves
                // to the zero pixel: Bottom 420, intensityToPixel -0.4 and startIntensity -200
                // give -(-200) × -0.4 + 420 = 340.
                int heightOffsetFrom = RectangleRegion.Bottom;
                if (fromBelowZero)
                {
                    heightOffsetFrom=(int)(-startIntensity * intensityToPixel) + RectangleRegion.Bottom;	// inverted y indices
                }
                // The collision profile is rebuilt across the full width at the bottom edge before
                // any line, marker or label is placed, so heights from an earlier draw are
                // discarded.
                Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);

                InitializeLabelList(bigO, labelList);

                DrawIonMarkersIfEnabled(graphics, massToPixel);

                // The candidate table is null when labels are off; otherwise it is sized from the
                // number of points to plot.
                ApexLabelCandidate[] labelTable = InitializeLabelTable(plotRange, xPixelRange, labelPeaks, sLabelFormat);

                // The amplifier is used only when it exists and reports Filled(); BeginPlot is
                // called once before plotting starts.
                bool usesAmplifier = Amplifier != null && Amplifier.Filled();
                bool labelMarkers = false;
                // Used to create labels for the plot
                if (TraceMarker != null)
                {
                    // The scalers map mass from StartRange to the left edge and intensity from
                    // startIntensity to the bottom edge, using the same factors as the line plot.
                    DataScaler massScaler = new DataScaler
                    {
    DataLow=StartRange, DataHigh=EndRange, LowDataPixel=RectangleRegion.Left, ScaleFactor=massToPixel
};
                    DataScaler intensityScaler = new DataScaler
                    {
    DataLow=startIntensity, DataHigh=endIntensity, LowDataPixel=RectangleRegion.Bottom, ScaleFactor=intensityToPixel
};

                    TraceMarker.Draw(graphics, false, massScaler, intensityScaler, Amplifier, TraceNumber);
                }

                if (usesAmplifier)
                {
                    Amplifier.BeginPlot();
                }
                var plotter = new VerticalLinePlotter()
                {
                    Data = XYData,
                    EndPeakIndex = Length,
                    Graphics = graphics,
                    Collision = Collision,
                    UseAmplifier = usesAmplifier,
                    Amplifier = Amplifier,
                    StartRange = StartRange,
                    EndRange = EndRange,
                    StartIntensity = startIntensity,
                    DataToPixel = massToPixel,
                    IntensityToPixel = intensityToPixel,
                    PeakPen = peakPen,
                    MinimumLabelIntensity = MinimumLabelIntensity,
                    RectangleRegion = RectangleRegion
                };
                // The plotter draws every line from first onward, fills labelTable with candidates
                // and returns the number of candidates, which then becomes the label count.
                peaksToPlot = plotter.PlotAllLines(flagger, bigO, first, fromBelowZero, labelPeaks, heightOffsetFrom,
                    regularPen, annotation, peaksToPlot, labelTable);

                // Here's the part to precompute collision height values
                if (Collision != null)
                {
        // The height cache is built only after all lines are drawn, so label placement sees the
        // final trace outline.
        Collision.CreateTraceHeightCache();
    }

                if (labelPeaks)
                {   // Determine peak labels
                    // Since we make a few passes through the label generation code in this case,
                    // we need to reset the clash box or the labels end up being drawn backwards,
                    // like the highest priority labels are clashing with the lesser candidates,
                    // and preventing them from being drawn.
                    ClashBox.ClearClientData();
                    // Builder points, when available, replace the plotter's candidates before the
                    // labels are generated.
                    peaksToPlot = GetLabelsFromBuilder(peaksToPlot, ref labelTable, massToPixel);

                    GeneratePeakLabels(graphics, massToPixel, ref labelTable, ref peaksToPlot, ref bigO, ref bigOPixels);
                }
                // Used to draw peak flags no superimpose
                if (TraceMarker != null)
                {
                    DataScaler massScaler = new DataScaler
                    {
    DataLow=StartRange, DataHigh=EndRange, LowDataPixel=RectangleRegion.Left, ScaleFactor=massToPixel
};
                    DataScaler intensityScaler = new DataScaler
                    {
    DataLow=startIntensity, DataHigh=endIntensity, LowDataPixel=RectangleRegion.Bottom, ScaleFactor=intensityToPixel
};
                    // Markers are drawn a second time after the labels, with the same scalers as
                    // the first call.
                    TraceMarker.Draw(graphics, false, massScaler, intensityScaler, Amplifier, TraceNumber);
                }

                // User annotations come first and detected labels second, so each later label
                // avoids the ones already placed.
                DrawAnnotations(graphics, massToPixel, intensityToPixel, startIntensity);
                CreateDetectedAnnotations(graphics, massToPixel, intensityToPixel, startIntensity);
                // Marker flags reuse the annotation label that the plotter filled during
                // PlotAllLines.
                if (LabelMarkers)
                {
                    DrawFlags(graphics, annotation);
                }
                if (labelPeaks)
                {
                    labelList.DrawFont = DrawFont;
                    if (labelMarkers)
                    {
                        labelList.DrawFlagged(graphics);
                    }
                    else
                    {
                        labelList.Draw(graphics);
                    }
                    CreateCursorRegionsForPeakLabels();
                }
            }

        }
        #endregion
        #region FillStatics Helpers

        /// <summary>
        /// Returns null when labels are off. Otherwise the table holds one slot per plotted point,
        /// limited to the pixel width and never fewer than 10: 3 points give 10 slots, and 5000
        /// points across 800 pixels give 800. The format buffer is also reset to "F" plus the
        /// decimal places.
        /// </summary>
        private ApexLabelCandidate[] InitializeLabelTable(int peaksToPlot, int xPixelRange, bool labelPeaks,
		    StringBuilder sLabelFormat)
        {
	        ApexLabelCandidate[] labelTable=null;
            if (labelPeaks)
            {   // Create an array of candidates for labelling,
                // Guess at peaksToPlot
                var size = Math.Min(peaksToPlot, xPixelRange);
                if (size < 10)
                {
                    size = 10;
                }
                sLabelFormat.Length = 0;
                sLabelFormat.Append("F");
                sLabelFormat.AppendFormat("{0:d}", DecimalPlaces);

                labelTable = new ApexLabelCandidate[size];
            }
            return labelTable;
        }
        /// <summary>
        /// Ion markers are drawn only when the base-class marker object and its full marker list
        /// both exist.
        /// </summary>
        private void DrawIonMarkersIfEnabled(Graphics graphics, double massToPixel)
        {
            if (traceIonMarker != null && traceIonMarker.AllIonMarkerList != null)
            {
                DrawTraceIonMarkers(graphics, massToPixel);
            }
        }

        /// <summary>
        /// Pixels per data unit; a zero data range gives 0, so every value maps onto the low edge
        /// instead of dividing by zero.
        /// </summary>
        private static double ScaleFactorDataToPixels(double dataRange, int pixelRange)
        {
            double scaleFactor;
            if (dataRange != 0)
            {
                scaleFactor = (double)pixelRange / dataRange;
            }
            else
            {
                scaleFactor=0.0;
            }
            return scaleFactor;
        }

        /// <summary>
        /// Applies the shared region, collision, clash box, protection, shift limit and rotation to
        /// a label list before labels are added.
        /// </summary>
        private void InitializeLabelList(SizeF bigO, TextLabel labelList)
        {
            labelList.RectangleRegion = LabelRectangleRegion;
			labelList.Collision = Collision;
			labelList.ClashBox = ClashBox;
            labelList.SetProtection(true, true);
            // The shift limit is LabelOffset character widths, the same rule used in
            // GeneratePeakLabels.
            labelList.MaxShift = (int)(LabelOffset * bigO.Width);
			labelList.Rotate = RotateLabels;

        }
        #endregion
        // This method draws XY data as connected lines.
        protected void DrawConnected(Graphics graphics, Color traceColor, bool labelPeaks)
        {
			Overlaid = false; // So that the method GetScalingMode defaults to the trace we are
			// drawing on and not a trace from another superimpose

            double massRange = EndRange - StartRange;
            double intensityToPixel;
            int xPixelRange = (RectangleRegion.Right - RectangleRegion.Left);
            int yPixelRange = (RectangleRegion.Top - RectangleRegion.Bottom);
            int peaksToPlot;
            int endPeakCounter = 0;
            int Length = XYData.Length;

            // Thickness 0 asks for the default pen width for this graphics; any other value is
            // passed on as the requested thickness.
            using (Pen newPen= Thickness == 0 ?
                    new Pen(traceColor, (float) DrawnRectangle.GetPenWidth(graphics)) : new Pen(traceColor, (float) DrawnRectangle.GetPenWidth(graphics, Thickness)))
            {
                newPen.DashStyle = TraceDashStyle;

                bool usesAmplifier;
                bool releaseCollision = false;
                double startIntensity = 0.0;
                double endIntensity = 0.0;
                ApexLabelCandidate[] labelTable = null;
                TextLabel textLabelMarkers = new TextLabel();

                // We really want a temporary local peak labeller
                using (PeakColorTable peakLabels = CreatePeakColorTable(BioPeaks, 10, newPen))
                {
                    // regularPen is passed by reference to the plotter, which may switch it while
                    // drawing.
                    Pen regularPen = newPen;

                    SizeF previousSize = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
                    Size bigOPixels = new Size((int)previousSize.Width, (int)previousSize.Height);

                    // Make sure we have something to do
                    int first = FindFirstPointAfterStart();

                    // No point after the start, or an empty or inverted X range, means there is
                    // nothing to draw.
                    if (first < 0 || massRange <= 0.0)
                    {
                        return;
                    }

                    // Stepping back one point includes the segment from the last point before
                    // StartRange, so the line starts at the left edge; the clip region trims the
                    // overhang.
                    if (first > 0)
                    {
                        first--;
                    }

                    if (!Overlaid)
                    {
                        ScalingInfo info = GetScalingMode();
                        startIntensity = info.ScaleFrom;
                        endIntensity = info.ScaleTo;
                    }

                    // The count runs from the stepped-back first point to the end of the data and
                    // may include one point past EndRange.
                    peaksToPlot = GetPeaksToPlot(first, Length);

                    if (Overlaid)
                    {
                        labelPeaks = false;
                    }

                    // Allocate data table
                    if (labelPeaks)
                    {
                        // Same sizing rule as InitializeLabelTable: the point count limited to the
                        // pixel width, with at least 10 slots.
                        endPeakCounter = Math.Min(peaksToPlot, xPixelRange);
                        if (endPeakCounter < 10)
                        {
                            endPeakCounter = 10;
                        }
                    }
                    if (labelPeaks)
                    {
                        labelTable = new ApexLabelCandidate[endPeakCounter];
                    }

                    // Used to create labels for the plot
                    double massToPixel = (massRange != 0) ? (double)xPixelRange / massRange : 0.0;
                    double intensityRange = endIntensity - startIntensity;
                    // The intensity factor is negative because yPixelRange is Top minus Bottom,
                    // and it is 0 when the intensity range is empty.
                    intensityToPixel = (intensityRange != 0.0) ? (double)yPixelRange / intensityRange : 0.0;
                    // A temporary Collision is created only when annotations need one and none
                    // exists. releaseCollision records this so it can be dropped at the end and does
                    // not outlive this draw.
                    if (AnnotationList.Count != 0 && Collision == null)
                    {
                        // releaseCollision makes sure a Collision created here is set back to null
                        // at the end, so it does not outlive this draw.
                        Collision = new Collision();
                        releaseCollision = true;
                    }
                    if (DetectedAnnotationList.Count != 0 && Collision == null)
                    {
                        Collision = new Collision();
                        releaseCollision = true;
                    }

                    // The collision profile is rebuilt across the full width at the bottom edge
                    // before plotting.
                    if (Collision != null)
                    {
                        Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
                    }
                    DataScaler massScaler = new DataScaler
                    {
    DataLow=StartRange, DataHigh=EndRange, LowDataPixel=RectangleRegion.Left, ScaleFactor=massToPixel
};
                    DataScaler intensityScaler = new DataScaler
                    {
    DataLow=startIntensity, DataHigh=endIntensity, LowDataPixel=RectangleRegion.Bottom, ScaleFactor=intensityToPixel
};

                    // Markers are drawn before the line with true as the second argument and again
                    // after it with false.
                    if (TraceMarker != null)
                    {
                        TraceMarker.Draw(graphics, true, massScaler, intensityScaler, Amplifier, TraceNumber);
                    }

                    usesAmplifier = Amplifier != null && Amplifier.Filled();
                    if (usesAmplifier)
                    {
                        Amplifier.BeginPlot();
                    }
                    // At screen resolution the border is about 0.02 inch: 96 DPI gives (int)1.92 =
                    // 1 pixel and 192 DPI gives 3; other page units use 2, and the result is never
                    // below 1.
                    int clipBorder;
                    if (graphics.PageUnit == GraphicsUnit.Pixel)
                    {
                        clipBorder = (int)(0.02 * graphics.DpiX);
                    }
                    else
                    {
                        clipBorder = 2;
                    }
                    if (clipBorder < 1)
                    {
                        clipBorder = 1;
                    }
                    CreateClipRegion(graphics, clipBorder);
                    // The buffered line shares the Collision, so the segments it draws raise the
                    // collision heights that the labels later avoid.
                    BufferedLine line = new BufferedLine(Collision);

                    // Now fill all the peaks if required.
                    if (TraceMarker != null)
                    {
                        // Peak fills are drawn before the line so that the line appears on top of
                        // them.
                        FillAllPeaks(startIntensity, endIntensity, graphics);
                    }

                    // The test character size, the labelling flag, the candidate table and the
                    // marker label list go to the derived class's label support, which records
                    // candidates during plotting.
                    IConnectedPlotAutoLabelSupport labelSupport = GetLabelSupport(previousSize, labelPeaks, labelTable, textLabelMarkers);
                    // The end index is capped at the data length, because the count may include
                    // one point past EndRange.
                    int endPeakIndex = Math.Min(first + peaksToPlot, Length);
                    // May move first back so that extra trailing points are drawn joined to the
                    // point before them.
                    first = SupportExtraPoints(endPeakIndex, first);
                    // Candidates are collected when either peak labels or marker labels are
                    // wanted; points below MinimumLabelIntensity are passed to the labeller as the
                    // threshold.
                    ConnetedLineLabeller peakAnnotator = new ConnetedLineLabeller(labelPeaks || LabelMarkers,
                        labelSupport, MinimumLabelIntensity, endPeakCounter, XYData);

                    // We encapsulated the loop rendering in a class.

                    ConnectedLinePlotter plotter = new ConnectedLinePlotter(XYData, graphics, line,
                        usesAmplifier, Amplifier, startIntensity, massToPixel, intensityToPixel,
                        peakLabels, peakAnnotator)
                    {
                        RectangleRegion = RectangleRegion,
                        XRange = new DoubleRange(StartRange, EndRange),
                        ShowSymbols = ConnectedLineDrawSymbols,
                        SymbolDiameter = ConnectedLineSymbolDiameter
                    };

                    if (ConnectedLineDrawSymbols)
                    {
                        // Areas around the symbols are clip regions
                        // Our Symbol drawing routine uses DrawRegion explicitly for clipping
                        // Therefore, we have to reset the clip regions here
                         graphics.ResetClip();
                    }

                    // Draws the line from first up to endPeakIndex, smoothing between points when
                    // SmoothConnectedLines is set.
                    plotter.PlotConnectedLines(Length, first, ref regularPen, endPeakIndex, SmoothConnectedLines);

                    // This removes all clipping rather than restoring the clip that was in effect
                    // before CreateClipRegion.
                    graphics.ResetClip();

                    // Here's the part to precompute collision height values
                    if (Collision != null)
                    {
        // The height cache is built after the full line is drawn, so labels see the final outline.
        Collision.CreateTraceHeightCache();
    }

                    if (TraceMarker != null)
                    {
                        TraceMarker.Draw(graphics, false, massScaler, intensityScaler, Amplifier, TraceNumber);
                    }

                    // Common to all styles
                    GenerateAnnotations(graphics, massToPixel, intensityToPixel, startIntensity, previousSize);

                    // Marker flags use the label list that the label support filled during
                    // plotting.
                    if (LabelMarkers)
                    {
                        DrawFlags(graphics, textLabelMarkers);
                    }

                    if (labelPeaks)
                    {   // Determine peak labels
                        // The number of candidates recorded by the labeller becomes the label
                        // count for GeneratePeakLabels.
                        int theLabel = peakAnnotator.LabelsPlotted;
                        GeneratePeakLabels(graphics, massToPixel, ref labelTable, ref theLabel, ref previousSize, ref bigOPixels);
                    }
                    // Reset stuff about collisions in the trace
                    if (releaseCollision)
                    {
                        // Drops only a Collision that this method created; one supplied from
                        // outside is kept.
                        Collision = null;
                    }

                }
            }
        }

        /// <summary>
        /// Narrows the current clip to the plot rectangle grown by clipBorder on every side. For
        /// example, Left 50, Top 20, Right 850, Bottom 420 and border 2 give the rectangle (48, 18,
        /// 804, 404).
        /// </summary>
        private void CreateClipRegion(Graphics graphics, int clipBorder)
        {
            Region saveRegion = graphics.Clip;
            // Graphics.Clip returns a copy of the clip region, so the intersected region must be
            // assigned back for it to take effect.
            saveRegion.Intersect(new Rectangle(RectangleRegion.Left - clipBorder,
                RectangleRegion.Top - clipBorder,
                (RectangleRegion.Right - RectangleRegion.Left) + clipBorder * 2,
                (RectangleRegion.Bottom - RectangleRegion.Top) + clipBorder * 2));
            graphics.Clip = saveRegion;
        }
        #region Connected Line Support
        /// <summary>
        /// Get or set whether connected lines should have symbols drawn at data points
        /// </summary>
        public bool ConnectedLineDrawSymbols { get; set; }

        /// <summary>
        /// Get or set the width of the circle used to draw connected line symbols.
        /// </summary>
        public int ConnectedLineSymbolDiameter { get; set; }

        /// <summary>
        /// When the data reports extra trailing points and endPeakCounter - extra is positive,
        /// drawing restarts at endPeakCounter - extra - 1 so those points join on to the previous
        /// point. For example, endPeakCounter 50 and extra 3 give first = 46. The count is then
        /// reset to zero, so the extra points are honoured for one draw only.
        /// </summary>
        private int SupportExtraPoints(int endPeakCounter, int first)
        {
            // The extra-point count belongs to the data object; clearing it below affects every
            // later draw of that data.
            int extra = XYData.CountAdditionalPoints;
            if (extra > 0)
            {
                if (endPeakCounter - extra > 0)
                {
                    // Allow for extra points drawn on the end if requested
                    first = endPeakCounter - extra - 1;
                    XYData.CountAdditionalPoints = 0;
                }
            }
            return first;
        }
        #endregion
        #region Drawing TraceIonMarkers Methods
        /// <summary>
        /// Passes the current font, clash box, collision, range and mass scale to the ion marker
        /// object and lets it draw; a null Graphics draws nothing.
        /// </summary>
        protected void DrawTraceIonMarkers(Graphics graphics, double massToPixel)
        {
            if (graphics != null)
            {
                traceIonMarker.DrawFont = DrawFont;
                traceIonMarker.ClashBox = ClashBox;
                traceIonMarker.Collision = Collision;
                traceIonMarker.DrawIonMarker(graphics, StartRange, EndRange, RectangleRegion, massToPixel);
            }
        }
        #endregion
        /// <summary>
        /// Creates the peak pen that DrawAsLines uses for the given data; DrawAsLines disposes the
        /// result after the draw.
        /// </summary>
        public delegate IPeakPen PeakColorSupplier(IXYData data);
    }
}
