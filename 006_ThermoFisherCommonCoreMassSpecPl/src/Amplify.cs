using System;
using System.Drawing;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    ///   AMPLIFY class: Attributes describing the amplification format of some or all of a spectrum
    /// </summary>
    public class Amplify : DrawnRectangle
    {
        /// <summary>
        ///   Private variable that holds the current layer of amplification of the spectrum
        /// </summary>
        private Amplifier _current;

        /// <summary>
        ///   Private variable that holds the list of amplification options for the spectrum
        /// </summary>
        private Amplifier _first;

        /// <summary>
        ///   Private variable that holds the m/z range end of the spectrum
        /// </summary>
        private double _plotRangeEnd;

        /// <summary>
        ///   Private variable that holds the m/z range start of the spectrum
        /// </summary>
        private double _plotRangeStart;

        /// <summary>
        ///   Initializes a new instance of the <see cref="Amplify" /> class.
        /// </summary>
        public Amplify()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Amplify" /> class.
        /// </summary>
        /// <param name="amplify">
        ///   The amplify.
        /// </param>
        public Amplify(Amplify amplify)
        {
            // A null source leaves an empty list, so Filled returns false.
            if (amplify == null)
            {
                return;
            }

            /* for (the list of amplifier settings)
             */
            Amplifier current = amplify._first;
            // The copy builds new nodes rather than sharing them, so later Clear or Add on either
            // object never alters the other's list.
            Amplifier previous = null;
            for (; current != null; current = current.Next)
            {
                Amplifier next = new Amplifier();
                next.CopyFieldsFrom(current);
                // CopyFieldsFrom copies only Factor, Start and End, so the link is cut here and
                // set again when the next node is appended.
                next.Next = null;
                if (previous == null)
                {
                    _first = next;
                }
                else
                {
                    previous.Next = next;
                }

                // Previous is the tail of the new list; order is kept, so the copy stays sorted by
                // Start like the source.
                previous = next;
            }
        }

        /// <summary>
        /// Gets or sets the line pen.
        /// </summary>
        public Pen LinePen { get; set; }

        /// <summary>
        ///   Gets or sets the skew from horizontal in degrees.
        /// </summary>
        public double Skew { get; set; }

        /// <summary>
        /// Gets or sets the text brush.
        /// </summary>
        public Brush TextBrush { get; set; }

        /// <summary>
        ///   Add.
        /// </summary>
        /// <param name="factor">
        ///   The factor.
        /// </param>
        /// <param name="regionStart">
        ///   The region start.
        /// </param>
        /// <param name="regionEnd">
        ///   The region end.
        /// </param>
        public void Add(double factor, double regionStart, double regionEnd)
        {
            // First stays true only when the new region starts at or before every existing one and
            // must become the new head.
            bool first = true;
            Amplifier linkPoint = null;

            /* clear (the range start and the range end )
             */
            Clear(regionStart, regionEnd);

            /* for (the first amplifier; it is not undefined and the region starts after it; the next amplifiers)
             */
            Amplifier current = _first;
            // Walks past regions that start before regionStart, keeping the list sorted by Start;
            // since Clear ran first, none of them can overlap the new region.
            for (; current != null && regionStart > current.Start; current = current.Next)
            {
                linkPoint = current;
                first = false;
            }

            // Regions are half open in effect: Factor treats a value equal to End as inside, but
            // Clear trims neighbours so that one region's End equals the next one's Start.
            Amplifier newAmplifier = new Amplifier { Start = regionStart, End = regionEnd, Factor = factor };

            /* if (it is the first)
             */
            if (first)
            {
                _first = newAmplifier;
            }
            else
            {
                linkPoint.Next = newAmplifier;
            }

            // Current is the first region at or after regionStart, or null when the new region
            // goes last.
            newAmplifier.Next = current;
            // Tidy merges the new region with a neighbour of the same factor that it touches, e.g.
            // x5 on 100 to 200 plus x5 on 200 to 300 becomes one x5 on 100 to 300.
            Tidy();
        }

        /// <summary>
        ///   BeginPlot.
        /// </summary>
        public void BeginPlot()
        {
            // Factor advances _current forward only, so BeginPlot must be called before each pass
            // and values must then be asked in rising order.
            _current = _first;
        }

        /// <summary>
        ///   Clear.
        /// </summary>
        /// <param name="rangeStart">
        ///   The range start.
        /// </param>
        /// <param name="rangeEnd">
        ///   The range end.
        /// </param>
        public void Clear(double rangeStart, double rangeEnd)
        {
            // LinkPoint is the last kept node before current, so a removed or split node can be
            // unlinked from it; null means the head is being changed.
            Amplifier linkPoint = null;

            /* for (the first amplifier; it is not undefined and the amplifier start is lower than the range end setting; the next amplifier)
             */
            Amplifier current = _first;
            Amplifier next;
            // Stops at the first region starting at or after rangeEnd, because the list is sorted
            // by Start and nothing later can overlap.
            for (; current != null && current.Start < rangeEnd; current = next)
            {
                // Next is read before ClearRegion, which may unlink current or put a new node
                // before it.
                next = current.Next;

                /* if (the amplifier end is greater than the range start )
                 */
                if (current.End > rangeStart)
                {
                    linkPoint = ClearRegion(rangeStart, rangeEnd, linkPoint, current, next);
                }
                else
                {
                    // A region ending at or before rangeStart is untouched and becomes the new
                    // link point.
                    linkPoint = current;
                }
            }
        }

        /// <summary>
        ///   ClearAll.
        /// </summary>
        public void ClearAll()
        {
            // Drops the whole list; _current may still point to an old node until BeginPlot is
            // called again.
            _first = null;
        }

        /// <summary>
        ///   Draw Amplify.
        /// </summary>
        /// <param name="graphics">
        ///   The object that may be printed.
        /// </param>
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

            /* if (the spectrum draw font; it is undefined)
             */
            if (DrawFont == null)
            {
                /* that's all
                 */
                return;
            }

            /* if (the spectrum line pen; it is undefined)
             */
            if (LinePen == null)
            {
                // Defaults are stored in the properties, so after the first Draw they stay set to
                // black.
                LinePen = Pens.Black;
            }

            if (TextBrush == null)
            {
                TextBrush = Brushes.Black;
            }

            /* the list of amplification options for the spectrum >> the current spectrum amplification
             */
            Amplifier current = _first;

            /* the spectrum draw font >> the spectrum amplification draw font size
             */
            SizeF textSize = graphics.MeasureString(Resource1.TestCharacter, DrawFont);

            // One builder is reused for every factor label, and CreateAmplifierText clears it each
            // time.
            StringBuilder text = new StringBuilder(50);

            /* n = the spectrum amplification draw font size >> the spectrum amplification draw font vertical height
             */
            int charCenter = (int)((textSize.Height * 2) / 5);

            /* n = the spectrum amplification draw font size >> the spectrum amplification draw font offset for arrow
             */
            int arrowLength = (int)(textSize.Height / 2);

            /* n = the spectrum amplification draw font horizontal width / 5 >> the spectrum amplification draw font text arrow margin
             */
            int textArrowMargin = (int)(textSize.Width / 5);

            /* for (the current spectrum amplification; it ends before the plotted range)
             */
            for (; current != null && current.End <= _plotRangeStart; current = current.Next)
            {
            }

            /* the plotted pixel width divided by the plotted data range >> the spectrum plot ratio
             */
            double dataToPixel = (RectangleRegion.Right - RectangleRegion.Left) / (_plotRangeEnd - _plotRangeStart);

            /* for (the current spectrum amplification; it is not undefined and it is still in the spectrum space range; the next spectrum amplification)
             */
            for (; current != null && current.Start < _plotRangeEnd; current = current.Next)
            {
                // Regions wholly before the plotted range were skipped above, and the loop stops
                // at the first region starting at or past the range end.
                DrawOneAmplifier(graphics, current, dataToPixel, charCenter, arrowLength, text, textArrowMargin);
            }
        }

        /// <summary>
        ///   Factor.
        /// </summary>
        /// <param name="value">
        ///   The value.
        /// </param>
        /// <returns>
        ///   The double.
        /// </returns>
        public double Factor(double value)
        {
            /* while (the current spectrum amplification; it is not undefined and the range value is higher than the amplification range end; the next spectrum amplification)
             */
            while (_current != null && value > _current.End)
            {
                // _current never moves back, so a value lower than an earlier one may get factor
                // 1.0 even inside a region already passed.
                _current = _current.Next;
            }

            /* if (the current amplifier; it is not undefined and the range value is at or above the amplification range start)
             */
            if (_current != null && value >= _current.Start)
            {
                /* the amplification factor
                 */
                return _current.Factor;
            }

            /* or no amplification
             */
            return 1.0;
        }

        /// <summary>
        ///   Filled.
        /// </summary>
        /// <returns>
        ///   The <see cref="bool" />.
        /// </returns>
        public bool Filled()
        {
            // True when at least one amplified region exists.
            return _first != null;
        }

        /// <summary>
        ///   SetRange.
        /// </summary>
        /// <param name="start">
        ///   The start.
        /// </param>
        /// <param name="end">
        ///   The end.
        /// </param>
        public void SetRange(double start, double end)
        {
            // Draw divides by end minus start, so equal values give an infinite or undefined pixel
            // ratio.
            _plotRangeStart = start;
            _plotRangeEnd = end;
        }

        /// <summary>
        ///   CreateAmplifierText.
        /// </summary>
        /// <param name="list">
        ///   The spectrum amplification settings to convert to a string.
        /// </param>
        /// <param name="text">
        ///   The spectrum amplification settings converted to a string.
        /// </param>
        private static void CreateAmplifierText(Amplifier list, StringBuilder text)
        {
            /* if (the amplification is a whole number)
             */
            if (Math.Abs(list.Factor - (int)list.Factor) < 1e-10)
            {
                /* initialize the string builder
                 */
                text.Length = 0;

                /* 'x', the spectrum amplification as an integer
                 */
                text.AppendFormat("x{0:d}", (int)list.Factor);
                // A factor within 1e-10 of a whole number prints without decimals, e.g. 5.0 gives
                // "x5" and 2.5 gives "x2.5".
                return;
            }

            /* or initialize the string builder
             */
            text.Length = 0;

            /* 'x', the spectrum amplification with one decimal
             */
            text.AppendFormat("x{0:f1}", list.Factor);
        }

        /// <summary>
        ///   ClearRegion.
        /// </summary>
        /// <param name="rangeStart">
        ///   The range start.
        /// </param>
        /// <param name="rangeEnd">
        ///   The range end.
        /// </param>
        /// <param name="linkPoint">
        ///   The link point.
        /// </param>
        /// <param name="current">
        ///   The current.
        /// </param>
        /// <param name="next">
        ///   The next.
        /// </param>
        /// <returns>
        ///   The <see cref="Amplifier" />.
        /// </returns>
        private Amplifier ClearRegion(double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier current, Amplifier next)
        {
            /* if (the amplifier start is at or above the range start)
             */
            if (current.Start >= rangeStart)
            {
                /* the amplifier now starts at the range end
                 */
                current.Start = rangeEnd;

                /* if (the amplifier start is at or above the amplifier end)
                 */
                if (current.Start >= current.End)
                {
                    /* if (the link point; it is undefined)
                     */
                    if (linkPoint == null)
                    {
                        // A region starting inside the cleared range and ending at or before
                        // rangeEnd is left empty and is unlinked; linkPoint is not moved onto it.
                        _first = next;
                    }
                    else
                    {
                        // The removed node is skipped by joining the link point straight to the
                        // following node.
                        linkPoint.Next = next;
                    }
                }
            }
            else
            {
                /* or if (the amplifier end is lower than the range end)
                 */
                if (current.End < rangeEnd)
                {
                    // The region starts before the cleared range and ends inside it, so only its
                    // tail is cut, e.g. 50 to 150 cleared by 100 to 200 becomes 50 to 100.
                    current.End = rangeStart;
                    linkPoint = current;
                }
                else
                {
                    /* the amplifier start is lower than the range start and the amplifier end is at or above the range end
                     */
                    linkPoint = CutRegionFromAmplifier(rangeStart, rangeEnd, linkPoint, current);
                }
            }

            // The returned node is the last kept node before the next one the Clear loop will
            // check.
            return linkPoint;
        }

        /// <summary>
        ///   CutRegionFromAmplifier.
        /// </summary>
        /// <param name="rangeStart">
        ///   The range start.
        /// </param>
        /// <param name="rangeEnd">
        ///   The range end.
        /// </param>
        /// <param name="linkPoint">
        ///   The link point.
        /// </param>
        /// <param name="toSplit">
        ///   The to split.
        /// </param>
        /// <returns>
        ///   The <see cref="Amplifier" />.
        /// </returns>
        private Amplifier CutRegionFromAmplifier(double rangeStart, double rangeEnd, Amplifier linkPoint, Amplifier toSplit)
        {
            // The cleared range lies inside the region, so it splits in two; e.g. 50 to 300
            // cleared by 100 to 200 gives 50 to 100 here and 200 to 300 in toSplit, both keeping
            // the factor.
            Amplifier split = new Amplifier { Start = toSplit.Start, End = rangeStart, Factor = toSplit.Factor };

            /* if (the link point; it is undefined)
             */
            if (linkPoint == null)
            {
                _first = split;
            }
            else
            {
                linkPoint.Next = split;
            }

            // The new left piece goes before toSplit, so the list stays sorted by Start.
            split.Next = toSplit;
            linkPoint = split;
            // ToSplit keeps its later place and becomes the right piece; Clear's loop then stops
            // because its Start is at or past rangeEnd.
            toSplit.Start = rangeEnd;
            return linkPoint;
        }

        /// <summary>
        ///   DrawOneAmplifier.
        /// </summary>
        /// <param name="graphics">
        ///   The graphics.
        /// </param>
        /// <param name="list">
        ///   The list.
        /// </param>
        /// <param name="dataToPixel">
        ///   The data to pixel.
        /// </param>
        /// <param name="charCenter">
        ///   The char center.
        /// </param>
        /// <param name="arrowLength">
        ///   The arrow length.
        /// </param>
        /// <param name="text">
        ///   The text.
        /// </param>
        /// <param name="textArrowMargin">
        ///   The text arrow margin.
        /// </param>
        private void DrawOneAmplifier(Graphics graphics, Amplifier list, double dataToPixel, int charCenter, int arrowLength, StringBuilder text, int textArrowMargin)
        {
            /* the amplified range, limited to the plotted range
             */
            double xStart = Math.Max(_plotRangeStart, list.Start);
            // Clamping keeps brackets for regions that go past the plot edge inside the plot
            // rectangle.
            double xEnd = Math.Min(_plotRangeEnd, list.End);

            // Data to pixel, e.g. a range of 100 to 600 over 500 pixels gives 1 pixel per unit, so
            // 250 maps to Left plus 150.
            int ampStart = (int)(dataToPixel * (xStart - _plotRangeStart)) + RectangleRegion.Left;
            int ampEnd = ((int)(dataToPixel * (xEnd - _plotRangeStart))) + RectangleRegion.Left;

            // ArrowGapAmp is the pixel width of the bracket and decides below whether the label
            // fits.
            int arrowGapAmp = ampEnd - ampStart;

            int arrowStartLeft, arrowStartRight, yTextBarPosition, yArrowTop, yArrowBottom;

            /* if (the skew angle value; it is higher than 1e-10)
             */
            if (Math.Abs(Skew) > 1e-10)
            {
                yTextBarPosition = RectangleRegion.Top;
                yArrowTop = yTextBarPosition + charCenter;
                yArrowBottom = RectangleRegion.Bottom - arrowLength;
                // The top of the bracket moves across by height times tan(skew), e.g. 100 pixels
                // at 45 degrees moves it 100 pixels; a positive skew moves it right.
                int xArrow = (int)((yArrowBottom - yArrowTop) * Math.Tan(Skew * (Math.PI / 180)));
                arrowStartLeft = ampStart + xArrow;
                arrowStartRight = ampEnd + xArrow;

                /* the skewed legs
                 */
                graphics.DrawLine(LinePen, arrowStartLeft, yArrowTop, ampStart, yArrowBottom);
                graphics.DrawLine(LinePen, arrowStartRight, yArrowTop, ampEnd, yArrowBottom);
            }
            else
            {
                yTextBarPosition = RectangleRegion.Top;
                yArrowTop = yTextBarPosition + charCenter;
                // With no skew the legs have no length, so the bar and the short vertical ticks
                // start at the same height.
                yArrowBottom = yArrowTop;
                arrowStartLeft = ampStart;
                arrowStartRight = ampEnd;
            }

            // The label is centred over the bar's midpoint, which under skew is the moved top
            // rather than the data range.
            int xTextBarPosition = (arrowStartLeft + arrowStartRight) / 2;

            /* the vertical arrows
             */
            graphics.DrawLine(LinePen, ampStart, yArrowBottom, ampStart, yArrowBottom + arrowLength);
            // The short ticks drop arrowLength pixels from the bottom of the legs at the true data
            // edges.
            graphics.DrawLine(LinePen, ampEnd, yArrowBottom, ampEnd, yArrowBottom + arrowLength);

            /* the amplification text
             */
            CreateAmplifierText(list, text);

            /* if (the text and its margins fit between the arrows)
             */
            SizeF amplifierSize = graphics.MeasureString(text.ToString(), DrawFont);
            // The label is drawn only if it and a margin on each side fit strictly inside the
            // bracket; otherwise a plain bar is drawn.
            if (amplifierSize.Width + (textArrowMargin * 2) < arrowGapAmp)
            {
                /* get an instance of StringFormat
                 */
                using (var centerAlign = new StringFormat())
                {
                    /* at the center
                     */
                    centerAlign.Alignment = StringAlignment.Center;

                    graphics.DrawString(text.ToString(), DrawFont, TextBrush, new PointF(xTextBarPosition, yTextBarPosition), centerAlign);
                }

                // The bar stops textArrowMargin short of each side of the centred text so the line
                // does not run through the label.
                int textAmpStart = xTextBarPosition - textArrowMargin - ((int)(amplifierSize.Width / 2));
                int textAmpEnd = xTextBarPosition + textArrowMargin + ((int)(amplifierSize.Width / 2));

                /* the bar on both sides of the text
                 */
                graphics.DrawLine(LinePen, arrowStartLeft, yArrowTop, textAmpStart, yArrowTop);
                graphics.DrawLine(LinePen, arrowStartRight, yArrowTop, textAmpEnd, yArrowTop);
            }
            else
            {
                /* the bar without text
                 */
                graphics.DrawLine(LinePen, arrowStartLeft, yArrowTop, arrowStartRight, yArrowTop);
            }
        }

        /// <summary>
        ///   Tidy.
        /// </summary>
        private void Tidy()
        {
            Amplifier current = _first;
            while (current != null)
            {
                Amplifier next = current.Next;
                if (next != null)
                {
                    // Two touching regions merge only when their factors match within 1e-10 and
                    // one ends where the next starts.
                    if (Math.Abs(current.Factor - next.Factor) < 1e-10 && Math.Abs(current.End - next.Start) < 1e-10)
                    {
                        current.End = next.End;
                        // After a merge current is not moved, so a chain of three or more matching
                        // regions all fold into one.
                        current.Next = next.Next;
                    }
                    else
                    {
                        current = next;
                    }
                }
                else
                {
                    current = next;
                }
            }
        }

        #region Nested type: Amplifier

        /// <summary>
        ///   Amplifier class
        /// </summary>
        private class Amplifier
        {
            /// <summary>
            ///   Gets or sets the ending range.
            /// </summary>
            public double End
            {
                get; set;
            }

            /// <summary>
            ///   Gets or sets the factor.
            /// </summary>
            public double Factor
            {
                get; set;
            }

            /// <summary>
            ///   Gets or sets the next.
            /// </summary>
            public Amplifier Next
            {
                get; set;
            }

            /// <summary>
            ///   Gets or sets the starting range.
            /// </summary>
            public double Start
            {
                get; set;
            }

            #region Public methods

            /// <summary>
            ///   Copy Fields From the parameter.
            /// </summary>
            /// <param name="amplifier">
            ///   The object to copy field values from.
            /// </param>
            public void CopyFieldsFrom(Amplifier amplifier)
            {
                this.Factor = amplifier.Factor;
                this.Start = amplifier.Start;
                this.End = amplifier.End;
            }

            #endregion
        }

        #endregion
    }
}
