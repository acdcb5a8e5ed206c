using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{

  /// <summary>
  /// GDI+ form of PlotCore's AxisBase (same layout and tick rules), for this assembly's Axis: the
  /// delegates measure in SizeF, draw lines at whole pixels and write text with a StringFormat.
  /// Base for drawn axes. Layout runs from (XStart, YStart) to (XEnd, YEnd) and maps
  /// MinDataValue..MaxDataValue linearly along it; all drawing goes through the delegates, so a
  /// SetupOnly pass can measure labels without drawing.
  /// </summary>
  public class AxisBase : DrawnRectangle
  {
    #region Delegates
    /// <summary>
    /// Method that should return the size of the passed text when drawn.
    /// </summary>
    /// <param name="text">The text to be measured.</param>
    /// <returns>The size of the text within a SizeF.</returns>
    public delegate SizeF StringSize(string text);

    /// <summary>
    /// Delegate signature for drawing a line.  Used for the axis lines.
    /// </summary>
    public delegate void DrawLine(int x1, int y1, int x2, int y2);

    /// <summary>
    /// Method that should contain the code to write a label at the indicated coordinates with the indicated angle.
    /// </summary>
    /// <param name="text">The text to be written.</param>
    /// <param name="textAngle">The angle of the text appearance.  Measured in degrees, top center of the character rotated about.  Clockwise rotation counts as a negative
    /// angle.</param>
    /// <param name="x">The x-coordinate of the spot to write with default to the settings in the StringFormat</param>
    /// <param name="y">The y-coordinate of the spot to write.</param>
    /// <param name="stringFormat">The StringFormat as passed in to the draw method.</param>
    public delegate void DrawRotatedText(string text, float textAngle, int x, int y, StringFormat stringFormat);

    #endregion

    protected const int LargestNumberOfDecimalPlaces = 12;
    private const int StepsPerDecimalPlace = 3;
    /// <summary>
    /// Ascending 1-2-5 sequence, three entries per power of ten, from 1e-12 upward. Index i maps to
    /// decimals as 12 - i/3, so index 36 is 1.0. The trailing 0.0 is a sentinel that stops
    /// GetLabelStep from running off the end.
    /// </summary>
    private static readonly double[] StepSizes ={
			1e-12,2e-12,5e-12,
			1e-11,2e-11,5e-11,
			1e-10,2e-10,5e-10,
			1e-9,2e-9,5e-9,
			1e-8,2e-8,5e-8,
			1e-7,2e-7,5e-7,
			1e-6,2e-6,5e-6,
			1e-5,2e-5,5e-5,
			1e-4,2e-4,5e-4,
			1e-3,2e-3,5e-3,
			1e-2,2e-2,5e-2,
			1e-1,2e-1,5e-1,
			1e0,2e0,5e0,
			1e1,2e1,5e1,
			1e2,2e2,5e2,
			1e3,2e3,5e3,
			1e4,2e4,5e4,
			1e5,2e5,5e5,
			1e6,2e6,5e6,
			1e7,2e7,5e7,
			1e8,2e8,5e8,
			1e9,2e9,5e9,
			1e10,2e10,5e10,
			1e11,2e11,5e11,
			1e12,2e12,5e12,
			1e13,2e13,5e13,
			1e14,2e14,5e14,
			1e15,
			0.0 };

    private readonly List<string> _tickLabelsArrayList = new List<string>();
    private double _longStepValue;

    // default exp digits for text
    // updated when axis drawing in SetupOnly mode (since it has to do the formatting anyway)
    private int _expLabelDigits = 6;

    private bool _tickLeft = true;
    #region Constructor

    public AxisBase()
    {
      MinimumHorizontalLabelGap = 3;
      MinimumLabelVerticalGap = 0.5;

    }

    #endregion

    #region Public Properties

    public bool AbsoluteScale { get; set; }
    public bool AxisAtZero { get; set; }
    public double DataRange
    {
      get { return MaxDataValue - MinDataValue; }
    }

    public bool DecimalMinor { get; set; }

    public bool DrawLineOnly { get; set; }

    public bool ExponentialScale { get; set; }

    public int FirstCategory { get; set; }

    public double FirstTickValue { get; protected set; }

    public bool IsLabelFormatted { get; set; }
    public string LabelFormat { get; set; }
    public double LabelStepValue { get; set; }
    public int LargestLabelSize { get; protected set; }
    public DrawLine LineDelegate { get; set; }
    public double MaxDataValue { get; set; }
    public double MinDataValue { get; set; }
    public double MinimumHorizontalLabelGap { get; set; }
    public double MinimumLabelVerticalGap { get; set; }
    public DrawRotatedText RotateDelegate { get; set; }
    public bool SetupOnly { get; set; }
    public bool ShowFinalValue { get; set; }
    public StringSize SizeDelegate { get; set; }
    public bool TickAbove { get; set; }

    public bool TickLeft
    {
      get { return _tickLeft; }
      set { _tickLeft = value; }
    }

    public bool UseTextTickLabels { get; set; }

    public int XEnd { get; set; }

    public int XStart { get; set; }

    public int YEnd { get; set; }

    public int YStart { get; set; }

    #endregion

    #region Internal Properties

    internal bool AxisIsHorizontal
    {
      get { return Height == 0; }
    }

    internal bool AxisIsSteep
    {
      get { return Math.Abs(Height) >= Math.Abs(Width); }
    }

    internal bool AxisIsVertical
    {
      get { return Width == 0; }
    }

    internal int Height
    {
      get { return YEnd - YStart; }
    }

    internal double LinesForSlantedLabels { get; set; }
    internal List<string> TickLabelsArrayList
    {
      get { return _tickLabelsArrayList; }
    }

    internal int Width
    {
      get { return XEnd - XStart; }
    }

    #endregion
  
    #region Public Methods

    public GenericRange<Point> AxisPointRange()
    {
      return new GenericRange<Point>(new Point(XStart, YStart), new Point(XEnd, YEnd));
    }

    /// <summary>
    /// A zero range returns a default point rather than dividing by zero.
    /// </summary>
    public Point DataToPoint(double data)
    {
      Point result = new Point();

      double dataOffset = data - MinDataValue;
      if (DataRange != 0)
      {
        result.X = (int)(dataOffset * Width / DataRange) + XStart;
        result.Y = (int)(dataOffset * Height / DataRange) + YStart;
      }

      return result;
    }

    public void SetDataRange(double min, double max, bool showFinal)
    {
      MinDataValue = min;
      MaxDataValue = max;
      ShowFinalValue = showFinal;
    }

    /// <summary>
    /// Adding a text label turns text mode on and forces DecimalMinor off. Passing add false clears
    /// every text label.
    /// </summary>
    public void SetTickLabel(bool add, string tickLabels)
    {
      DecimalMinor = (add == false) && DecimalMinor;

      if (add)
      {
        UseTextTickLabels = true;
        _tickLabelsArrayList.Add(tickLabels);
      }
      else
      {
        UseTextTickLabels = false;
        _tickLabelsArrayList.Clear();
      }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Counts lines first and returns early when either axis has none. Steps of 1e-15 or below are
    /// treated as zero so the counting loops always terminate. Values within 1e-20 of zero go to
    /// enhancedDrawer.
    /// </summary>
    internal static void DrawGridLines(AxisBase theXAxis, AxisBase theYAxis, DrawLine lineDrawer, DrawLine enhancedDrawer, bool horizontal, bool vertical, bool sparse,
                                       bool enhanceZeroGrid)
    {
      double xLineValue;
      double yLineValue;
      double firstYTick;
      double yStep;
      if (sparse)
      {
        yStep = theYAxis._longStepValue;
        firstYTick = theYAxis.FindFirstTick(yStep);
      }
      else
      {
        firstYTick = theYAxis.FirstTickValue;
        yStep = theYAxis.LabelStepValue;
      }

      double minYDataValue = theYAxis.MinDataValue;
      double maxYValue = theYAxis.MaxDataValue;

      double firstXTick;
      double xStep;
      if (sparse)
      {
        xStep = theXAxis._longStepValue;
        firstXTick = theXAxis.FindFirstTick(xStep);
      }
      else
      {
        firstXTick = theXAxis.FirstTickValue;
        xStep = theXAxis.LabelStepValue;
      }

      double minXDataValue = theXAxis.MinDataValue;
      double maxXValue = theXAxis.MaxDataValue;

      // how many lines are there?
      int numberOfXLines = 0;
      int numberOfYLines = 0;

      if (Math.Abs(yStep) > 1e-15 && Math.Abs(xStep) > 1e-15)
      {
        // count the X lines
        if (minXDataValue < maxXValue)
        {
          xLineValue = firstXTick;
          while (xLineValue <= maxXValue)
          {
            numberOfXLines++;
            xLineValue += xStep;
          }
        }
        // count the Y lines
        if (minYDataValue < maxYValue)
        {
          yLineValue = firstYTick;
          while (yLineValue <= maxYValue)
          {
            numberOfYLines++;
            yLineValue += yStep;
          }
        }
      }

      // don't bother if there are no lines
      //
      if ((numberOfXLines != 0) && (numberOfYLines != 0))
      {
        // determine the edges of the plot
        GenericRange<Point> range = theXAxis.AxisPointRange();
        int left = range.Low.X;
        int right = range.High.X;
        GenericRange<Point> ya = theYAxis.AxisPointRange();
        int yLeft = ya.Low.X;
        int yTop = ya.Low.Y;
        int yBottom = ya.High.Y;

        if (vertical)
        {
          int yWidth = theYAxis.Width;
          for (int lineIndex = 0; lineIndex < numberOfXLines; lineIndex++)
          {
            // figure out the axis value
            xLineValue = firstXTick + lineIndex * xStep;

            // draw a vertical grid line at this pixel
            int gridX = theXAxis.DataToPoint(xLineValue).X;
            // enhance the grid coordinate 0
            if (Math.Abs(xLineValue) < 1e-20 && enhanceZeroGrid != false)
            {
              enhancedDrawer(gridX, yTop, gridX + yWidth, yBottom);
            }
            else
            {
              // but not if directly on the left edge of the plot
              if (gridX != theYAxis.XStart)
              {
                lineDrawer(gridX, yTop, gridX + yWidth, yBottom);
              }
            }
          }
        }


        // draw horizontal lines?
        if (horizontal)
        {
          for (int lineIndex = 0; lineIndex < numberOfYLines; lineIndex++)
          {
            // figure out the axis value
            yLineValue = firstYTick + lineIndex * yStep;

            Point asIntegers = theYAxis.DataToPoint(yLineValue);
            // Horizontal offset of this Y tick from the Y axis start, so grid lines follow a
            // slanted Y axis.
            int xOffset = asIntegers.X - yLeft;
            int gridY = asIntegers.Y;
            int plotLeft = left + xOffset;
            int plotRight = right + xOffset;
            // Skips the line that would overlap the X axis itself.
            if (gridY != theXAxis.YStart)
            {
              // enhance grid coordinate 0
              if (Math.Abs(yLineValue) < 1e-20 & enhanceZeroGrid)
              {
                enhancedDrawer(plotLeft, gridY, plotRight, gridY);
              }
              else
              {
                lineDrawer(plotLeft, gridY, plotRight, gridY);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns -1 or 1 to negate the tick length. Steep or vertical axes get horizontal ticks,
    /// which go left when TickLeft is set; other axes get vertical ticks, which go up when
    /// TickAbove is set.
    /// </summary>
    internal int GetTickDirection(out TickDirection direction)
    {
      if (AxisIsVertical || AxisIsSteep)
      {
        direction = TickDirection.TickHorizontal;
        return _tickLeft ? -1 : 1;
      }

      direction = TickDirection.TickVertical;
      return TickAbove ? -1 : 1;
    }

    #endregion

    #region Protected Methods

    public enum TickDirection
    {
      TickVertical,
      TickHorizontal
    }

    /// <summary>
    /// Maps a count of decimal places to an index in StepSizes. Example: decimals 2 gives (12 - 2)
    /// * 3 = 30, which is 1e-2. Values outside 0..12 fall back to index 0, the smallest step.
    /// </summary>
    protected static int StartingStep(int decimals)
    {
      // the starting step is calculated as a value from 0 to LargestNumberOfDecimalPlaces*StepsPerDecimalPlace
      //

      if (decimals <= LargestNumberOfDecimalPlaces && decimals >= 0)
      {
        return (LargestNumberOfDecimalPlaces - decimals) * StepsPerDecimalPlace;
      }

      return 0;
    }

    protected Size DrawAxis(int graphicsPixelsPerInch, int startStepValue, double minTickGapInInches, StringFormat stringFormat)
    {
      // draw a line from start to finish (even though a lot of what we hope to draw might go outside this range)
      //
      if (!SetupOnly)
      {
        LineDelegate(XStart, YStart, XEnd, YEnd);
      }
      // get the longest axis label, assuming simple formatting no less than
      // maxDataValue
      double labelCount, maxLabelsAcross;
      int decimalPlaces;
      int longestDescender;
      int longestTall;
      string representativeLabel = MaxDataValue.ToString("F0", new NumberFormatInfo());
      SizeF size = SizeDelegate(representativeLabel);
      longestTall = (int)size.Width;
      longestDescender = (int)size.Height;
      int descenderedCharacterWidth = (int)SizeDelegate("O").Width;
      // Vertical pitch between labels is text height times (1 + gap). Example: height 12 with gap
      // 0.5 gives 18 px.
      int labelSpacing = (int)(longestDescender * (1 + MinimumLabelVerticalGap)); // external gap between labels in Y direction
      double maxLabelsDown = (double)Math.Abs(Height) / labelSpacing;

      int finalStepValue; // ultimate index of the tick mark size selection.
      int labelXSpacing;
      LargestLabelSize = 0;

      finalStepValue = GetLabelStep(startStepValue, out decimalPlaces, longestTall, descenderedCharacterWidth, out labelXSpacing, out labelCount,
                                    out maxLabelsAcross, maxLabelsDown);

      SizeF labelIndent = SizeDelegate("0");
      Size result = new Size {Width=  (int)labelIndent.Width, Height=  longestDescender};

      LabelStepValue = StepSizes[finalStepValue];

      _longStepValue = GetLongStep(finalStepValue);

      if (LabelStepValue > 0)
      {
        double crowdStep;
        if (labelCount <= maxLabelsAcross)
        {
          // Value span that one label occupies, used to suppress tick labels this close to the
          // separately written final value.
          crowdStep = Math.Abs(DataRange * labelXSpacing / Width);
        }
        else
        {
          crowdStep = Math.Abs(DataRange * labelSpacing / Height);
        }

        // Index 36 is the 1.0 step. Unless DecimalMinor is set, minor ticks never go finer than
        // whole units.
        int minStep = (DecimalMinor) ? 0 : 36;
        // The +1 makes the pixel gap at least 1, even when minTickGapInInches is 0.
        int minTickGap = (int)(minTickGapInInches * graphicsPixelsPerInch + 1);

        DrawAllTickMarks(maxLabelsDown,maxLabelsAcross, finalStepValue, minStep, minTickGap, longestDescender, crowdStep, decimalPlaces, stringFormat);
      }

      return result;
    }

    /// <summary>
    /// Returns the height that should be used for an X axis, based on the label gap and the size of the
    /// axis labels.
    /// </summary>
    /// <returns></returns>
    protected int GetAxisHeight()
    {
      SizeF bigTextSize = SizeDelegate("O");
      Size textSize = Size.Round(bigTextSize);
      return GetAxisHeight(textSize.Height, textSize.Width);
    }

    #endregion

    #region Private Methods

    // calculate the modulus of (double divisions) with fractional preservation (item % divideBy)
    private static double Fmod(double item, double divideBy)
    {
      long toRemove = (long)(item / divideBy);
      return item - toRemove * divideBy;
    }


    #region Private Methods

    /// <summary>
    /// Draws minor ticks first, because DrawMinorTicks returns the finest step it reached and that
    /// index is reused as the label step for vertical text ticks. The labelled ticks are drawn
    /// last, and their first value is stored in FirstTickValue for the grid.
    /// </summary>
    private void DrawAllTickMarks(double maxLabelsDown, double maxLabelsAcross, int minorStepIndex, int minimumMinorStep, int minTickGap, int charHeight, double crowdStep, int decimalPlaces, StringFormat stringFormat)
    {
      StringBuilder stringBuilder = new StringBuilder(30);
      // Major ticks are 3/5 of the character height and minor ticks 2/5. Example: with charHeight
      // 10, major is 6 px and minor is 4 px.
      int highTick = (charHeight * 3) / 5;
      int lowTick = (charHeight * 2) / 5;

      TickDirection tickDirection;
      GetTickDirection(out tickDirection);

      // draw minor ticks from the label step size down to the minimum step.
      if (!DrawLineOnly)
      {
        minorStepIndex = DrawMinorTicks(tickDirection, minorStepIndex, minimumMinorStep, minTickGap, lowTick, stringFormat);
      }



      if (tickDirection == TickDirection.TickVertical && UseTextTickLabels)
      {
        if (minorStepIndex < 0)
        {
          return;
        }

        LabelStepValue = StepSizes[minorStepIndex];
      }

      bool drawText = maxLabelsAcross >= 1 || maxLabelsDown >= 1;
      string format = string.Empty;

      if (DrawLineOnly)
      {
        drawText = false;
      }

      if (drawText)
      {
        if (IsLabelFormatted)
        {
          format = LabelFormat;
        }
        else
        {
          stringBuilder.Length = 0;
          stringBuilder.Append("{0:F");
          stringBuilder.AppendFormat("{0:d}", decimalPlaces);
          stringBuilder.Append("}");
          format = stringBuilder.ToString();
        }
      }

      //  Draw the labelled ticks.
      //
      if (!DrawLineOnly)
      {
        FirstTickValue = DrawTickMarks(LabelStepValue, -1, highTick, drawText, format, crowdStep, stringFormat);
      }
    }

    /// <summary>
    /// Steps down through finer sizes while each one still spaces ticks at least minTickGap pixels
    /// apart. Each level halves the tick length. Ticks that coincide with the coarser level are
    /// skipped by DrawTickMarks through previousStep.
    /// </summary>
    private int DrawMinorTicks(TickDirection tickDirection, int minorStepIndex, int minimumMinorStep, int minTickGap, int minorTickHeight, StringFormat stringFormat)
    {
      bool drawMinorTicks;
      do
      {
        int formerStep = minorStepIndex;
        // Step down to the next smaller size, skipping from a 5 step directly to a 1 step.
        if ((minorStepIndex % 3) == 2)
        {
          minorStepIndex -= 2;
        }
        else
        {
          minorStepIndex -= 1;
        }
        // don't go off the end of the steps array
        if (minorStepIndex < 0)
        {
          break;
        }

        // be more strict when in a decimal minor situation
        if (minorStepIndex < minimumMinorStep)
        {
          minorStepIndex = minimumMinorStep;
        }

        double step = StepSizes[minorStepIndex];

        // check if we should draw at this scale
        int minorStep;
        if (tickDirection == TickDirection.TickVertical)
        {
          minorStep = (int)(step * Math.Abs(Width) / DataRange);
        }
        else
        {
          minorStep = (int)(step * Math.Abs(Height) / DataRange);
        }


        // Requires strict progress, because the clamp to minimumMinorStep can leave the index
        // unchanged, which would otherwise loop forever.
        drawMinorTicks = minorStepIndex < formerStep && (minorStep >= minTickGap);

        if (drawMinorTicks)
        {
          DrawTickMarks(step, StepSizes[formerStep], minorTickHeight, false, string.Empty, 0, stringFormat);
        }

        minorTickHeight /= 2;
      } while (drawMinorTicks);

      return minorStepIndex;
    }

    private int DrawTextLabelForTickMark(double firstTick, TickDirection tickDirection, double rotatedLabelStep, double textAngle, StringFormat stringFormat, StringBuilder labelTextBuilder, string format, int tickIndex, double tickValue, double xpointForTick, double ypointForTick, double crowdStep, int pixelsPerTick)
    {
      int trailingZeros = 0;
      if (ShowFinalValue && !UseTextTickLabels && Math.Abs(tickValue - MaxDataValue) < crowdStep)
      {
        // don't draw a label this close to the final value, which is drawn separately
        return 0;
      }

      double xpoint = xpointForTick;
      double ypoint = ypointForTick;

      // Prepare to print the label to put at this tick.
      //
      labelTextBuilder.Length = 0;
      // The +0.1 guards against truncating a value like 2.9999 down to 1 below the intended
      // category index.
      int tickLabelIndex = (int)(tickValue - FirstCategory + 0.1);
      if (UseTextTickLabels && tickLabelIndex >= 0 && tickLabelIndex < _tickLabelsArrayList.Count)
      {
        labelTextBuilder.Append(_tickLabelsArrayList[tickLabelIndex]);
      }
      else
      {
        trailingZeros = FormatAxisLabel(labelTextBuilder, format, tickValue);
      }
      string text = labelTextBuilder.ToString();
      LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);


      if (SetupOnly)
      {
        return trailingZeros;
      }



      // if xpoint is too near the edge of the plot, the text will be moved inside
      // or not drawn at all
      bool useOriginalValues = false;
      // Edge nudging applies only to unrotated, centred labels on horizontal axes. A label moves
      // inward only if the shift is smaller than the free space per tick; otherwise it is not
      // drawn.
      bool toDrawNumber = Math.Abs(textAngle) < 0.00001;
      if (toDrawNumber && stringFormat.Alignment == StringAlignment.Center && tickDirection == TickDirection.TickVertical)
      {
        bool lastTickNumber = (firstTick + (tickIndex + 1) * rotatedLabelStep > MaxDataValue);
        if (lastTickNumber || tickIndex == 0)
        {
          SizeF size = SizeDelegate(text);
          int tickWidth = pixelsPerTick - (int)size.Width;
          if (lastTickNumber)
          {
            double rightEdgeOfText = xpoint + size.Width / 2;
            // is the number gonna bump into the edge?
            if (rightEdgeOfText > RectangleRegion.Right)
            {
              // first check distance from the right edge
              int edgeDistance = RectangleRegion.Right - (int)size.Width / 2 - 1;
              if (Math.Abs(xpoint - edgeDistance) < tickWidth)
              {
                xpoint = edgeDistance;
              }
              else
              {
                // then there's no way they'll fit gracefully.
                useOriginalValues = true;
              }
            }
          }
          if (tickIndex == 0)
          {
            double leftEdgeOfText = xpoint - size.Width / 2;
            // is the number gonna bump into the edge?
            if (leftEdgeOfText < RectangleRegion.Left)
            {
              // first check distance from the left edge
              int edgeDistance = RectangleRegion.Left + (int)size.Width / 2 + 1;
              if (Math.Abs(xpoint - edgeDistance) < tickWidth)
              {
                xpoint = edgeDistance;
              }
              else
              {
                // then there's no way they'll fit gracefully.
                useOriginalValues = true;
              }
            }
          }
        }
      }


      // move right aligned labels of horizontal ticks a little away from the tick
      if (toDrawNumber
          && (stringFormat.Alignment == StringAlignment.Far)
          && tickDirection == TickDirection.TickHorizontal)
      {
        xpoint -= 1.0;
      }

      if (!useOriginalValues)
      {
        RotateDelegate(text, (float)textAngle, (int)xpoint, (int)ypoint, stringFormat);
      }

      return trailingZeros;
    }

    private double DrawTickMarks(double labelStep, double previousStep, int tickLength, bool shouldDrawText, string format, double crowdStep, StringFormat stringFormat)
    {
      double stepSize = labelStep;



      StringBuilder labelTextBuilder = new StringBuilder(100);

      if (DataRange <= 0)
      {
        return 0;
      }
      TickDirection tickDirection;

      double tickValue, firstTick = FindFirstTick(labelStep);
      int tickDir = GetTickDirection(out tickDirection);
      tickLength = tickLength * tickDir;
      int xValueForTick = (int)(Width / DataRange); // horizontal
      double textAngle = 0;
      if (UseTextTickLabels)
      {
        stepSize = GetRotatedLabelStep(xValueForTick, stepSize, ref textAngle, ref stringFormat);
      }

      //set label to maximum if shouldDrawText and ShowFinalValue; 
      if (shouldDrawText && ShowFinalValue && !UseTextTickLabels)
      {

        WriteFinalValue(tickDirection, tickLength, textAngle, stringFormat, labelTextBuilder, format);

      }

      int pixelsPerTick;
      if (tickDirection == TickDirection.TickVertical)
      {
        pixelsPerTick = (int)(stepSize * Math.Abs(Width) / DataRange);
      }
      else
      {
        pixelsPerTick = (int)(stepSize * Math.Abs(Height) / DataRange);
      }

      // build a max decimal place set
      int lowestTrailingZeros = 50;

      // In exponential mode the setup pass formats labels with 10 digits, then drops the trailing
      // zeros shared by every label. The digit count is kept at least 1.
      if (SetupOnly && ExponentialScale)
      {
        _expLabelDigits = 10;
      }


      double xScale = Width / DataRange;
      double yScale = Height / DataRange;
      int tickIndex = 0;

      // Ticks are computed as firstTick + index * step rather than by repeated addition, so
      // rounding error does not pile up along long axes.
      while ((tickValue = firstTick + tickIndex * stepSize) <= MaxDataValue)
      {
        // Find the coordinate of the tick on the axis.
        //
        double xDataOffset = tickValue - MinDataValue;
        double xpointForTick = xDataOffset * xScale + XStart;
        double ypointForTick = xDataOffset * yScale + YStart;

        // Don't show tick marks that come too close to a tick we've already drawn.
        //
        bool drawLabelForCurrentTick;

        if (previousStep <= 0)
        {
          drawLabelForCurrentTick = true;
        }
        else
        {
          // A tick is skipped when it lies within about 2% of a multiple of previousStep, because
          // the coarser pass already drew it. Example: step 1 with previousStep 5 skips 5 and 10
          // and keeps 6. The previousStep/50 offset absorbs floating-point error just below a
          // multiple.
          drawLabelForCurrentTick = Fmod(Math.Abs(tickValue) + previousStep / 50, previousStep) > previousStep / 20;
        }

        if (drawLabelForCurrentTick)
        {
          double xpoint = xpointForTick;
          double ypoint = ypointForTick;

          // End of tick is opposite direction from axis value.

          if (tickDirection == TickDirection.TickVertical)
          {
            ypoint = ypointForTick + tickLength;
          }
          else
          {
            xpoint = xpointForTick + tickLength;
          }
          // Actually draw the tick.
          //
          if (!SetupOnly)
          {
            LineDelegate((int)xpointForTick, (int)ypointForTick, (int)xpoint, (int)ypoint);
          }

          // Draw the label.
          //
          if (shouldDrawText)
          {
            int trailingZeros = DrawTextLabelForTickMark(firstTick, tickDirection, stepSize, textAngle, stringFormat, labelTextBuilder, format, tickIndex, tickValue, xpoint, ypoint, crowdStep, pixelsPerTick);
            lowestTrailingZeros = Math.Min(lowestTrailingZeros, trailingZeros);
          }
        }
        ++tickIndex;
      }



      if (SetupOnly && ExponentialScale)
      {
        // shed the trailing zeros common to all labels

        _expLabelDigits = _expLabelDigits - lowestTrailingZeros;

        _expLabelDigits = Math.Max(1, _expLabelDigits);

        int newZeros;
        LargestLabelSize = LabelFormatter(tickValue, out newZeros).Length;
      }

      return firstTick;
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so for negative minimums the start can land one step low;
    /// the loop then brings it up to at least MinDataValue.
    /// </summary>
    private double FindFirstTick(double labelStep)
    {
      /* Find the first tick value that is not less than the axis min data value. */

      double firstTick = MinDataValue - (MinDataValue % labelStep);
      while (firstTick < MinDataValue)
      {
        firstTick += labelStep;
      }
      return firstTick;
    }

    private int FormatAxisLabel(StringBuilder labelTextBuilder, string format, double tickValue)
    {
      int trailingZeros = 0;
      if (AbsoluteScale && tickValue < 0)
      {
        tickValue = -tickValue;
      }

      //	Write the tick label into the text buffer.
      //
      if (ExponentialScale)
      {
        labelTextBuilder.Append(LabelFormatter(tickValue, out trailingZeros));
      }
      else
      {
        labelTextBuilder.AppendFormat(format, tickValue);
      }
      return trailingZeros;
    }

    /// <summary>
    /// Base height of two text lines. With text tick labels, it adds up to one extra line per three
    /// characters of the longest label, scaled by how far labels overrun their per-unit width.
    /// </summary>
    private int GetAxisHeight(int height, int width)
    {
      // there's a line between the axis labels and the text under the axis
      int axisHeight = 2 * height;

      int xValueForTick = (int)(Width / DataRange);
      xValueForTick = Math.Max(xValueForTick, width * 2);

      int maximumWidth = 0;
      int largestLabelSize = 0;

      if (UseTextTickLabels)
      {
        foreach (string label in TickLabelsArrayList)
        {
          SizeF size = SizeDelegate.Invoke(label);
          largestLabelSize = Math.Max(largestLabelSize, label.Length);
          maximumWidth = (int)Math.Max(maximumWidth, size.Width);
        }

        // allows one line of wrapping per three characters of the longest tick label.
        int linesForSlantedLabels = Math.Max(1, largestLabelSize / 3);
        maximumWidth += width / 2;


        if (xValueForTick != 0 && maximumWidth > xValueForTick)
        {
          LinesForSlantedLabels = Math.Min(linesForSlantedLabels, maximumWidth * 1.5 / xValueForTick + 0.1);
        }
        else
        {
          LinesForSlantedLabels = 0;
        }

        axisHeight += (int)(LinesForSlantedLabels * height);
      }
      return axisHeight;
    }

    /// <summary>
    /// Walks up StepSizes from stepSizeIndex until the label count fits either across or down. It
    /// stops at the 0.0 sentinel, so the returned index can point at a zero step; DrawAxis skips
    /// tick drawing when LabelStepValue is not positive.
    /// </summary>
    private int GetLabelStep(int stepSizeIndex, out int decimalPlaces, int labelWidth, int charWidth, out int labelXSpacing, out double labelCount, out double maxLabelsAcross, double maxLabelsDown)
    {
      do
      {
        labelCount = DataRange / StepSizes[stepSizeIndex];
        // Example: index 30 (0.01) gives 12 - 10 = 2 decimals. Steps of 1e12 and above would give
        // negative values, hence the clamp to zero.
        decimalPlaces = LargestNumberOfDecimalPlaces - stepSizeIndex / StepsPerDecimalPlace;
        if (decimalPlaces < 0)
        {
          decimalPlaces = 0;
        }

        // Width per label grows with its decimals: the representative label plus one character per
        // decimal place and the gap.
        labelXSpacing = labelWidth + (int)(charWidth * (decimalPlaces + MinimumHorizontalLabelGap));

        maxLabelsAcross = (double)Width / (double)labelXSpacing;

        // step up until the labels are no longer crowded
        if (labelCount <= maxLabelsAcross || labelCount <= maxLabelsDown)
        {
          break;
        }
        ++stepSizeIndex;
      } while (StepSizes[stepSizeIndex] > 0);
      return stepSizeIndex;
    }

    /// <summary>
    /// Returns the next coarser "nice" step for sparse grids: 1 goes to 5 and 2 goes to 10 (plus
    /// 2), while 5 goes to 10 (plus 1). If that would pass the array end, the current step is kept.
    /// </summary>
    private double GetLongStep(int currentStep)
    {
      int longStep = currentStep;

      if ((currentStep % 3) <= 1)
      {
        longStep += 2;
      }
      else
      {
        longStep++;
      }
      if (longStep >= StepSizes.Length)
      {
        longStep = currentStep;
      }


      return StepSizes[longStep];
    }

    /// <summary>
    /// For text labels, widens the step so labels spaced 1.6 text heights apart fit. It also sets a
    /// slant angle from the acos of the required spacing over the available spacing; a value of 1
    /// gives no slant.
    /// </summary>
    private double GetRotatedLabelStep(int xValueForTick, double rotatedLabelStep, ref double textAngle, ref StringFormat stringFormat)
    {
      int longestTall = 0;

      foreach (string label in TickLabelsArrayList)
      {
        if (!string.IsNullOrEmpty(label))
        {
          longestTall = (int)(SizeDelegate.Invoke(label)).Height;
        }
      }

      int minimumLabelGap = (int)(1.6 * longestTall);
      if (LinesForSlantedLabels > 0)
      {
        if (xValueForTick == 0)
        {
          rotatedLabelStep = 1000;
        }
        else
        {
          // Integer division: step becomes floor(gap / pixelsPerUnit) + 1. Example: gap 16 with 5
          // px per unit gives 4.
          rotatedLabelStep = (minimumLabelGap) / xValueForTick + 1;
        }

        double cangle = Math.Acos(Math.Min(1.0, minimumLabelGap * 1.3 /
                                                (xValueForTick * rotatedLabelStep)));

        double ccangle = 90 - 180 * cangle / Math.PI;
        textAngle = -ccangle / 2;
        stringFormat = new StringFormat {Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near};
      }

      return rotatedLabelStep;
    }

    private string LabelFormatter(double value, out int zeros)
    {
      PlotCore.BaseFormat bf = new PlotCore.BaseFormat(value, _expLabelDigits);
      zeros = bf.TrailingZeros;
      return bf.ValueAsString();
    }

    private void WriteFinalValue(TickDirection tickDirection, int tickLength, double textAngle, StringFormat stringFormat, StringBuilder labelTextBuilder, string format)
    {
      int xpoint = XEnd;
      int ypoint = YEnd;
      int xorg = xpoint;
      int yorg = ypoint;

      if (tickDirection == TickDirection.TickVertical)
      {
        ypoint += tickLength;
      }
      else
      {
        xpoint += tickLength;
      }

      // Write the tick label into the text buffer.
      //
      labelTextBuilder.Length = 0;
      FormatAxisLabel(labelTextBuilder, format, MaxDataValue);

      LargestLabelSize = Math.Max(LargestLabelSize, labelTextBuilder.Length);

      // Actually draw the tick.
      //
      if (!SetupOnly)
      {
        LineDelegate(xorg, yorg, xpoint, ypoint);

        // Draw the label.
        //
        RotateDelegate(labelTextBuilder.ToString(), (float)textAngle, xpoint, ypoint, stringFormat);
      }
    }
    #endregion
    #endregion

  }
}
