using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using System.Text;
using System.Collections.Generic;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
	public abstract class XyTraceBase : TraceBase
	{
		/// <summary>
		/// XyTraceBase provides a base for making line drawing traces with PlotCore.
		/// All the drawing styles, including bar traces and connected lines and vertical line traces
		/// are done by this class.
		/// </summary>
		protected XyTraceBase()
		{
			DecimalPlaces = 1;
			_labelOffset = 2.0;
			ApexLabelColor = PlotColor.Black;
			ApexLabelLineColor = PlotColor.DarkOliveGreen;
		}

		/// <summary>
		/// Splits the row in bars. This controls what value is shown in the bar.
		/// </summary>
		/// <value>
		/// The bar label.
		/// </value>
		/// <remarks>
		/// Set BarLabelLocation to None to stop any bar value labelling.
		/// </remarks>
		public LabelLocation BarLabelLocation { get; set; }

		/// <summary>
		/// This is the brush used to paint Bar values that are within the bars
		/// </summary>
		public PlotBrush BarValueInBarBrush { get; set; } = PlotBrush.White;

		/// <summary>
		/// For Bar mode plots, this brush is used to paint the values above the bars.
		/// </summary>
		public PlotBrush BarValueAboveBarBrush { get; set; } = PlotBrush.DimGray;

		/// <summary>
		/// This is the color of the labels on the peak apexes
		/// </summary>
		internal PlotColor ApexLabelColor { get; set; }
		/// <summary>
		/// The color used for the pointing lines for peak apex labels
		/// </summary>
		internal PlotColor ApexLabelLineColor { get; set; }
		/// <summary>
		/// The thickness of the line used for peak apex labels
		/// </summary>
		internal float ApexLabelLineThickness { get; set; }
		/// <summary>
		/// Indicates whenether the joining label lines of peak apexes are smooth or straight
		/// </summary>
		internal bool ApexLabelSmoothJoiningLine { get; set; }
		/// <summary>
		/// Indicates whether label positions are going to be shifted by Y values so the pointer lines
		/// can make down elbows, to point to labels that are above the peak apex.
		/// </summary>
		internal bool ApexLabelPermitElbows { get; set; }
		/// <summary>
		/// For down arrows (elbows), arbitrarily change the brush from transparent to this ApexLabelLineColor
		/// to create a 'gradient' effect.
		/// </summary>
		internal bool ApexLabelBlendLines { get; set; }

		internal bool ApexLabelAllowBelowPeakApex { get; set; }

		/// <summary>
		/// When set, no apex labels will be placed.
		/// </summary>
		/// <remarks>
		/// This can be used when custom labels are entirely responsible for
		/// labelling a trace.
		/// </remarks>
		public bool InhibitApexLabels { get; set; }

		internal bool SmoothConnectedLines { get; set; }
		internal bool IncludeMarkersInScaling { get; set; }

		protected double MinimumLabelIntensity { get; set; }

		protected bool LabelMarkers { get; set; }
		public bool CreateFillColorFromTraceColor { get; set; }
		public ColorBrightnessOptions BrightnessOptions { get; set; }

		/// <summary>
		/// Debugging aid so you can see the areas of the plot where labels are situated and label-candidate
		/// peaks are.
		/// </summary>
		/// <remarks>
		/// This is a class property rather than a static property for this reason
		/// </remarks>
		protected List<TextLabel> DetectedAnnotationList
		{
			get => _detectedAnnotationList;
			set => _detectedAnnotationList = value;
		}

		internal IXYData XyData { get; set; }
		private List<TextLabel> _detectedAnnotationList = new List<TextLabel>();
		public PlotDashStyle TraceDashStyle { get; set; }

		/// <summary>
		/// The stroke thickness of the line trace for this trace
		/// </summary>
		/// <remarks>
		/// If the stroke thickness is zero, it means to try to draw the line
		/// with the narrowest pixel width possible on the device.
		/// </remarks>
		public float Thickness { get; set; }

		/// <summary>
		/// The X axis value to set the start of the trace to.
		/// </summary>
		internal double StartRange { get; set; }
		/// <summary>
		/// The X axis value to set the end of the trace to.
		/// </summary>
		internal double EndRange { get; set; }

		/// <summary>
		/// The number of decimal places to show in peak labels
		/// </summary>
		public int DecimalPlaces
		{
			get;
			set;
		}


		/// <summary>
		/// Peak Apex labelling offset, in character widths.
		/// This lets labels shift left and right by a number of characters.
		/// </summary>
		protected double LabelOffset
		{
			get => _labelOffset;
			set => _labelOffset = value;
		}


		/// <summary>
		/// When true, vertical peak apex labels are drawn rotated 90 degrees.
		/// </summary>
		protected bool RotateLabels
		{
			get => _rotateLabels;
			set => _rotateLabels = value;
		}

		/// <summary>
		/// Scale factor converting data units to pixels
		/// </summary>
		/// <param name="dataRange">Range of data</param>
		/// <param name="pixelRange">Number of pixels</param>
		/// <returns>A scale factor that multiplies dataRange to get pixels.</returns>
		internal static double ScaleFactorDataToPixels(double dataRange, int pixelRange)
		{
			double scaleFactor;
			// A zero data range yields a scale of 0 rather than infinity, so every point maps onto
			// the start pixel instead of throwing or producing NaN coordinates.
			if (dataRange != 0.0)
			{
				scaleFactor = pixelRange / dataRange;
			}
			else
			{
				scaleFactor = 0;
			}

			return scaleFactor;
		}

		/// <summary>
		/// Get the range as specified with SetRange
		/// </summary>
		/// <param name="start">Starting point of range</param>
		/// <param name="end">Ending point of range</param>
		public void GetRange(out double start, out double end)
		{
			start = StartRange;
			end = EndRange;
		}

		/// <summary>
		/// Define the part of the line to show, for draw-as-vertical-lines and connected lines.
		/// </summary>
		/// <remarks>
		/// For these styles only, you can specify a range to show.
		/// </remarks>
		/// <param name="startRange"></param>
		/// <param name="endRange"></param>
		/// <param name="altRangeStart"></param>
		/// <param name="altRangeEnd"></param>
		public override void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
		{
			// Both alternate bounds at zero mean "no alternate range"; GetAltRange then falls back
			// to StartRange/EndRange. An alternate range of exactly 0 to 0 therefore can't be
			// requested.
			if (altRangeStart == 0 && altRangeEnd == 0)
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
			// An inverted range collapses to zero width at StartRange. DrawConnected returns early
			// on zero width, and ScaleFactorDataToPixels returns 0 for it.
			if (EndRange < StartRange)
			{
				EndRange = StartRange;
			}

			// The displayed-range and alt-range caches are invalidated here. The full-data
			// caches survive a range change.
			NormalizeToDisplayRangeValid = false;
			NormalizeToDisplayRangeMinValid = false;
			NormalizeToAltRangeValid = false;
			NormalizeToAltRangeMinValid = false;
		}

		/// <summary>
		/// Returns the largest Y axis value in the trace's data.
		/// </summary>
		public override double MaximumYdataValue()
		{
			// Sentinel below any realistic data. If no case of the switch runs, it is still in
			// place at the end and is reported as 0.
			var highestSoFar = -1e+50;
			var xydata = XyData;

			if (xydata == null)
			{
				return 0;
			}

			if (XyData.Length == 0)
			{
				return 0;
			}

			switch (BaseModeForTrace)
			{
				// The result is cached in NormalizeFullDataValue until NormalizeFullValid is
				// cleared. A change to XyData or the markers won't show up until then.
				case BaseMode.LargestData:
					if (NormalizeFullValid)
					{
						highestSoFar = NormalizeFullDataValue;
					}
					else
					{
						highestSoFar = xydata.GetMaximumY();
						if (IncludeMarkersInScaling)
						{
							highestSoFar = Math.Max(TraceMarker.GetMaximumY(TraceId), highestSoFar);
						}

						NormalizeFullDataValue = highestSoFar;
						NormalizeFullValid = true;
					}

					break;
				case BaseMode.LargestDisplayed:
					highestSoFar = MaximumYdataValueInDisplayedRange();
					break;
				case BaseMode.LargestAltRange:
					if (NormalizeToAltRangeValid)
					{
						highestSoFar = NormalizeToAltRangeDataValue;
					}
					else
					{
						double start;
						double end;
						GetAltRange(out start, out end);
						highestSoFar = xydata.GetMaximumYOverXRange(start, end);
						if (IncludeMarkersInScaling)
						{
							// The data maximum uses the alternate range, but the marker maximum
							// here uses the display range.
							highestSoFar = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, StartRange, EndRange), highestSoFar);
						}

						NormalizeToAltRangeDataValue = highestSoFar;
						NormalizeToAltRangeValid = true;
					}

					break;
			}

			// The sentinel survives only when no scaling mode matched. An empty or null trace has
			// already returned 0 above.
			if (highestSoFar == -1e+50)
			{
				highestSoFar = 0;
			}

			return highestSoFar;
		}

		/// <summary>
		/// Returns the largest Y axis value in the trace's displayed range.
		/// </summary>
		public override double MaximumYdataValueInDisplayedRange()
		{
			var xydata = XyData;

			if (xydata == null)
			{
				return 0;
			}

			double highestSoFar;

			// Cached until SetRange or another caller clears NormalizeToDisplayRangeValid. The
			// same cache is filled by LimitsOfY in LargestDisplayed mode.
			if (NormalizeToDisplayRangeValid)
			{
				highestSoFar = NormalizeToDisplayRangeDataValue;
			}
			else
			{
				highestSoFar = xydata.GetMaximumYOverXRange(StartRange, EndRange);
				if (IncludeMarkersInScaling)
				{
					highestSoFar = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, StartRange, EndRange), highestSoFar);
				}

				NormalizeToDisplayRangeDataValue = highestSoFar;
				NormalizeToDisplayRangeValid = true;
			}

			return highestSoFar;
		}

		/// <summary>
		/// Obtains the minimum Y ordinate in the trace
		/// </summary>
		/// <returns>The minimum Y ordinate in the trace</returns>
		protected override double MinimumYdataValue()
		{
			// Mirror of the maximum sentinel. Markers never take part in the minimum, so the lower
			// limit is always data only.
			var lowestSoFar = 1e+50;
			var xydata = XyData;

			if (xydata == null)
			{
				return 0;
			}

			if (XyData.Length == 0)
			{
				return 0;
			}

			switch (BaseModeForTrace)
			{
				case BaseMode.LargestData:
					if (NormalizeFullMinValid)
					{
						lowestSoFar = NormalizeFullDataMinValue;
					}
					else
					{
						lowestSoFar = xydata.GetMinimumY();
						NormalizeFullDataMinValue = lowestSoFar;
						NormalizeFullMinValid = true;
					}

					break;
				case BaseMode.LargestDisplayed:
					if (NormalizeToDisplayRangeMinValid)
					{
						lowestSoFar = NormalizeToDisplayRangeDataMinValue;
					}
					else
					{
						lowestSoFar = XyData.GetMinimumYOverXRange(StartRange, EndRange);
						NormalizeToDisplayRangeDataMinValue = lowestSoFar;
						NormalizeToDisplayRangeMinValid = true;
					}

					break;
				case BaseMode.LargestAltRange:
					if (NormalizeToAltRangeMinValid)
					{
						lowestSoFar = NormalizeToAltRangeDataMinValue;
					}
					else
					{
						double start;
						double end;
						GetAltRange(out start, out end);
						// Only the Low half of the limits is used. The High half is not stored
						// into the maximum cache here.
						var range = xydata.GetLimitsOverXRange(start, end);
						lowestSoFar = range.Low;
						NormalizeToAltRangeDataMinValue = lowestSoFar;
						NormalizeToAltRangeMinValid = true;
					}

					break;
			}

			if (lowestSoFar == 1e+50)
			{
				lowestSoFar = 0;
			}

			return lowestSoFar;
		}

		/// <summary>
		/// Finds the maximum and minimum limits of Y over the full data range.
		/// <remarks>
		/// Includes markers for label auto-scaling (which users may not want),
		/// and ignore display range and normalize-to-range settings.
		/// </remarks></summary>
		/// <returns>The maximum and minimum Y values across the data range.</returns>
		public override DoubleRange LimitsOfY()
		{
			var highestSoFar = -1e+50;
			var lowestSoFar = 1e+50;
			var xydata = XyData;

			if (xydata == null)
			{
				return default(DoubleRange);
			}

			if (XyData.Length == 0)
			{
				return default(DoubleRange);
			}

			switch (BaseModeForTrace)
			{
				case BaseMode.LargestData:
					// Both halves must be cached to use the cache. Otherwise both are recomputed
					// and both cache slots are overwritten together.
					if (NormalizeFullValid && NormalizeFullMinValid)
					{
						highestSoFar = NormalizeFullDataValue;
						lowestSoFar = NormalizeFullDataMinValue;
					}
					else
					{
						var range = xydata.GetLimitsOfY();
						highestSoFar = range.High;
						lowestSoFar = range.Low;
						if (IncludeMarkersInScaling)
						{
							highestSoFar = Math.Max(TraceMarker.GetMaximumY(TraceId), highestSoFar);
						}

						NormalizeFullDataValue = highestSoFar;
						NormalizeFullDataMinValue = lowestSoFar;
						NormalizeFullValid = true;
						NormalizeFullMinValid = true;
					}

					break;
				case BaseMode.LargestDisplayed:
					if (NormalizeToDisplayRangeValid && NormalizeToDisplayRangeMinValid)
					{
						highestSoFar = NormalizeToDisplayRangeDataValue;
						lowestSoFar = NormalizeToDisplayRangeDataMinValue;
					}
					else
					{
						var range = XyData.GetLimitsOverXRange(StartRange, EndRange);
						highestSoFar = range.High;
						lowestSoFar = range.Low;
						if (IncludeMarkersInScaling)
						{
							highestSoFar = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, StartRange, EndRange), highestSoFar);
						}

						NormalizeToDisplayRangeDataValue = highestSoFar;
						NormalizeToDisplayRangeValid = true;
						NormalizeToDisplayRangeDataMinValue = lowestSoFar;
						NormalizeToDisplayRangeMinValid = true;
					}

					break;
				case BaseMode.LargestAltRange:
					if (NormalizeToAltRangeValid && NormalizeToAltRangeMinValid)
					{
						highestSoFar = NormalizeToAltRangeDataValue;
						lowestSoFar = NormalizeToAltRangeDataMinValue;
					}
					else
					{
						double start;
						double end;
						GetAltRange(out start, out end);
						var range = xydata.GetLimitsOverXRange(start, end);
						highestSoFar = range.High;
						lowestSoFar = range.Low;
						if (IncludeMarkersInScaling)
						{
							highestSoFar = Math.Max(TraceMarker.GetMaximumYOverXRange(TraceId, start, end), highestSoFar);
						}

						NormalizeToAltRangeDataValue = highestSoFar;
						NormalizeToAltRangeValid = true;
						NormalizeToAltRangeDataMinValue = lowestSoFar;
						NormalizeToAltRangeMinValid = true;
					}

					break;
			}

			// An unmatched scaling mode returns the default range rather than the sentinel pair.
			// Callers must handle an empty DoubleRange.
			if (highestSoFar == -1e+50)
			{
				return default(DoubleRange);
			}

			return new DoubleRange(lowestSoFar, highestSoFar);
		}

		/// <summary>
		/// Get the alternative range usually used for label candidate scaling
		/// </summary>
		/// <param name="startRange">The start of the range</param>
		/// <param name="endRange">The end of the range</param>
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
		/// Finds the range of points over which we are going to draw; the range was passed by	
		/// the user with SetRange.
		/// In theory we should be able to just take the intersection of the range with the array indexes,
		/// however the starting or ending ordinate of the range may not exactly match the ordinate of a
		/// point in the array.
		/// We therefore selectively include or exclude the start and end point,
		/// to make sure everything inside the range is plotted and everything outside is not.
		/// </summary>
		/// <returns>A tuple containing the first point after the start of the range and the last point before the end of the range</returns>
		private Tuple<int, int> FindRangeOfDataPoints()
		{
			// The search runs from StartRange, bounded by EndRange. A negative result means no
			// point qualifies, and DrawConnected returns early in that case.
			var startPointIndex = XyData.FindFirstPointAfterStart(StartRange, EndRange);

			// if this is not the first point, include the preceding point (which will actually be just outside the start-range) 
			if (startPointIndex > 0)
			{
				startPointIndex--;
			}

			// The last point is stepped forward one index when it falls short of EndRange, so the
			// line reaches past the right edge. The step is skipped at the final array element to
			// avoid indexing past Length - 1.
			var lastPointIndex = XyData.FindPoint(EndRange);

			if (lastPointIndex >= 0 && lastPointIndex < XyData.Length - 1 && XyData.X(lastPointIndex) < EndRange)
			{
				lastPointIndex++;
			}

			return new Tuple<int, int>(startPointIndex, lastPointIndex);
		}

		/// <summary>
		/// Fill the height of all peaks
		/// </summary>
		/// <param name="startIntensity">The starting intensity. Markers are only filled from the intensity up; below it's left as is</param>
		/// <param name="endIntensity">The ending (highest) intensity in the data for this trace</param>
		/// <param name="graphics">The interface to the drawing system</param>
		protected void FillAllPeaks(double startIntensity, double endIntensity, IPlotRender graphics)
		{
			// Peaks are filled only when there are markers. The filler gets the current X range
			// and intensity span, so it must be called after scaling is known.
			var list = TraceMarker.MarkerList;
			if (list != null)
			{
				var peakFiller = new PeakFiller(graphics, Amplifier, RectangleRegion, Collision, XyData, StartRange,
					EndRange, startIntensity, endIntensity, TraceNumber, CreateFillColorFromTraceColor, TraceColor, BrightnessOptions ?? new ColorBrightnessOptions());
				peakFiller.FillPeaks(list);
			}
		}

		/// <summary>
		/// Prepare an IAnnotation for rendering
		/// </summary>
		/// <param name="annotation">Any kind of annotation object full of data to draw with</param>
		/// <param name="dataToPixel">How to translate from data X ordinate to pixels</param>
		/// <param name="intensityToPixel">How to translate from intensity Y ordinate to pixels</param>
		/// <param name="startIntensity">The geometric start of the intensity (Y) axis</param>
		/// <param name="bigO">The size of a text char</param>
		private void PrepareAnnotation(IAnnotations annotation, double dataToPixel, double intensityToPixel, double startIntensity, PlotSize bigO)
		{
			// PercentageThreshold is a percentage of the trace base. For example, a base of 2000
			// with 5 percent gives a threshold of 100. Zero or negative disables thresholding.
			if (annotation.PercentageThreshold > 0)
				annotation.Threshold = TraceAbsoluteBase() * annotation.PercentageThreshold / 100;
			else
				annotation.Threshold = 0;
			annotation.Convert(intensityToPixel, startIntensity, RectangleRegion.Bottom, dataToPixel, StartRange, RectangleRegion.Left, Amplifier);
			annotation.RectangleRegion = LabelRectangleRegion;
			annotation.DrawFont = DrawFont;
			// Clash and collision objects are attached only when the annotation asks to test them.
			// Otherwise they are set to null so the annotation ignores other labels.
			annotation.ClashBox = annotation.TestClashBox ? ClashBox : null;
			annotation.Collision = annotation.TestCollision ? Collision : null;
			// The shift is converted from characters to pixels. For example, 2 characters with an
			// "O" width of 7 gives a 14-pixel limit. MaxShift is left unchanged when shifting is
			// off.
			if (annotation.PermitShift && annotation.MaxCharacterShift > 0)
				annotation.MaxShift = (int)(annotation.MaxCharacterShift * bigO.Width);
			annotation.Drawn = LabelDrawn;
		}

		/// <summary>
		/// This routine is called after a label is actually drawn.
		/// It's purpose is to collect the areas of the text labels on the graph, for debugging
		/// purposes. By this we're able to test that the regions are being identified correctly and
		/// it makes sure they are.
		/// </summary>
		public void LabelDrawn(ILabel label, IBox box)
		{
			// The box is in pixels and its height runs Bottom minus Top. It is recorded as both
			// inner and outer region of the clickable area.
			var r = new PlotRectangle() { X = box.Left, Width = box.Right - box.Left, Y = box.Top, Height = box.Bottom - box.Top };
			var p = label.Position;
			var i = label.Intensity;
			var region = new CursorRegion(
				CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorIntensity, p, p, i, i,
				CursorRegion.TraceType.DefaultTrace, 1, "", -1) { Outer = r, Inner = r, TraceId = 0, Label = label };
			_labelRegions?.Add(region);
		}

		internal CursorInput LabelRegions
		{
			set => _labelRegions = value;
		}

		protected void CreateCursorRegionsForPeakLabels()
		{
			// Label regions are only collected when a CursorInput has been supplied through
			// LabelRegions.
			if (_labelRegions != null)
			{
				// every label candidate that has been drawn has a client data value
				// PlotPoint has the X value of where the data is (and so where the label is centered)
				foreach (var box in ClashBox.Boxes)
				{
					PlotRectangle rectangle;
					rectangle = default(PlotRectangle);
					var x = 0.0;
					var y = 0.0;
					var client = box.ClientData;
					// Boxes without client data are not labels, so they are skipped. Boxes
					// entirely outside the plot region are also dropped, so off-screen labels
					// can't be clicked.
					if (client != null)
					{
						rectangle.X = box.Left;
						rectangle.Width = box.Right - box.Left;
						rectangle.Y = box.Top;
						rectangle.Height = box.Bottom - box.Top;
						if (RectangleRegion.IntersectsWith(rectangle))
						{
							// Client data that is not a PlotPoint still creates a region, but at X
							// and Y of 0.
							if (client is PlotPoint point)
							{
								x = point.X;
								y = point.Y;
							}

							var region = new CursorRegion(
								CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorIntensity,
								x, x, y, y,
								CursorRegion.TraceType.DefaultTrace, 1, "", -1) { Outer = rectangle, Inner = rectangle, TraceId = 0 };
							_labelRegions.Add(region);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only slots 0 to 15 are accepted, matching the 16-entry colour arrays. Out-of-range
		/// indexes return false and change nothing.
		/// </summary>
		public bool BioPeakColor(int index, PlotColor color)
		{
			var retVal = false;
			if (index >= 0 && index < 16)
			{
				_peakColors[index] = color;
				_peakColorsAssigned[index] = true;
				retVal = true;
			}

			return retVal;
		}

		protected void InitPeakColors()
		{
			// Slots 9 to 15 default to black. The assigned flags are not touched here, so they
			// still record only the colours set through BioPeakColor.
			_peakColors[0] = PlotColor.FromRgb(0, 0, 255);
			_peakColors[1] = PlotColor.FromRgb(0, 255, 0);
			_peakColors[2] = PlotColor.FromRgb(255, 0, 0);
			_peakColors[3] = PlotColor.FromRgb(0, 255, 255);
			_peakColors[4] = PlotColor.FromRgb(255, 255, 0);
			_peakColors[5] = PlotColor.FromRgb(255, 0, 255);
			_peakColors[6] = PlotColor.FromRgb(128, 128, 0);
			_peakColors[7] = PlotColor.FromRgb(128, 0, 128);
			_peakColors[8] = PlotColor.FromRgb(0, 128, 128);
			for (var i = 9; i < 16; i++)
			{
				_peakColors[i] = PlotColor.Black;
			}
		}

		protected PeakColorTable CreatePeakColorTable(BioPeak[] peaks, int width, PlotPen pen)
		{
			return new PeakColorTable(_peakColorsAssigned, _peakColors, peaks, width, pen);
		}

		/// <summary>
		/// Draws the marker flag labels in a reduced size font.
		/// </summary>
		/// <param name="graphics">The drawing surface</param>
		/// <param name="textLabelMarkers">The marker labels to draw</param>
		protected void DrawFlags(IPlotRender graphics, TextLabel textLabelMarkers)
		{
			// Flag labels use three quarters of the trace font size. Both protection flags are on,
			// so flags and other labels avoid each other.
			var flagFont = new PlotFont(DrawFont.Face, DrawFont.Size * 0.75);
			textLabelMarkers.RectangleRegion = LabelRectangleRegion;
			textLabelMarkers.Collision = Collision;
			textLabelMarkers.ClashBox = ClashBox;
			textLabelMarkers.Rotate = false;
			textLabelMarkers.DrawFont = flagFont;
			textLabelMarkers.SetProtection(true, true);
			textLabelMarkers.Boxed = false;
			textLabelMarkers.Draw(graphics);
		}

		public BioPeak[] BioPeaks
		{
			get => _bioPeaks;
			// Setting the peaks rebuilds the detected annotation list at once. A later change to
			// DecimalPlaces or the peak colours won't apply until BioPeaks is set again.
			set
			{
				_bioPeaks = value;
				GenerateDetectedLabels();
			}
		}

		/// <summary>
		/// Delegate
		/// </summary>
		/// <remarks>
		/// Used by this class to obtain a populated peak colors array
		/// </remarks>
		public delegate IPeakPen PeakColorSupplier(IXYData data);

		/// <summary>
		/// PeakColors is what the user provides and PlotCore calls as necessary to get a color table.
		/// </summary>
		public PeakColorSupplier PeakColors { get; set; }

		private void GenerateDetectedLabels()
		{
			// A null assignment leaves the previous detected labels in place instead of clearing
			// them.
			if (_bioPeaks != null)
			{
				_detectedAnnotationList.Clear();
				var titles = new string[2];
				var labelFormat = new StringBuilder();
				var labelFormat2 = new StringBuilder();
				// This builds a composite format such as "{0:f1}" when DecimalPlaces is 1.
				labelFormat2.Append("{0:f");
				labelFormat2.AppendFormat("{0:d}", DecimalPlaces);
				labelFormat2.Append("}");
				foreach (var peak in _bioPeaks)
				{
					var format = new bool[] { peak.UseFormulaFormat, false };
					var label = peak.CreateLabel(titles, labelFormat, labelFormat2, format, DecimalPlaces, _peakColors);
					label.Trace = TraceId;
					_detectedAnnotationList.Add(label);
				}
			}
		}

		protected void GeneratePeakLabels(IPlotRender graphics, double dataToPixel, ref ApexLabelCandidate[] returnLabelTable, ref int returnLabel, ref PlotSize bigO, ref PlotSize bigOPixels)
		{
			ApexLabelCandidate[] labelTable;
			var labelFormat = new StringBuilder(20) { Length = 0 };
			labelFormat.Append("F");
			labelFormat.AppendFormat("{0:d}", DecimalPlaces);
			var labelsByPosition = new ConcurrentDictionary<float, int>();
			var allDataCustomLabelled = false;
			// If the builder returns null, the builder labels every point. Otherwise only the
			// points it returns are made candidates, after the threshold filter.
			if (CustomLabelsAvailable())
			{
				var replacementLabelPoints = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange, EndRange);
				if (replacementLabelPoints == null)
				{
					allDataCustomLabelled = true;
				}
				else
				{
					var dataAboveThreshold = FindDataAboveThreshold(replacementLabelPoints);
					if (dataAboveThreshold.Length != 0)
					{
						var count = dataAboveThreshold.Length;
						returnLabelTable = labelTable = new ApexLabelCandidate[count];
						// The dictionary is keyed by float position. Two candidates that round to
						// the same float keep only the first, through TryAdd, and the later lookup
						// finds only that one.
						labelsByPosition = new ConcurrentDictionary<float, int>(8, count); //concurrency level is estimate of number of threads
						// Each partition holds at least 2000 items, so small label sets run as a
						// single chunk and avoid parallel overhead.
						var granularity = Math.Max(2000, count / 8);
						// The label count is replaced by the custom candidate count. The table
						// passed in by reference is replaced too.
						returnLabel = count;// we're dealing explicitly with all candidate custom labels anyway
						Parallel.ForEach(Partitioner.Create(0, count, granularity), (range) =>
						{
							for (var j = range.Item1; j < range.Item2; j++)
							{
								var x = dataAboveThreshold[j].Low;
								var y = dataAboveThreshold[j].High;
								labelTable[j].Priority = y;
								labelTable[j].Position = x;
								labelTable[j].X = (int)((x - StartRange) * dataToPixel) + RectangleRegion.Left;
								// Y is the collision height above the label's X pixel, so this
								// must run after the trace has been drawn into Collision.
								labelTable[j].Y = Collision.Above(labelTable[j].X);
								labelsByPosition.TryAdd((float)labelTable[j].Position, j);
							}
						});
					}
				}
			}

			var labelList = new TextLabel
			{
				RectangleRegion = LabelRectangleRegion,
				Collision = Collision,
				ClashBox = ClashBox
			};
			labelList.SetProtection(true, true);
			labelList.MaxCharacterShift = _labelOffset;
			labelList.MaxShift = (int)(labelList.MaxCharacterShift * bigO.Width);
			labelList.Rotate = _rotateLabels;
			labelList.DrawFont = DrawFont;
			labelList.TextColor = ApexLabelColor;
			labelList.LineColor = ApexLabelLineColor;
			labelList.LineThickness = ApexLabelLineThickness;
			labelList.SmoothJoiningLine = ApexLabelSmoothJoiningLine;
			labelList.ElbowMarkersPermitted = ApexLabelPermitElbows;
			if (ApexLabelBlendLines)
			{
				// A quarter alpha of the line colour gives the faint end of the gradient brushes.
				var transparent = PlotColor.FromArgb((byte)(ApexLabelLineColor.A / 4), ApexLabelLineColor.R, ApexLabelLineColor.G, ApexLabelLineColor.B);

				labelList.ElbowBrush = new PlotLinearGradientBrush(ApexLabelLineColor, transparent, 90);
				labelList.ElbowDownBrush = new PlotLinearGradientBrush(transparent, ApexLabelLineColor, 90);
				labelList.LineBrush = new PlotLinearGradientBrush(ApexLabelLineColor, transparent, 90);
				labelList.LineDownBrush = new PlotLinearGradientBrush(transparent, transparent, 90);
			}

			labelList.ElbowMarkerShapes = 5;
			labelList.AllowLabelsBelowPeakApex = ApexLabelAllowBelowPeakApex;

			// Custom labelling checks availability again. The builder state is assumed unchanged
			// since the first check.
			if (CustomLabelsAvailable())
			{
				CreateCustomPeakLabels(graphics, returnLabelTable, returnLabel, bigOPixels, labelFormat, labelsByPosition,
					allDataCustomLabelled, labelList);
			}
			else
			{
				MakeApexLabelList(graphics, labelList, returnLabelTable, returnLabel, labelFormat.ToString(), bigOPixels, true, false, false, false);
				labelList.Draw(graphics);
				CreateCursorRegionsForPeakLabels();
			}
		}

		private DoubleRange[] FindDataAboveThreshold(DoubleRange[] initialXyPairs)
		{
			// The absolute value is used, so a negative minimum still filters by magnitude.
			var threshold = Math.Abs(MinimumLabelIntensity);
			var count = 0;
			for (var i = 0; i < initialXyPairs.Length; i++)
			{
				if (initialXyPairs[i].High >= threshold)
				{
					count++;
				}
			}

			DoubleRange[] dataAboveThreshold;
			// When every pair passes, the input array is returned as is, not copied.
			if (count == initialXyPairs.Length)
			{
				dataAboveThreshold = initialXyPairs;
			}
			else
			{
				dataAboveThreshold = new DoubleRange[count];
				count = 0;
				for (var i = 0; i < initialXyPairs.Length; i++)
				{
					if (initialXyPairs[i].High >= threshold)
					{
						dataAboveThreshold[count++] = initialXyPairs[i];
					}
				}
			}

			return dataAboveThreshold;
		}

		private bool CustomLabelsAvailable()
		{
			return (PeakLabelBuilderInterface != null && PeakLabelBuilderInterface.HasCustomLabels(TraceId));
		}

		private void CreateCustomPeakLabels(IPlotRender graphics, ApexLabelCandidate[] labelTable, int label, PlotSize bigOPixels, StringBuilder labelFormat, ConcurrentDictionary<float, int> labelsByPosition, bool allDataCustomLabelled, TextLabel labelList)
		{
			if (allDataCustomLabelled)
			{
				// First pass. Labels are test-drawn into a copied clash box to find placements.
				// Then that copy is cleared and the original restored, so the real draw isn't
				// blocked by the trial boxes.
				var existingClashBox = ClashBox;
				ClashBox = new ClashBox(existingClashBox);
				labelList.ClashBox = ClashBox;
				var format = labelFormat.ToString();
				MakeApexLabelList(graphics, labelList, labelTable, label, format, bigOPixels, true, false, true, false);
				labelList.TestDraw(graphics);
				labelList.ClashBox.Clear();
				ClashBox.Clear();
				ClashBox = existingClashBox;
				labelList.ClashBox = ClashBox;

				MakeApexLabelList(graphics, labelList, labelTable, label, format, bigOPixels, false, true, true, false);
				labelList.Draw(graphics);

				CreateCursorRegionsForPeakLabels();
			}
			else
			{
				var existingClashBox = ClashBox;
				ClashBox = new ClashBox(existingClashBox);
				labelList.ClashBox = ClashBox;

				MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, true, false, false, false);
				labelList.TestDraw(graphics);

				// this loop is used to construct a mask to stop any custom labels colliding with other custom labels
				foreach (var box in ClashBox.Boxes)
				{
					if (box.ClientData != null)
					{
						var x = (float)((PlotPoint)box.ClientData).X;
						// A box whose position is not in the dictionary, such as a non-custom
						// candidate, gets -1 and is ignored.
						var index = labelsByPosition.ContainsKey(x) ? labelsByPosition[x] : -1;
						if (index > -1)
						{
							labelTable[index].CustomLabel = true;
						}
					}
				}

				labelList.ClashBox.Clear();
				labelList.Clear();
				ClashBox.Clear();
				ClashBox = existingClashBox;
				labelList.ClashBox = ClashBox;
				MakeApexLabelList(graphics, labelList, labelTable, label, labelFormat.ToString(), bigOPixels, false, false, false, true);

				labelList.Draw(graphics);

				// create cursor regions and select only those that intersect with the trace region specified
				CreateCursorRegionsForPeakLabels();
			}
		}

		protected abstract void MakeApexLabelList(
			IPlotRender render,
			TextLabel list, ApexLabelCandidate[] table,
			int label, string s, PlotSize pixels,
			bool noFormulae, bool replaceCustomLabels, bool compact,
			bool specificDataCustomLabeled);

		protected abstract IConnectedPlotAutoLabelSupport GetLabelSupport(PlotSize o, bool peaks, ApexLabelCandidate[] table, TextLabel markers);

		private void PrepareAnnotations(double dataToPixel, double intensityToPixel, double startIntensity, PlotSize bigO)
		{
			// convert all the annotations; note that annotations can go over the background & foreground
			foreach (var regularAnnotation in AnnotationList)
			{
				PrepareAnnotation(regularAnnotation, dataToPixel, intensityToPixel, startIntensity, bigO);
			}

			foreach (var autoAnnotation in _detectedAnnotationList)
			{
				PrepareAnnotation(autoAnnotation, dataToPixel, intensityToPixel, startIntensity, bigO);
			}
		}

		private void RenderAnnotations(IPlotRender render, bool afterAutoLabels)
		{
			foreach (var regularAnnotation in AnnotationList)
			{
				if (regularAnnotation.DrawAfterPeakLabels == afterAutoLabels)
				{
					var rectangle = regularAnnotation as DrawnRectangle;
					rectangle?.Draw(render);
				}
			}

			foreach (var automaticAnnotation in _detectedAnnotationList)
			{
				if (automaticAnnotation.DrawAfterPeakLabels == afterAutoLabels)
				{
					// probably all bounding boxes
					automaticAnnotation.Draw(render);
				}
			}
		}

		/// <summary>
		/// The incoming index is returned as is when no custom labels apply. When they do, the
		/// table is replaced and the result is the replacement count.
		/// </summary>
		protected int GetLabelsFromBuilder(int labelIndex, ref ApexLabelCandidate[] labelTable, double massToPixel)
		{
			if (CustomLabelsAvailable())
			{
				var replacementLabelPoints = PeakLabelBuilderInterface.GetReplacementLabelPoints(TraceId, StartRange,
					EndRange);

				if (replacementLabelPoints != null && replacementLabelPoints.Length != 0)
				{
					labelTable = new ApexLabelCandidate[replacementLabelPoints.Length];
					labelIndex = 0;
					for (; labelIndex < replacementLabelPoints.Length; labelIndex++)
					{
						labelTable[labelIndex].Priority = replacementLabelPoints[labelIndex].High;
						labelTable[labelIndex].Position = replacementLabelPoints[labelIndex].Low;
						labelTable[labelIndex].X = (int)((replacementLabelPoints[labelIndex].Low - StartRange) * massToPixel) + RectangleRegion.Left;
						labelTable[labelIndex].Y = Collision.Above(labelTable[labelIndex].X, labelTable[labelIndex].X);
					}
				}
			}

			return labelIndex;
		}

		protected void DrawAsLines(IPeakFlagger flagger, IPlotRender graphics, bool labelPeaks)
		{
			var squarePixelRange = RectangleRegion.Right - RectangleRegion.Left;
			var tallPixelRange = RectangleRegion.Top - RectangleRegion.Bottom;
			var massCount = XyData.Length;
			int peakCounter;
			var peaksToPlot = 0;
			var labelFormat = new StringBuilder(20);
			var first = 0;
			var peakPen = flagger.RegularPen;
			var flags = new TextLabel();
			var bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
			var bigOPixels = new PlotSize((int)bigO.Width, (int)bigO.Height);

			// A negative first-peak index means no point lies at or after StartRange, so nothing
			// is drawn.
			var peaksFirstIndex = XyData.FindFirstPeak(StartRange);
			if (peaksFirstIndex < 0)
			{
				return;
			}

			ThermoFisher.CommonCore.PlotCore.Interfaces.IPeakPen peakColorsInRange;
			if (PeakColors == null)
			{
				peakColorsInRange = new ColorForPeak(CreatePeakColorTable(BioPeaks, 10, flagger.RegularPen), XyData); //default peak colors
			}
			else
			{
				peakColorsInRange = PeakColors(XyData);
			}

			var scale = GetScalingMode();
			var startIntensity = scale.ScaleFrom;
			var endIntensity = scale.ScaleTo;
			// All intensities at or below zero means labels are taken from minima. Only a
			// mixed-sign scale draws spikes from a zero line inside the plot.
			var labelMinimum = endIntensity < 0;
			var drawVertSpikes = startIntensity < 0 && !labelMinimum;

			for (peakCounter = peaksFirstIndex; peakCounter < massCount && XyData.X(peakCounter) <= EndRange; peakCounter++)
			{
				peaksToPlot++;
			}

			// find range of Y values
			var intensityRange = scale.IntensityRange;
			// Nothing to draw in the range, or a flat intensity scale, returns before any
			// collision or marker state is created.
			if (peaksToPlot <= 0 || intensityRange <= 0)
			{
				return;
			}

			var massToPixel = ScaleFactorDataToPixels(EndRange - StartRange, squarePixelRange);
			var intensityToPixel = ScaleFactorDataToPixels(intensityRange, tallPixelRange);


			var plotFromZero = true;
			// A positive minimum percentage means the axis doesn't start at zero, so lines start
			// at the bottom edge instead of at a zero base.
			if (scale.MinPercent > 0)
			{
				plotFromZero = false;
			}

			var zeroBasePos = RectangleRegion.Bottom;
			if (scale.MinPercent < 0 && scale.MaxPercent < 0)
			{
				zeroBasePos = RectangleRegion.Top;
				plotFromZero = false;
			}

			if (drawVertSpikes)
			{
				// The zero line is placed at the pixel where intensity 0 falls. For example, a
				// start of -50 at 2 pixels per unit puts it 100 pixels from the bottom.
				zeroBasePos = (int)(-startIntensity * intensityToPixel) + RectangleRegion.Bottom;
			}

			// The collision profile must be reset before plotting. The lines fill it, and labels
			// and annotations query it afterwards.
			Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
			DrawIonMarkersIfEnabled(graphics, massToPixel);
			var largestLabels = InitializeLabelTable(peaksToPlot, squarePixelRange, labelPeaks, labelFormat);
			var useAmplifier = (Amplifier != null && Amplifier.Filled());
			var behindPlot = true;
			RenderMarkers(graphics, startIntensity, endIntensity, massToPixel, intensityToPixel, behindPlot);
			if (useAmplifier)
			{
				Amplifier.BeginPlot();
			}

			var plotter = new VerticalLinePlotter
			{
				Data = XyData,
				EndPeakIndex = massCount,
				LineDraw = new BufferedLineEx(graphics, Collision),
				UseAmplifier = useAmplifier,
				Amplifier = Amplifier,
				StartRange = StartRange,
				EndRange = EndRange,
				StartIntensity = startIntensity,
				DataToPixel = massToPixel,
				IntensityToPixel = intensityToPixel,
				PeakPen = peakColorsInRange,
				MinimumLabelIntensity = MinimumLabelIntensity,
				RectangleRegion = RectangleRegion
			};
			first = plotter.PlotAllLines(flagger, bigO, peaksFirstIndex, drawVertSpikes, labelPeaks, plotFromZero, zeroBasePos, peakPen, flags, first, largestLabels);
			// The height cache is built only after every line is in, so annotations and labels see
			// the full trace.
			Collision?.CreateTraceHeightCache();

			var drawAfterLabels = false;
			PrepareAnnotations(massToPixel, intensityToPixel, startIntensity, bigO);
			RenderAnnotations(graphics, drawAfterLabels);

			if (labelPeaks && !InhibitApexLabels)
			{
				// Stale client data from earlier labels would give them cursor regions, so it is
				// cleared before new labels are placed.
				this.ClashBox.ClearClientData();
				first = GetLabelsFromBuilder(first, ref largestLabels, massToPixel);
				GeneratePeakLabels(graphics, massToPixel, ref largestLabels, ref first, ref bigO, ref bigOPixels);
			}

			behindPlot = false;
			RenderMarkers(graphics, startIntensity, endIntensity, massToPixel, intensityToPixel, behindPlot);
			if (LabelMarkers)
			{
				DrawFlags(graphics, flags);
			}

			CreateCursorRegionsForPeakLabels();
			drawAfterLabels = true;
			RenderAnnotations(graphics, drawAfterLabels);
		}

		protected void DrawAsBars(IPlotRender graphics, PlotColor barColor, double barSpacing, int maxBarWidth, bool labelBarsWithCount)
		{
			var squarePixelRange = RectangleRegion.Right - RectangleRegion.Left;
			var tallPixelRange = RectangleRegion.Top - RectangleRegion.Bottom;
			var massCount = XyData.Length;
			var bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
			var peaksFirstIndex = XyData.FindFirstPeak(StartRange);
			if (peaksFirstIndex < 0)
			{
				return;
			}

			var scale = GetScalingMode();
			var startIntensity = scale.ScaleFrom;
			var endIntensity = scale.ScaleTo;
			var labelMinimum = endIntensity < 0;
			var drawVertSpikes = startIntensity < 0 && !labelMinimum;

			int peakCounter;
			var peaksToPlot = 0;
			for (peakCounter = peaksFirstIndex; peakCounter < massCount && XyData.X(peakCounter) <= EndRange; peakCounter++)
			{
				peaksToPlot++;
			}

			// find range of Y values
			var intensityRange = scale.IntensityRange;
			if (peaksToPlot <= 0 || intensityRange <= 0)
			{
				return;
			}

			// Spacing is limited to 0 to 10, so bars take between a full slot and an eleventh of a
			// slot.
			if (barSpacing < 0)
			{
				barSpacing = 0;
			}

			if (barSpacing > 10)
			{
				barSpacing = 10;
			}

			var gap = barSpacing + 1;
			// Default width treats the plotted points as filling the range evenly. For example,
			// 500 pixels with 50 points gives 10 pixels per slot, and 5 pixels per bar at spacing
			// 1.
			double peakWidth = squarePixelRange / (float)peaksToPlot;
			var barWidth = peakWidth / gap;
			if (peaksToPlot >= 3)
			{
				// Try to detect if the gap between 1st and 2nd data points is within 1% of that of the 2nd and 3rd
				// We needed to make this correction because some consumers think they will make bar graphs by spreading the data out with doubles.
				// This is not correct - bar graphs should have uniform bar width.
				// We also have to recompute peakWidth
				var leftGap = XyData.X(peaksFirstIndex + 1) - XyData.X(peaksFirstIndex); // this is the width in data units with the weirdness in
				var rightGap = XyData.X(peaksFirstIndex + 2) - XyData.X(peaksFirstIndex + 1);
				// Only even spacing, within 1 percent between the first two gaps, switches to a
				// data-step width. Uneven data keeps the per-point width.
				if (rightGap <= leftGap * 1.01 && rightGap >= leftGap * 0.99)
				{
					var rangeInDataValues = (EndRange - StartRange) / leftGap;
					peakWidth = squarePixelRange / rangeInDataValues;
					barWidth = peakWidth / gap;
				}
			}
			else if (peaksToPlot == 2)
			{
				// If we only see 2 points to draw, just use the gap between.
				var peakStep = XyData.X(peaksFirstIndex + 1) - XyData.X(peaksFirstIndex); // this is the width in data units with the weirdness in
				// A zero step here would divide the range by zero. The shown code doesn't guard
				// it.
				var rangeInDataValues = (EndRange - StartRange) / peakStep;
				peakWidth = squarePixelRange / rangeInDataValues;
				barWidth = peakWidth / gap;

			}
			else if (peaksToPlot == 1)
			{
				// If we only see 1 point to draw, use the gap
				// If the peak is at the edge, it doesn't count
				// In this one case, we go to a bit more effort to find how big the non-edge gap is.
				var peakStep = 0.0;
				var haveValidStep = false;
				// A lone point uses its gap to a neighbour outside the range, preferring the one
				// before it.
				if (peaksFirstIndex > 0)
				{
					peakStep = XyData.X(peaksFirstIndex) - XyData.X(peaksFirstIndex - 1);
					haveValidStep = true;
				}
				else if (peaksFirstIndex < massCount - 1)
				{
					peakStep = XyData.X(peaksFirstIndex + 1) - XyData.X(peaksFirstIndex);
					haveValidStep = true;
				}


				if (haveValidStep)
				{
					var rangeInDataValues = (EndRange - StartRange) / peakStep;
					peakWidth = squarePixelRange / rangeInDataValues;
					barWidth = peakWidth / gap;
				}
			}


			// The bar width is limited to between 1 pixel and maxBarWidth.
			if (barWidth < 1)
			{
				barWidth = 1;
			}

			if (barWidth > maxBarWidth)
			{
				barWidth = maxBarWidth;
			}
			var barDrawStyle = new PlotPen(new PlotSolidColorBrush(barColor), barWidth);

			var massToPixel = ScaleFactorDataToPixels(EndRange - StartRange, squarePixelRange);
			var intensityToPixel = ScaleFactorDataToPixels(intensityRange, tallPixelRange);

			var zeroBasePos = RectangleRegion.Bottom;
			if (scale.MinPercent < 0 && scale.MaxPercent < 0)
			{
				zeroBasePos = RectangleRegion.Top;
			}

			if (drawVertSpikes)
			{
				zeroBasePos = (int)(-startIntensity * intensityToPixel) + RectangleRegion.Bottom;
			}

			Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);

			var useAmplifier = (Amplifier != null && Amplifier.Filled());
			var behindPlot = true;

			RenderMarkers(graphics, startIntensity, endIntensity, massToPixel, intensityToPixel, behindPlot);
			if (useAmplifier)
			{
				Amplifier.BeginPlot();
			}

			var plotter = new VerticalLinePlotter
			{
				Data = XyData,
				EndPeakIndex = massCount,
				LineDraw = new BufferedLineEx(graphics, Collision),
				UseAmplifier = useAmplifier,
				Amplifier = Amplifier,
				StartRange = StartRange,
				EndRange = EndRange,
				StartIntensity = startIntensity,
				DataToPixel = massToPixel,
				IntensityToPixel = intensityToPixel,
				DrawFont = DrawFont,
				MinimumLabelIntensity = MinimumLabelIntensity,
				RectangleRegion = RectangleRegion,
				BarValueAboveBarBrush = BarValueAboveBarBrush,
				BarValueInBarBrush = BarValueInBarBrush
			};

			peakCounter = plotter.PlotAllBars(peaksFirstIndex, zeroBasePos, barDrawStyle, bigO, labelBarsWithCount, BarLabelLocation, LabelRectangleRegion, (float)peakWidth);
			Collision?.CreateTraceHeightCache();
			var drawAfterLabels = false;

			PrepareAnnotations(massToPixel, intensityToPixel, startIntensity, bigO);
			RenderAnnotations(graphics, drawAfterLabels);

			behindPlot = false;
			RenderMarkers(graphics, startIntensity, endIntensity, massToPixel, intensityToPixel, behindPlot);

			CreateCursorRegionsForPeakLabels();

			drawAfterLabels = true;
			RenderAnnotations(graphics, drawAfterLabels);
		}

		private void RenderMarkers(IPlotRender render, double startIntensity, double endIntensity, double dataToPixel, double intensityToPixel, bool behindPlot)
		{
			if (TraceMarker != null)
			{
				// Both scalers map data low values to the left and bottom pixels. Markers share
				// the trace's scale.
				var xscaler = new DataScaler { DataLow = StartRange, DataHigh = EndRange, LowDataPixel = RectangleRegion.Left, ScaleFactor = dataToPixel };

				var yscaler = new DataScaler { DataLow = startIntensity, DataHigh = endIntensity, LowDataPixel = RectangleRegion.Bottom, ScaleFactor = intensityToPixel };
				BeginClipping(render);
				TraceMarker.Draw(render, behindPlot, xscaler, yscaler, Amplifier, RenderedMarkers, TraceNumber);
				render.PopClip();
			}
		}

		private ApexLabelCandidate[] InitializeLabelTable(int peaksToPlot, int pixelsAcrossTrace, bool labelPeaks, StringBuilder labelFormat)
		{
			ApexLabelCandidate[] largestLabels = null;
			if (labelPeaks)
			{
				// One candidate slot per point or per pixel, whichever is fewer, but never fewer
				// than 10.
				var size = Math.Min(peaksToPlot, pixelsAcrossTrace);
				if (size < 10)
				{
					size = 10;
				}

				labelFormat.Length = 0;
				labelFormat.Append("F");
				labelFormat.AppendFormat("{0:d}", DecimalPlaces);
				largestLabels = new ApexLabelCandidate[size];
			}

			return largestLabels;
		}

		private void DrawIonMarkersIfEnabled(IPlotRender graphics, double massToPixel)
		{
			if (TraceIonMarker?.AllIonMarkerList != null)
			{
				DrawTraceIonMarkers(graphics, massToPixel);
			}
		}

		protected void DrawConnected(IPlotRender graphics, PlotColor traceColor, bool labelPeaks)
		{
			DrawDetails.HasOnlyNegativeGoingPeakLabels = false;
			var rangeWidth = EndRange - StartRange;
			var squarePixelRange = RectangleRegion.Right - RectangleRegion.Left;
			var tallPixelRange = RectangleRegion.Top - RectangleRegion.Bottom;
			var massCount = XyData.Length;
			// A thickness of 0 asks for the narrowest device pen width.
			var peakPen = (Thickness == 0) ? new PlotPen(new PlotSolidColorBrush(traceColor), DrawnRectangle.GetPenWidth(graphics)) : new PlotPen(new PlotSolidColorBrush(traceColor), DrawnRectangle.GetPenWidth(graphics, Thickness));
			peakPen.DashStyle = TraceDashStyle;
			var useCollisionDetection = false;
			ApexLabelCandidate[] largestLabels = null;
			int collectCount;
			var endPeakCounter = 0;
			var flags = new TextLabel();
			var peakColors = CreatePeakColorTable(BioPeaks, 10, peakPen);
			var regularPen = peakPen;

			var bigO = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
			var bigOPixels = new PlotSize((int)bigO.Width, (int)bigO.Height);

			//  Work out an actual data point range which we're going to plot over;
			//  the range passed in by the user is probably not exactly the same as one or the data points
			//  so we will possibly include the point before and after in our range.
			//  We need to do this to make sure we chart everything in the range - no less and no more.
			var firstLastPointIndex = FindRangeOfDataPoints();

			var firstIndex = firstLastPointIndex.Item1;
			if (firstIndex < 0 || rangeWidth <= 0)
			{
				return;
			}

			var lastIndex = firstLastPointIndex.Item2;
			if (lastIndex < 0 || lastIndex < firstIndex)
			{
				return;
			}

			var firstX = XyData.X(firstIndex);
			if (XyData.X(lastIndex) < StartRange || firstX > EndRange)
			{
				return;
			}

			// find range of Y values
			var trackingMode = GetScalingMode();
			var startIntensity = trackingMode.ScaleFrom;
			var endIntensity = trackingMode.ScaleTo;
			var hasNoPositiveIntensities = startIntensity <= 0;
			var hasNoNegativeIntensities = endIntensity <= 0;
			// Negative labelling is used when the whole scale is non-positive, or when the base is
			// non-positive and data dips below zero.
			var labelMinimum = hasNoPositiveIntensities && hasNoNegativeIntensities || TraceBaseValue() <= 0 && GetMinimum() < 0;

			var rangeOfData = lastIndex - firstIndex + 1;

			if (labelPeaks)
			{
				collectCount = Math.Min(rangeOfData, squarePixelRange);
				if (collectCount < 10)
				{
					collectCount = 10;
				}

				endPeakCounter = collectCount;

				largestLabels = new ApexLabelCandidate[collectCount];
			}

			var labelsOnly = LabelMarkers;

			var startOfPixelRangeX = squarePixelRange / rangeWidth;
			var intensityRange = endIntensity - startIntensity;
			var startOfPixelRangeY = intensityRange != 0 ? tallPixelRange / intensityRange : 0;

			// we provide a collision detection object if anyone wants to find out
			// where on the trace we have drawn peaks.
			if (AnnotationList.Count != 0 && Collision == null)
			{
				Collision = new Collision();
				useCollisionDetection = true;
			}

			if (DetectedAnnotationList.Count != 0 && Collision == null)
			{
				Collision = new Collision();
				useCollisionDetection = true;
			}

			if (Collision != null)
			{
				// The collision profile is rebuilt only when the plot geometry moved, so profiles
				// kept from earlier draws are reused.
				if (!Collision.SamePoistion(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom))
				{
					Collision.Create(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Bottom);
				}

				DrawIonMarkersIfEnabled(graphics, startOfPixelRangeX);
			}


			var xscaler = new DataScaler { DataLow = StartRange, DataHigh = EndRange, LowDataPixel = RectangleRegion.Left, ScaleFactor = startOfPixelRangeX };

			var yscaler = new DataScaler { DataLow = startIntensity, DataHigh = endIntensity, LowDataPixel = RectangleRegion.Bottom, ScaleFactor = startOfPixelRangeY };

			var region = BeginClipping(graphics);

			// plot markers BENEATH the line markers
			if (TraceMarker != null)
			{
				TraceMarker.Draw(graphics, true, xscaler, yscaler, Amplifier, RenderedMarkers, TraceNumber);
			}

			var useAmplifier = (Amplifier != null && Amplifier.Filled());
			if (useAmplifier)
			{
				Amplifier.BeginPlot();
			}

			var bufferedLine = new BufferedLine(Collision) { TraceIsNegative = labelMinimum };

			// fill the height of all peaks
			if (TraceMarker != null)
			{
				FillAllPeaks(startIntensity, endIntensity, graphics);
			}

			var plotSupport = GetLabelSupport(bigO, labelPeaks, largestLabels, flags);
			// End index is capped to the data length.
			var notPlottedCount = Math.Min(firstIndex + rangeOfData, massCount);

			// Extra points are consumed once. Their count is reset so the next draw starts
			// normally.
			firstIndex = SupportExtraPoints(notPlottedCount, firstIndex);
			var labeler = new ConnetedLineLabeler(labelPeaks || LabelMarkers, plotSupport, MinimumLabelIntensity, endPeakCounter, XyData)
			{
				AllDataNegative = labelMinimum
			};

			var peakColorsTable = (peakColors != null && peakColors.IsInitialized) ? peakColors : null;

			var connectedPlotter = new ConnectedLinePlotter(XyData, graphics, bufferedLine, useAmplifier, Amplifier,
				startIntensity, startOfPixelRangeX, startOfPixelRangeY, peakColorsTable, labeler)
			{
				RectangleRegion = RectangleRegion,
				XRange = new DoubleRange(StartRange, EndRange),
				ShowSymbols = ConnectedLineDrawSymbols,
				SymbolDiameter = ConnectedLineSymbolDiameter
			};
			// The clip is lifted while drawing symbols so symbols at the edge aren't cut. It is
			// pushed back afterwards, so the later PopClip stays balanced.
			if (ConnectedLineDrawSymbols)
			{
				graphics.PopClip();
			}

			connectedPlotter.PlotConnectedLines(massCount, firstIndex, ref regularPen, notPlottedCount, SmoothConnectedLines);
			if (ConnectedLineDrawSymbols)
			{
				graphics.PushClip(region);
			}

			Collision?.CreateTraceHeightCache();

			if (TraceMarker != null)
			{
				TraceMarker.Draw(graphics, false, xscaler, yscaler, Amplifier, RenderedMarkers, TraceNumber);
			}

			// disable region
			graphics.PopClip();
			var annotationMode = false;
			PrepareAnnotations(startOfPixelRangeX, startOfPixelRangeY, startIntensity, bigO);
			RenderAnnotations(graphics, annotationMode);

			if (LabelMarkers)
			{
				DrawFlags(graphics, flags);
			}

			if (labelPeaks && !InhibitApexLabels)
			{
				// The labeler's plotted count is handed to label generation and the updated count
				// is written back.
				var labelsPlotted = labeler.LabelsPlotted;
				GeneratePeakLabels(graphics, startOfPixelRangeX, ref largestLabels, ref labelsPlotted, ref bigO, ref bigOPixels);
				labeler.LabelsPlotted = labelsPlotted;
			}

			// The second call renders annotations flagged to draw after the peak labels.
			RenderAnnotations(graphics, annotationMode == false);

			if (useCollisionDetection)
			{
				// destroy any existing internally created collision detection object
				Collision = null;
			}

			DrawDetails.HasOnlyNegativeGoingPeakLabels = labelMinimum;
		}

		/// <summary>
		/// Begin clipping of the graph area
		/// </summary>
		/// <param name="graphics">The drawing surface</param>
		/// <returns>A rectangle defining the clip region</returns>
		private PlotRectangle BeginClipping(IPlotRender graphics)
		{
			// The clip starts one pixel right of the left edge and is one pixel taller, so the
			// axis line isn't overdrawn while the bottom row stays visible.
			var region = new PlotRectangle(
				RectangleRegion.Left + 1,
				RectangleRegion.Top,
				RectangleRegion.Right - RectangleRegion.Left,
				RectangleRegion.Bottom - RectangleRegion.Top + 1)
			{ CustomDpi = RectangleRegion.CustomDpi };
			graphics.PushClip(region);
			return region;
		}

		public bool ConnectedLineDrawSymbols { get; set; }

		public int ConnectedLineSymbolDiameter { get; set; }

		/// <summary>
		/// Returns the first ordinate in the trace - usually the smallest.
		/// </summary>
		public override double TraceMinimumXdata()
		{
			if (XyData == null || XyData.Length == 0)
			{
				return 0;
			}

			return XyData.X(0);
		}

		/// <summary>
		/// Returns the last-plotted ordinate in the trace - usually the greatest.
		/// </summary>
		public override double TraceMaximumXdata()
		{
			if (XyData == null || XyData.Length == 0)
			{
				return 0;
			}

			return XyData.X(XyData.Length - 1);
		}

		private bool _alternateRangeSet;
		private double _alternateRangeStart;
		private double _alternateRangeEnd;
		private double _labelOffset;
		private bool _rotateLabels;
		private CursorInput _labelRegions;
		private BioPeak[] _bioPeaks;
		private readonly PlotColor[] _peakColors = new PlotColor[16];
		private readonly bool[] _peakColorsAssigned = new bool[16];
		private int SupportExtraPoints(int endPeakCounter, int first)
		{
			var countAdditional = XyData.CountAdditionalPoints;
			// The start index is only moved when enough points exist before the end. It then moves
			// back to include the additional points plus one.
			if (countAdditional > 0 && endPeakCounter - countAdditional > 0)
			{
				first = endPeakCounter - countAdditional - 1;
				XyData.CountAdditionalPoints = 0;
			}

			return first;
		}

		protected void DrawTraceIonMarkers(IPlotRender graphics, double massToPixel)
		{
			if (graphics != null)
			{
				TraceIonMarker.DrawFont = DrawFont;
				TraceIonMarker.ClashBox = ClashBox;
				TraceIonMarker.Collision = Collision;

				TraceIonMarker.DrawIonMarker(graphics, StartRange, EndRange, RectangleRegion, massToPixel);
			}
		}
	}
}
