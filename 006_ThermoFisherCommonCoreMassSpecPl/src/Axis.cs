using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Draws one axis with tick labels through AxisBase.DrawAxis and adds the axis name beside it,
    /// possibly rotated.
    /// </summary>
    public class Axis : AxisBase, IDisposable
    {
        private int _decimals;

        /// <summary>
        ///   Whether the axis name position takes precedence over the "traces" position
        /// </summary>
        private bool _alternateNamePosition;

        /// <summary>
        ///   For when the legend has precedence, the start and end position
        /// </summary>
        private int _alternateNameYStart;
        private int _alternateNameYEnd;
        /// <summary>
        /// Trace count used to divide the vertical space when checking whether the name fits;
        /// SetName sets it, and zero would cause a division by zero there.
        /// </summary>
        private int _lengthDivideValue = 1;
        private string _axisName;
        /// <summary>
        /// Passed to DrawAxis as the smallest gap allowed between ticks, in inches.
        /// </summary>
        private double _minTickGapInInches = 0.04;
        private double _skew;

        /// <summary>
        ///   axis name offset value
        /// </summary>
        private double _nameXShift;

        private int _startStepValue;
        private bool _disposed;
        private readonly StringFormat _stringFormat = new StringFormat();

        /// <summary>
        ///   Initializes an instance of the Axis class.
        /// </summary>
        public Axis()
        {
            /* the axis spacing to 3
             */
            MinimumHorizontalLabelGap = 3;

            /* the axis name in black
             */
            NameColor = Color.Black;

            /* the axis line in black
             */
            LineColor = Color.Black;

            /* the axis ticks in black
             */
            ValueColor = Color.Black;

            /* the axis border thickness to 0
             */
            LineThickness = 0;

            /* the axis decimal factor
             */
            Decimals = 10;
        }

        /// <summary>
        ///   Gets or sets the line color.
        /// </summary>
        /// <value>The line color.</value>
        public Color LineColor { get; set; }

        /// <summary>
        ///   Gets or sets the line thickness.
        /// </summary>
        /// <value>The line thickness.</value>
        public int LineThickness { get; set; }

        /// <summary>
        ///   Gets or sets the color of the name.
        /// </summary>
        /// <value>The color of the name.</value>
        public Color NameColor { get; set; }

        /// <summary>
        ///   Gets or sets the color of the value.
        /// </summary>
        /// <value>The color of the value.</value>
        public Color ValueColor { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether [set skew].
        /// </summary>
        /// <value><c>true</c> if [set skew]; otherwise, <c>false</c>.</value>
        public bool SetSkew { get; set; }

        /// <summary>
        ///   Gets or sets the skew.
        /// </summary>
        /// <value>The skew.</value>
        public double Skew
        {
            get { return _skew; }
            set
            {
                // Setting Skew, even to zero, turns SetSkew on, so GetSkewAngle uses the skew
                // instead of the angle from the axis shape.
                _skew = value;
                SetSkew = true;
            }
        }

        /// <summary>
        ///   Gets or sets the decimals.
        /// </summary>
        /// <value>The decimals.</value>
        public int Decimals
        {
            get { return _decimals; }
            set
            {
                _decimals = value;
                // The starting step is worked out again on each change so DrawAxis always uses one
                // that fits the current Decimals.
                _startStepValue = AxisBase.StartingStep(value);
            }
        }

        /// <summary>
        ///   Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _axisName; }
            set
            {
                _axisName = value;
            }
        }

        /// <summary>
        ///   Gets or sets the name X shift.
        /// </summary>
        /// <value>The name X shift.</value>
        public double NameXShift
        {
            get { return _nameXShift; }
            set
            {
                _nameXShift = value;
            }
        }

        /// <summary>
        ///   Gets or sets the min tick gap.
        /// </summary>
        /// <value>
        ///   Minimum tick gap in inches
        /// </value>
        public double MinTickGapInInches
        {
            get { return _minTickGapInInches; }
            set
            {
                _minTickGapInInches = value;
            }
        }

        /// <summary>
        /// The set alternate name position.
        /// </summary>
        /// <param name="alt">
        /// The alt.
        /// </param>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        public void SetAlternateNamePosition(bool alt, int start, int end)
        {
            _alternateNamePosition = alt;
            _alternateNameYStart = start;
            _alternateNameYEnd = end;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _stringFormat.Dispose();
                }
            }

            // Set even when disposing is false, so a later Dispose call does not dispose
            // _stringFormat again.
            _disposed = true;
        }

        /// <summary>
        ///   Finalizes an instance of the Axis class.
        /// </summary>
        ~Axis()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        ///   Sets the axis label format.
        /// </summary>
        /// <param name="newLabelFormat">
        ///   string with max formatting specified
        /// </param>
        /// <param name="newFormatLabel">Whether Label is a format</param>
        public void SetLabelFormat(string newLabelFormat, bool newFormatLabel)
        {
            LabelFormat = newLabelFormat;
            IsLabelFormatted = newFormatLabel;
        }

        /// <summary>
        ///   Sets the axis start and end points.
        /// </summary>
        /// <param name="startPointX">X coordinate of the start point of the axis</param>
        /// <param name="startPointY">Y coordinate of the start point of the axis</param>
        /// <param name="endPointX">X coordinate of the end point of the axis</param>
        /// <param name="endPointY">Y coordinate of the end point of the axis</param>
        public void SetAxisPlace(int startPointX, int startPointY, int endPointX, int endPointY)
        {
            XStart = startPointX;
            YStart = startPointY;
            XEnd = endPointX;
            YEnd = endPointY;
        }

        /// <summary>
        ///   Sets the name of an axis
        /// </summary>
        /// <param name="name">Name as a String</param>
        /// <param name="horizontalShift">Offset to handle rotation</param>
        /// <param name="traces">The traces.</param>
        public void SetName(string name, double horizontalShift, int traces)
        {
            Name = name;
            NameXShift = horizontalShift;

            _lengthDivideValue = traces;
        }

        /// <summary>
        ///   Gets the height, returning the height of the axis.
        /// </summary>
        /// <param name="graphics">Object capable to draw</param>
        /// <param name="height">Extra height added when the axis has a name</param>
        /// <returns>Height of axis</returns>
        public int GetHeight(Graphics graphics, int height)
        {
            // The size delegate must be set before GetAxisHeight, which measures labels through
            // it.
            GraphicsHelpers graphicsHelpers = new GraphicsHelpers(graphics, DrawFont, null, null);
            SizeDelegate = graphicsHelpers.StringSize;
            int current = GetAxisHeight();
            if (!string.IsNullOrEmpty(Name))
            {
                current += height;
            }

            return current;
        }

        /// <summary>
        ///   draws the axis.
        /// </summary>
        /// <param name="graphics">Object capable to draw</param>
        public override void Draw(Graphics graphics)
        {
            /* if (the graphics; it is undefined)
             */
            if (graphics == null)
            {
                /* that's all
                 */
                return;
            }

            /* pixels per inch: the device resolution for pixel units, otherwise 100
             */
            int graphicsPixelsPerInch = graphics.PageUnit == GraphicsUnit.Pixel ? (int)graphics.DpiX : 100;

            /* the pen in the axis line color
             */
            using (Pen penTicks = new Pen(LineColor, DrawnRectangle.GetPenWidth(graphics, LineThickness)))
            {
                /* the text alignment
                 */
                GetTextAlign();

                /* if (only setting up, no text brush is needed)
                 */
                if (SetupOnly)
                {
                    /* for drawing the ticks
                     */
                    RenderAxis(graphics, graphicsPixelsPerInch, penTicks, null);
                }
                else
                {
                    /* get the instances
                     */
                    using (SolidBrush brush = new SolidBrush(ValueColor))
                    {
                        /* for drawing the ticks
                         */
                        RenderAxis(graphics, graphicsPixelsPerInch, penTicks, brush);
                    }
                }
            }
        }

        /// <summary>
        ///   Renders the axis to the specified graphics.
        /// </summary>
        /// <param name="graphics">
        ///   The graphics.
        /// </param>
        /// <param name="graphicsPixelsPerInch">
        ///   The graphics pixels per inch.
        /// </param>
        /// <param name="penTicks">
        ///   The pen ticks.
        /// </param>
        /// <param name="brush">
        ///   The brush.
        /// </param>
        private void RenderAxis(Graphics graphics, int graphicsPixelsPerInch, Pen penTicks, Brush brush)
        {
            GraphicsHelpers graphicsHelpers = new GraphicsHelpers(graphics, DrawFont, brush, penTicks);

            /* LineDelegate is the buffered line's function
             */
            StringSize newSizeDelegate = graphicsHelpers.StringSize;
            // These delegates let AxisBase measure, rotate and draw through this Graphics; lines
            // are buffered until FlushLines.
            DrawRotatedText newRotateDelegate = graphicsHelpers.DrawRotatedText;
            DrawLine newLineDelegate = graphicsHelpers.DrawLine;
            LineDelegate = newLineDelegate;
            SizeDelegate = newSizeDelegate;
            RotateDelegate = newRotateDelegate;

            /* for drawing the ticks
             */
            Size axisStoredSize = DrawAxis(graphicsPixelsPerInch, _startStepValue, MinTickGapInInches, _stringFormat);

            // The name is skipped when no label step was found, meaning no tick labels were drawn.
            if (LabelStepValue != 0 && !string.IsNullOrEmpty(Name) && !SetupOnly)
            {
                /* for drawing the axis name that is specified
                 */
                WriteAxisName(graphics, axisStoredSize);
            }

            // Buffered lines are drawn only here, so flushing must come after both the ticks and
            // the name.
            graphicsHelpers.FlushLines();
        }

        /// <summary>
        ///   The get text align.
        /// </summary>
        private void GetTextAlign()
        {
            /* if (this is a horizontal axis)
             */
            if (AxisIsHorizontal)
            {
                if (TickAbove)
                {
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    return;
                }

                _stringFormat.Alignment = StringAlignment.Center;
                _stringFormat.LineAlignment = StringAlignment.Near;
                return;
            }

            /* if (this is a vertical axis)
             */
            if (AxisIsVertical)
            {
                /* the text justification is set for a left alignment
                 */
                if (TickLeft)
                {
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    return;
                }

                /* or the text justification is set for a right alignment
                 */
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Center;
                return;
            }

            /* if (the axis end is right of and below the start, or left of and above it)
             */
            if ((XEnd > XStart && YEnd > YStart) || (XEnd < XStart && YEnd < YStart))
            {
                /* the tick alignment value
                 */
                if (AxisIsSteep)
                {
                    if (TickLeft)
                    {
                        _stringFormat.Alignment = StringAlignment.Far;
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        return;
                    }

                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    return;
                }

                /* the tick alignment value
                 */
                if (TickAbove)
                {
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    return;
                }

                // LineAlignment is left as it was, so a value from an earlier call is kept.
                _stringFormat.Alignment = StringAlignment.Near;
                return;
            }

            /* the tick alignment value
             */
            if (AxisIsSteep)
            {
                /* the text justification is set for a left alignment
                */
                if (TickLeft)
                {
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    return;
                }

                /* or the text justification is set for a right alignment
                */
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Center;
                return;
            }

            /* the tick alignment value
             */
            if (TickAbove)
            {
                /* the text justification is set for a right alignment
                */
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Far;
                return;
            }

            /* the text justification is set for a left alignment
            */
            _stringFormat.Alignment = StringAlignment.Far;
        }

        /// <summary>
        ///   Writes the axis name.
        /// </summary>
        /// <param name="graphics">
        ///   The graphics.
        /// </param>
        /// <param name="size">
        ///   The size.
        /// </param>
        private void WriteAxisName(Graphics graphics, Size size)
        {
            TickDirection alignment;
            GetTickDirection(out alignment);
            int stringHeight = size.Height;
            int stringWidth = size.Width;
            int minAxisY = Math.Min(YStart, YEnd);
            int maxAxisY = Math.Max(YStart, YEnd);
            // The alternate range replaces only the vertical span, so the name is centred between
            // those Y values instead of on the axis.
            if (_alternateNamePosition)
            {
                minAxisY = Math.Min(_alternateNameYEnd, _alternateNameYStart);
                maxAxisY = Math.Max(_alternateNameYEnd, _alternateNameYStart);
            }

            /* the axis minimum and maximum x coordinates
             */
            int minAxisX = Math.Min(XStart, XEnd);
            int maxAxisX = Math.Max(XStart, XEnd);

            /* the axis centre, length and height
             */
            int midAxisX = (XStart + XEnd) / 2;
            int centreOfYAxis = (minAxisY + maxAxisY) / 2;
            int axisLength = maxAxisX - minAxisX;
            int axisHeight = maxAxisY - minAxisY;
            int nameXOffset, nameYOffset;
            SizeF textSize = EnhancedStringDisplay.MeasureStringExact(graphics, Name, DrawFont);
            // The angle is in radians and feeds both the rotation and the offsets below.
            double angle = GetSkewAngle(axisHeight, axisLength);

            /* the name angle position is set to 0
             */
            double rotatedNamePosition = 0;

            /* if (the axis height is not zero; or the axis skew has been set)
             */
            if (axisHeight != 0 || SetSkew)
            {
                /* the angle in degrees plus 90, offset by 180 degrees
                 */
                rotatedNamePosition = 90 + (angle * 180 / Math.PI);
                // E.g. a vertical axis with no skew has an angle of 0, so the name is turned 90
                // plus 180, i.e. 270 degrees and reads bottom to top.
                rotatedNamePosition += 180;
            }

            /* the distance of the name from the axis
             */
            double xArrow = (NameXShift * Math.Cos(angle) * stringWidth) + (1.75 * Math.Sin(angle) * stringHeight);

            /* the horizontal and vertical displacement of the name relative to the angle
             */
            nameXOffset = (int)(xArrow * Math.Cos(angle));
            // The offset is split along the angle; at 90 degrees the X part is 0 and all of it
            // goes to Y.
            nameYOffset = (int)(xArrow * Math.Sin(angle));

            /* the width and height of the bounding rectangle, used to clip the name
             */
            int ampliInterval = RectangleRegion.Right - RectangleRegion.Left;
            int yclip = RectangleRegion.Bottom - RectangleRegion.Top;

            /* if (not only setting up)
             */
            if (!SetupOnly)
            {
                /* get instances of classes that will draw the axis name
                 */
                using (TextRotate textRotate = new TextRotate())
                using (Brush textBrush = new SolidBrush(NameColor))
                {
                    // Vertical ticks mean a horizontal axis and the reverse; any other direction
                    // draws no name.
                    switch (alignment)
                    {
                        case TickDirection.TickVertical:
                            DrawHorizontalAxisText(graphics, rotatedNamePosition, nameYOffset, textSize, ampliInterval, textRotate, midAxisX, nameXOffset, centreOfYAxis, textBrush);
                            return;
                        case TickDirection.TickHorizontal:
                            /* for drawing the vertical axis name
                             */
                            DrawVerticalAxisText(graphics, rotatedNamePosition, nameYOffset, textSize, textRotate, midAxisX, nameXOffset, centreOfYAxis, textBrush, yclip);
                            return;
                    }
                }

                return;
            }
        }

        /// <summary>
        ///   The draw vertical axis text.
        /// </summary>
        /// <param name="graphics">
        ///   The graphics.
        /// </param>
        /// <param name="angle">
        ///   The angle.
        /// </param>
        /// <param name="nameYOffset">
        ///   The name y offset.
        /// </param>
        /// <param name="textSize">
        ///   The text size.
        /// </param>
        /// <param name="text">
        ///   The text.
        /// </param>
        /// <param name="xaxisCentre">
        ///   The xaxis centre.
        /// </param>
        /// <param name="nameXOffset">
        ///   The name x offset.
        /// </param>
        /// <param name="axisCentreY">
        ///   The axis centre y.
        /// </param>
        /// <param name="brush">
        ///   The brush.
        /// </param>
        /// <param name="yclip">
        ///   The yclip.
        /// </param>
        private void DrawVerticalAxisText(
            Graphics graphics,
            double angle,
            int nameYOffset,
            SizeF textSize,
            TextRotate text,
            int xaxisCentre,
            int nameXOffset,
            int axisCentreY,
            Brush brush,
            int yclip)
        {
            /* if (the clip level is not zero; and the name width is at least 3/4 of the clip height divided by the trace count)
             */
            if (yclip != 0 && textSize.Width >= yclip * 3 / (4 * _lengthDivideValue))
            {
                /* that's all
                 */
                return;
            }

            // With ticks on the left the name goes further left, past the labels, and otherwise to
            // the right.
            int nameXLocation;
            if (TickLeft)
            {
                nameXLocation = xaxisCentre - nameXOffset;
                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Bottom);
            }
            else
            {
                nameXLocation = xaxisCentre + nameXOffset;
                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Top);
            }

            /* Draws a string using the passed in parameters.
             */
            text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, nameXLocation, axisCentreY + nameYOffset, brush);
        }

        /// <summary>
        ///   The draw horizontal axis text.
        /// </summary>
        /// <param name="graphics">
        ///   The graphics.
        /// </param>
        /// <param name="angle">
        ///   The angle.
        /// </param>
        /// <param name="nameYOffset">
        ///   The name Y offset.
        /// </param>
        /// <param name="textSize">
        ///   The text size.
        /// </param>
        /// <param name="xclip">
        ///   The xclip.
        /// </param>
        /// <param name="text">
        ///   The text.
        /// </param>
        /// <param name="xaxisCentre">
        ///   The xaxis centre.
        /// </param>
        /// <param name="nameXOffset">
        ///   The name X offset.
        /// </param>
        /// <param name="centreOfYAxis">
        ///   The centre of Y axis.
        /// </param>
        /// <param name="brush">
        ///   The brush.
        /// </param>
        private void DrawHorizontalAxisText(Graphics graphics, double angle, int nameYOffset, SizeF textSize, int xclip, TextRotate text, int xaxisCentre, int nameXOffset, int centreOfYAxis, Brush brush)
        {
            /* if (the tick labels are text)
             */
            if (UseTextTickLabels)
            {
                // Slanted text labels take several lines, so the name is pushed that many text
                // heights further from the axis.
                nameYOffset += (int)(LinesForSlantedLabels * textSize.Height);
            }

            /* if (the clip level is not zero; and the name width is at least 3/4 of the clip width)
             */
            if (xclip != 0 && (int)textSize.Width >= (xclip * 3) / 4)
            {
                /* that's all
                 */
                return;
            }

            /* if (the labels are above the axis)
             */
            if (TickAbove)
            {
                text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Bottom);
                text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, xaxisCentre + nameXOffset, centreOfYAxis - nameYOffset, brush);
                return;
            }

            text.SetAlignment(TextRotate.Xalign.Center, TextRotate.YAlign.Top);
            text.DrawRotatedString(graphics, Name, DrawFont, (float)angle, xaxisCentre + nameXOffset, centreOfYAxis + nameYOffset, brush);
        }

        /// <summary>
        /// Gets the skew angle for this draw axis
        /// </summary>
        /// <param name="axisHeight">
        /// The size in pixels
        /// </param>
        /// <param name="axisLength">
        /// The axis length.
        /// </param>
        /// <returns>
        /// The skew angle in radians when skew is set; otherwise atan(length / height) when the height is not zero; otherwise 90 degrees in radians
        /// </returns>
        private double GetSkewAngle(int axisHeight, int axisLength)
        {
            double angle;
            if (SetSkew)
            {
                // An explicit skew is in degrees and becomes radians here.
                angle = _skew * Math.PI / 180;
            }
            else if (axisHeight != 0)
            {
                /* the axis length divided by the axis height
                 */
                angle = Math.Atan(axisLength / (double)axisHeight);
            }
            else
            {
                /* 90 degrees in radians
                 */
                angle = Math.PI / 2;
            }

            return angle;
        }

        /// <summary>
        /// Helpers to handle Graphics for parent class
        /// </summary>
        private class GraphicsHelpers
        {
            #region Fields

            /// <summary>
            /// Graphics to use
            /// </summary>
            private readonly Graphics _graphics;

            /// <summary>
            /// Font for writing text
            /// </summary>
            private readonly Font _drawFont;

            /// <summary>
            /// Brush to use
            /// </summary>
            private readonly Brush _textBrush;

            /// <summary>
            /// Pen to use
            /// </summary>
            private readonly Pen _pen;

            /// <summary>
            /// Line buffering object
            /// </summary>
            private readonly BufferedLine _bufferedLine;

            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="GraphicsHelpers"/> class. 
            /// </summary>
            /// <param name="graphics">
            /// Graphics to attach
            /// </param>
            /// <param name="font">
            /// Font to attach
            /// </param>
            /// <param name="brush">
            /// Brush to attach
            /// </param>
            /// <param name="pen">
            /// Pen to attach
            /// </param>
            public GraphicsHelpers(Graphics graphics, Font font, Brush brush, Pen pen)
            {
                this._graphics = graphics;
                this._drawFont = font;
                this._textBrush = brush;
                this._pen = pen;
                // Lines are collected here and drawn only in FlushLines.
                this._bufferedLine = new BufferedLine(null);
            }

            /// <summary>
            /// Gets the string size.
            /// </summary>
            /// <param name="text">
            /// The text.
            /// </param>
            /// <returns>
            /// SizeF of this text
            /// </returns>
            public SizeF StringSize(string text)
            {
                return EnhancedStringDisplay.MeasureStringExact(this._graphics, text, this._drawFont);
            }

            /// <summary>
            /// Draws Rotated text.
            /// </summary>
            /// <param name="text">
            /// The text to write.
            /// </param>
            /// <param name="textAngle">
            /// The text angle.
            /// </param>
            /// <param name="x">
            /// The x location.
            /// </param>
            /// <param name="y">
            /// The y location.
            /// </param>
            /// <param name="stringFormat">
            /// The string format.
            /// </param>
            public void DrawRotatedText(string text, float textAngle, int x, int y, StringFormat stringFormat)
            {
                TextRotate.DrawRotatedString(this._graphics, text, this._drawFont, textAngle, x, y, this._textBrush, stringFormat);
            }

            /// <summary>
            /// Draws a line to the output.
            /// </summary>
            /// <param name="x1">
            /// Start X
            /// </param>
            /// <param name="y1">
            /// Start Y
            /// </param>
            /// <param name="x2">
            /// End X
            /// </param>
            /// <param name="y2">
            /// End Y
            /// </param>
            public void DrawLine(int x1, int y1, int x2, int y2)
            {
                this._bufferedLine.MoveTo(x1, y1);
                this._bufferedLine.LineTo(this._graphics, this._pen, x2, y2);
            }

            /// <summary>
            /// Flushes all lines.
            /// </summary>
            public void FlushLines()
            {
                this._bufferedLine.FlushLine();
            }
        }
    }
}
