/*
 * Renders one run of XY data into the pixel rectangle inherited from DrawnRectangle, either as a
 * polyline sent through a buffered line or as filled circle symbols. Each loop step merges the
 * consecutive points that fall in the same pixel column. A column then becomes either a single
 * vertex or a vertical segment spanning its smallest to largest intensity. Per-pass fields
 * remember the last plotted vertex and a pending left-edge clip point, and segments crossing the
 * rectangle edges are cut by linear interpolation. After each column the labeller is given the
 * tallest point's index and the previous vertex.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Class that manages plotting of a connected line plot
    /// </summary>
    class ConnectedLinePlotter : DrawnRectangle
    {
        /// <summary>
        /// Refilled from RectangleRegion at the start of each line pass; TestLine checks a segment
        /// against it before left or right clipping is applied.
        /// </summary>
        private readonly ClashBox _clipBox = new ClashBox(); // rectangle where it's okay to draw lines
        /// <summary>
        /// When _useAmplifier is set, each intensity is multiplied by _amplifier.Factor of its X
        /// before any comparison or pixel conversion.
        /// </summary>
        private readonly Amplify _amplifier;
        private readonly bool _useAmplifier;
        /// <summary>
        /// Pixel Y is (intensity - _startIntensity) * _intensityToPixel + RectangleRegion.Bottom,
        /// and the pixel X offset is (X - XRange.Low) * _dataToPixel, both truncated to int.
        /// </summary>
        private readonly double _intensityToPixel;
        private readonly double _startIntensity;
        private readonly double _dataToPixel;
        private readonly Graphics _graphics;
        private readonly IBufferedLine _line;
        private readonly PeakColorTable _peakColorTable;
        private readonly IXYData _data;
        private readonly ConnetedLineLabeller _labeller;

        // calculated values, used to handle line clipping
        private bool _clipFirstPoint;               // true if the first peak in a trace was clipped
        /// <summary>
        /// Counts the pixel columns handled in the current pass; zero means the next vertex is the
        /// first, so it gets a MoveTo rather than a LineTo.
        /// </summary>
        private int _peaksPlotted;
        private int _clipFirstX;                    // where to start adding lines to first point
        private int _lastPlottedX;                  // the X coordinate of the last point
        private int _lastPlottedY;                  // Y coordinate of first point in the vertical sequence
        private int _clipFirstY;                    // Y coordinate of the first clipped point


        // the greatest value among the vertical sequence of points in a profile mass spec vertical line
        private int _lastApexY;                     // maximum Y coordinate of the same point as above


        #region ConnectedLinePlotter privates to support point and label drawing

        /// <summary>
        /// When true, PlotConnectedLines draws filled circles of SymbolDiameter instead of lines.
        /// </summary>
        public bool ShowSymbols { get; set; }

        public int SymbolDiameter { get; set; }

        /// <summary>
        /// Low is the X value at pixel offset zero from the left edge; a following point whose X
        /// exceeds High is not merged into the current column.
        /// </summary>
        public DoubleRange XRange { get; set; }
        #endregion

        /// <summary>
        /// Only stores the data, scales and drawing helpers; nothing is drawn until
        /// PlotConnectedLines, and XRange must be set beforehand because every point reads it.
        /// </summary>
        public ConnectedLinePlotter(IXYData data, Graphics graphics, BufferedLine line,
            bool useAmplifier, Amplify amplifier, double startIntensity, double dataToPixel,
            double intensityToPixel, PeakColorTable peakColorTable, ConnetedLineLabeller labeller)
        {
            _amplifier = amplifier;
            _useAmplifier = useAmplifier;
            _startIntensity = startIntensity;
            _dataToPixel = dataToPixel;
            _intensityToPixel = intensityToPixel;
            _graphics = graphics;
            _line = line;
            _peakColorTable = peakColorTable;
            _data = data;
            _labeller = labeller;
        }

        /// <summary>
        /// Plots indices from first up to endPeakCounter, exclusive, while lastPeak bounds how far
        /// merging may look ahead. currentPen comes back as the last pen chosen from the colour
        /// table, or unchanged if there is none.
        /// </summary>
        public void PlotConnectedLines(int lastPeak, int first, ref Pen currentPen, int endPeakCounter, bool smooth)
        {
            currentPen = ShowSymbols ? PlotSymbols(first, endPeakCounter, currentPen, lastPeak) : PlotLines(first, endPeakCounter, currentPen, lastPeak, smooth);
        }

        private Pen PlotLines(int first, int endPeakCounter, Pen currentPen, int lastPeak, bool smooth)
        {
            // Clip state belongs to one pass, so it is cleared before the first column, and the
            // box is refilled so it matches the current region.
            _clipBox.Clear();
            _clipBox.Add(RectangleRegion.Left, RectangleRegion.Right, RectangleRegion.Top, RectangleRegion.Bottom, this);
            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _peaksPlotted = 0;
            // The graphics settings are saved so the anti-aliasing switched on for smooth drawing
            // can be undone after the pass.
            var graphicsCompositingMode = _graphics.CompositingMode;
            var graphicsCompositingQuality = _graphics.CompositingQuality;
            var graphicsSmoothingMode = _graphics.SmoothingMode;
            if (smooth)
            {
                _graphics.CompositingMode = CompositingMode.SourceOver;
                _graphics.CompositingQuality = CompositingQuality.HighQuality;
                _graphics.SmoothingMode = SmoothingMode.AntiAlias;
            }
            // PlotOnePoint advances currentPeakCounter to the last point merged into its pixel
            // column, so the loop increment starts the next column.
            for (var currentPeakCounter = first ; currentPeakCounter < endPeakCounter ; currentPeakCounter++)
            {
                int pixelTop;
                int pixelCurrentX;
                int pixelMaxY;
                var previousY = PlotOnePoint(ref currentPeakCounter, ref currentPen, lastPeak, out pixelTop, out pixelCurrentX, out pixelMaxY);
                _peaksPlotted++;
                // The labeller sees this column's tallest data index together with the previous
                // column's vertex, before those fields are replaced.
                _labeller.ConsiderAutomatedLabel(pixelTop, _lastPlottedX, _lastPlottedY, ref _lastApexY);
                _lastPlottedY = previousY;
                _lastPlottedX = pixelCurrentX;
                _lastApexY = pixelMaxY;
            }
            // Flushes what the buffered line still holds so the final segments reach the graphics.
            _line.FlushLine();
            if (smooth)
            {
                _graphics.CompositingMode = graphicsCompositingMode;
                _graphics.CompositingQuality = graphicsCompositingQuality;
                _graphics.SmoothingMode = graphicsSmoothingMode;
            }
            return currentPen;
        }

        private Pen PlotSymbols(int first, int endPeakCounter, Pen currentPen, int lastPeak)
        {
            _clipFirstY = 0;
            _clipFirstPoint = false;
            _clipFirstX = 0;
            _lastPlottedX = 0;
            _lastPlottedY = 0;
            _lastApexY = 0;
            _peaksPlotted = 0;
            // Symbol mode does not use the clip box; instead, PlotOneSymbol tests each circle
            // against the region on its own.
            var sym = new Symbol(Symbol.SymbolType.Circle) { Diameter = SymbolDiameter, FillSymbol = true };
            Collision collision = null;
            // Only a BufferedLine exposes a Collision; with any other IBufferedLine the symbol
            // path records no trace heights.
            if (_line is BufferedLine)
            {
                collision = ((BufferedLine)_line).Collision;
            }
            for (var currentPeakCounter = first ; currentPeakCounter < endPeakCounter ; currentPeakCounter++)
            {
                int x;
                int y;
                var tallest = PlotOneSymbol(ref currentPeakCounter, ref currentPen, lastPeak, out x, out y, sym);
                ++_peaksPlotted;
                // From the second symbol on, the segment between the previous symbol centre and
                // this one is reported, although no line is drawn between them.
                if (_peaksPlotted > 1 && collision != null)
                {
                    collision.TraceHeight(new Point(_lastPlottedX, _lastPlottedY), new Point(x, y));
                }
                _labeller.ConsiderAutomatedLabel(tallest, _lastPlottedX, _lastPlottedY, ref _lastApexY);
                _lastPlottedY = y;
                _lastPlottedX = x;
                _lastApexY = y;
            }
            return currentPen;
        }

        private int PlotOnePoint(ref int currentPeak, ref Pen currentPen, int lastPeak,
            out int tallest, out int x, out int maxY)
        {
            // firstIntensity is the raw Y of the column's first point, kept from before merging to
            // give the height the gap line joins at.
            var firstIntensity = _data.Y(currentPeak);
            double largestIntensity = firstIntensity;
            var currentIntensity = firstIntensity;
            int firstXFromLeft;
            double smallestIntensity;
            int firstAtPixel;
            // if there's a sequence of data points that are at the same x pixel, just draw the largest peak
            tallest = GetTallestAtPixel(ref currentPeak, ref largestIntensity, lastPeak, out firstXFromLeft, ref currentIntensity, out smallestIntensity, out firstAtPixel);
            if (_peakColorTable != null && _peakColorTable.IsInitialized)
            {
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            x = firstXFromLeft + RectangleRegion.Left;
            // For example, with _startIntensity 0, _intensityToPixel -0.5 and Bottom 200, an
            // intensity of 100 maps to Y 150.
            maxY = (int)((largestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            var minY = (int)((firstIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // If nothing was merged, the column is a single vertex that may need edge clipping;
            // otherwise it becomes a vertical segment.
            if (currentPeak == firstAtPixel)
            {
                return PlotSimpleLine(currentPen, ref x, ref maxY);
            }
            return PlotCompressedLine(currentPen, x, maxY, firstIntensity, currentIntensity, smallestIntensity, minY);
        }

        private int PlotOneSymbol(ref int currentPeak, ref Pen currentPen, int lastPeak,
            out int x, out int maxY, Symbol symbolToDraw)
        {
            var largestIntensity = _data.Y(currentPeak);
            var currentIntensity = largestIntensity;
            // The out value named tallest first receives the column's pixel offset. It is
            // recomputed below from currentPeak, which now indexes the column's last merged point
            // in the same pixel column.
            var tallestAtPixel = GetTallestAtPixel(ref currentPeak, ref largestIntensity, lastPeak, out int tallest, ref currentIntensity, out double smallestIntensity, out int firstAtPixel);
            if (_peakColorTable != null && _peakColorTable.IsInitialized)
            {
                currentPen = _peakColorTable.GetPen(_data.X(currentPeak));
            }
            var xData = _data.X(currentPeak);
            tallest = (int)((xData - XRange.Low) * _dataToPixel);
            x = tallest + RectangleRegion.Left;
            maxY = (int)((largestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // The symbol is drawn only when its centre lies inside the region, edges included;
            // points outside are still counted and passed to the labeller.
            if ((x >= RectangleRegion.Left && x <= RectangleRegion.Right && maxY >= RectangleRegion.Top && maxY <= RectangleRegion.Bottom))
            {
                symbolToDraw.Draw(_graphics, currentPen, currentPen.Brush, x, maxY);
            }
            return tallestAtPixel;
        }

        private int PlotCompressedLine(Pen currentPen, int x, int maxY, double firstIntensity, double currentIntensity,
            double smallestIntensity, int firstY)
        {
            int minY;
            int maxYNeg;
            // minimumY is the pixel row of the column's smallest intensity.
            var minimumY = (int)((smallestIntensity - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom;
            // The segment follows the column's trend: if the last raw value exceeds the first, it
            // runs from the smallest to the largest, else from the largest to the smallest. The
            // end Y is returned and becomes the join point for the next column.
            if (currentIntensity > firstIntensity)
            {
                minY = minimumY;
                maxYNeg = maxY;
            }
            else
            {
                minY = maxY;
                maxYNeg = minimumY;
            }
            if (_peaksPlotted != 0)
            {
                // A jump of more than one pixel is first bridged by a line to this column's
                // first-point height.
                if (x - _lastPlottedX > 1)
                {
                    FillGapInPlot(currentPen, x, firstY);
                }
                _line.LineTo(_graphics, currentPen, x, minY);
                // Once something is drawn here, any pending left-edge clip no longer applies.
                _clipFirstPoint = false;
            }
            else
            {
                // The first column only positions the pen.
                _line.MoveTo(x, minY);
            }
            _line.LineTo(_graphics, currentPen, x, maxYNeg);
            return maxYNeg;
        }

        private void FillGapInPlot(Pen currentPen, int x, int firstPointY)
        {
            if (_clipFirstPoint)   // this is only true if the chromatogram was clipped at the left edge
            {
                // The pen moves to where the line from the clipped point to (x, firstPointY)
                // crosses the left edge. With clip point (-10, 100), x 20, firstPointY 40 and Left
                // 0, 100.5 + (10/30) * (-60) gives Y 80. Adding 0.5 before the int cast rounds
                // non-negative values.
                double pointY = 0.5 + _clipFirstY;
                _lastApexY = _lastPlottedY = (int)(pointY + ((double)(RectangleRegion.Left - _clipFirstX)
                    / (x - _clipFirstX)) * (firstPointY - _clipFirstY));
                _lastPlottedX = RectangleRegion.Left;
                // If that crossing is above Top or below Bottom, it slides along the same line to
                // the edge it crosses; an equal Y would divide by zero, so that case is skipped.
                if (_lastPlottedY < RectangleRegion.Top)
                {
                    if (firstPointY != _lastPlottedY)
                    {
                        var pointX = 0.5 + _lastPlottedX;
                        _lastPlottedX = (int)(pointX + ((double)(RectangleRegion.Top - _lastPlottedY)
                            / (firstPointY - _lastPlottedY)) * (x - _lastPlottedX));
                        _lastApexY = _lastPlottedY = RectangleRegion.Top;
                    }
                }
                else if (_lastPlottedY > RectangleRegion.Bottom)
                {
                    if (firstPointY != _lastPlottedY)
                    {
                        var pointX = 0.5 + _lastPlottedX;
                        _lastPlottedX = (int)(pointX + ((double)(RectangleRegion.Bottom - _lastPlottedY)
                            / (firstPointY - _lastPlottedY)) * (x - _lastPlottedX));
                        _lastApexY = _lastPlottedY = RectangleRegion.Bottom;
                    }
                }
                _line.MoveTo(_lastPlottedX, _lastPlottedY);    // just for the sake of clipping
            }
            _line.LineTo(_graphics, currentPen, x, firstPointY);
        }

        private int PlotSimpleLine(Pen currentPen, ref int x, ref int maxY)
        {
            // Any vertex after the first is joined to the last one, subject to the left and right
            // clipping below.
            if (_peaksPlotted != 0)
            {
                if (_clipFirstPoint)    // handle clipping of the left margin
                {
                    // When TestLine is true, the segment from the pending clip point reaches the
                    // box, and the pen is moved to the left-edge crossing before the LineTo below.
                    if (_clipBox.TestLine(_clipFirstX, _clipFirstY, x, maxY))
                    {
                        // was a clip, no points have been plotted yet
                        _clipFirstPoint = false;
                        if (x != _clipFirstX)   // handle infinite slope
                        {
                            // Uses the same left-edge interpolation as FillGapInPlot, then
                            // ClipAtTopOfPlot, or failing that ClipAtBottomOfPlot, pulls the start
                            // onto the top or bottom edge.
                            double pointY = 0.5 + _clipFirstY;
                            _lastApexY = _lastPlottedY = (int)(pointY + ((double)(RectangleRegion.Left - _clipFirstX)
                                / (x - _clipFirstX)) * (maxY - _clipFirstY));
                            _lastPlottedX = RectangleRegion.Left;
                            // see if clip changes the y values (modifies last plotted y coordinate)
                            if (!ClipAtTopOfPlot(x, maxY))
                            {
                                ClipAtBottomOfPlot(x, maxY);
                            }
                            _line.MoveTo(_lastPlottedX, _lastPlottedY);    // just for the sake of clipping
                        }
                    }
                    else // this is the case when no clip happened, that is, there's no need to LineTo()
                    {
                        // The pending clip point moves up to this vertex so the next segment
                        // starts from it; the caller still records it as the last plotted vertex.
                        _clipFirstX = x;
                        _clipFirstY = maxY;
                        return maxY;
                    }
                }
                else if (x >= RectangleRegion.Right)   // right side clip
                {
                    // Past the right edge, a segment is drawn only if it still reaches the box,
                    // and then it is shortened to the edge. The changed x and maxY flow back
                    // through ref to become the last plotted vertex.
                    if (_clipBox.TestLine(_lastPlottedX, _lastPlottedY, x, maxY))
                    {
                        x = ClipAtRightOfPlot(x, ref maxY);
                    }
                    else
                    {
                        return maxY;
                    }
                }
                _line.LineTo(_graphics, currentPen, x, maxY);
                return maxY;
            }
            // The very first vertex is never drawn to; if it lies at or left of Left, it is
            // remembered as a pending left clip.
            ClipAtLeftOfPlot(x, maxY);
            _line.MoveTo(x, maxY);       // the first thing ever that gets drawn into the drawing space
            return maxY;
        }

        private int GetTallestAtPixel(ref int currentPeak, ref double largestIntensity, int lastPeak,
            out int firstXFromLeft, ref double currentIntensity, out double smallestIntensity,
            out int firstAtPixel)
        {
            var firstDataX = _data.X(currentPeak);
            // The starting index is kept so the caller can tell whether any point was merged.
            firstAtPixel = currentPeak;
            if (_useAmplifier)
            {
                largestIntensity = largestIntensity * _amplifier.Factor(firstDataX);
            }
            smallestIntensity = largestIntensity;
            var tallestAtPixel = currentPeak;
            // With XRange.Low 100 and _dataToPixel 2, X values 100.1, 100.3 and 100.6 give offsets
            // 0, 0 and 1, so the first two share a column and the scan stops before the third. The
            // int cast truncates toward zero, so an X just below Low also gets offset 0.
            firstXFromLeft = (int)((firstDataX - XRange.Low) * _dataToPixel);

            while (true)
            {
                // The scan never reads index lastPeak or beyond, and a point past XRange.High or
                // in another column ends it; the first point itself is not checked against High.
                if ((currentPeak + 1) >= lastPeak)
                {
                    break;
                }
                var nextData = _data.X(currentPeak + 1);
                var nextXFromLeft = (int)((nextData - XRange.Low) * _dataToPixel);
                if ((nextData > XRange.High) || (nextXFromLeft != firstXFromLeft))
                {
                    break;
                }
                currentPeak++;
                // currentIntensity ends as the raw Y of the last merged point, while the extremes
                // compare amplified values. Only a strictly greater value replaces the tallest
                // index, so the first of equal maxima wins.
                currentIntensity = _data.Y(currentPeak);
                var intensity = currentIntensity;
                if (_useAmplifier)
                {
                    intensity = intensity * _amplifier.Factor(nextData);
                }
                if (intensity > largestIntensity)
                {
                    tallestAtPixel = currentPeak;
                    largestIntensity = intensity;
                }
                if (intensity < smallestIntensity)
                {
                    smallestIntensity = intensity;
                }
            }
            return tallestAtPixel;
        }

        private void ClipAtLeftOfPlot(int x, int maxY)
        {
            // The test is inclusive: a first vertex exactly on the left edge is also treated as
            // clipped.
            if (x <= RectangleRegion.Left)
            {
                _clipFirstPoint = true;
                _clipFirstX = x;
                _clipFirstY = maxY;
            }
        }

        /// <summary>
        /// Process the clipping a the right side of the plot
        /// maxY will likely be modified as well as the returned x
        /// <value>the modified x</value>
        /// </summary>
        private int ClipAtRightOfPlot(int x, ref int maxY)
        {
            // The right-edge Y is interpolated from the current point back toward the last plotted
            // one. With last (90, 50), current (110, 10) and Right 100, 10.5 + (10/20) * 40 gives
            // 30, and x becomes 100. A vertical segment skips this, avoiding division by zero.
            if (x != _lastPlottedX)    // handle infinite slope
            {
                var pointY = 0.5 + maxY;
                var clippedY = (int)(pointY + ((double)(x - RectangleRegion.Right) / (x - _lastPlottedX)) * (_lastPlottedY - maxY));
                x = RectangleRegion.Right;
                maxY = clippedY;
            }
            // If the edge point is still above Top or below Bottom, it moves along the line from
            // the last plotted vertex to where that line meets the edge.
            if (maxY < RectangleRegion.Top)
            {
                if (maxY != _lastPlottedY)
                {
                    var pointX = 0.5 + _lastPlottedX;
                    x = (int)(pointX + ((double)(RectangleRegion.Top - _lastPlottedY)
                        / (maxY - _lastPlottedY)) * (x - _lastPlottedX));
                    maxY = RectangleRegion.Top;
                }
            }
            else if (maxY > RectangleRegion.Bottom)
            {
                if (maxY != _lastPlottedY)
                {
                    var pointX = 0.5 + _lastPlottedX;
                    x = (int)(pointX + ((double)(RectangleRegion.Bottom - _lastPlottedY)
                        / (maxY - _lastPlottedY)) * (x - _lastPlottedX));
                    maxY = RectangleRegion.Bottom;
                }
            }
            return x;
        }

        /// <summary>
        /// Returns true whenever the start lies above Top, even when an equal Y prevents moving it,
        /// so the bottom check is skipped in that case.
        /// </summary>
        private bool ClipAtTopOfPlot(int x, int maxY)
        {
            if (_lastPlottedY < RectangleRegion.Top)
            {
                if (maxY != _lastPlottedY)
                {
                    var pointX = 0.5 + _lastPlottedX;
                    _lastPlottedX = (int)(pointX + ((double)(RectangleRegion.Top - _lastPlottedY)
                        / (maxY - _lastPlottedY)) * (x - _lastPlottedX));
                    _lastApexY = _lastPlottedY = RectangleRegion.Top;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a start below Bottom in the same way, updating _lastPlottedX, _lastPlottedY and
        /// _lastApexY in place.
        /// </summary>
        private void ClipAtBottomOfPlot(int x, int maxY)
        {
            if (_lastPlottedY > RectangleRegion.Bottom)
            {
                if (maxY != _lastPlottedY)
                {
                    var pointX = 0.5 + _lastPlottedX;
                    _lastPlottedX = (int)(pointX + ((double)(RectangleRegion.Bottom - _lastPlottedY)
                        / (maxY - _lastPlottedY)) * (x - _lastPlottedX));
                    _lastApexY = _lastPlottedY = RectangleRegion.Bottom;
                }
            }
        }
    }
    //EOF ConnectedlinePlotter.cs
}
