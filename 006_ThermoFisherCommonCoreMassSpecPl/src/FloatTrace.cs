/*
 * Draws one trace from a float array of intensities as a polyline with text labels. Callers set
 * the data with SetData, the index-to-axis mapping with SetIndexToData, the axis window with
 * SetRange and the index window with SetIndexRange. Draw then allocates per-point tables, turns
 * each index into an X offset, applies the amplifier, scales to Y pixels, joins the points and
 * draws labels against the trace's outline. The largest value used for normalisation is cached
 * behind valid flags: SetIndexRange clears the display-range flag, and SetData calls
 * InvalidateNormalization.
 */
using System.Drawing;
using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    abstract internal class FloatTrace : TraceBase
    {
        private double _startRange;
        private double _endRange;

        private int _startIndex;
        /// <summary>
        /// With _startIndex at 0, -1 keeps the inclusive index range empty until SetIndexRange
        /// runs.
        /// </summary>
        private int _endIndex = -1;
        private int _points;

        /// <summary>
        /// Only the first _dataLength entries are scanned for the full-data maximum and minimum.
        /// </summary>
        private float[] _data;

        private int _dataLength;
        private IndexToData _indexToData;
        
        /// <summary>
        /// Per-draw work tables, each _points long, allocated by CreateTables and dropped once
        /// drawing ends.
        /// </summary>
        private int[] _scaledX;
        private int[] _scaledY;
        private float[] _amplified;
        private Point[] _pointsArray;

        /// <summary>
        /// Returns the data and the length of that data.
        /// </summary>
        /// <param name="data">
        ///     Gets a float array of the data points;
        /// </param>
        /// <param name="length">
        ///     Gets the length of the data.
        /// </param>
        public void GetData(out float [] data, out int length)
        {
            // Hands back the stored array itself, not a copy.
            data = this._data;
            length = this._dataLength;
        }

        /// <summary>
        /// Gets the range of points
        /// </summary>
        /// <param name="start">
        ///     Start.
        /// </param>
        /// <param name="end">
        ///     End.
        /// </param>
        public void GetIndex(out int start, out int end)
        {
            start = this._startIndex;
            end = this._endIndex;
        }

        /// <summary>
        /// Sets how the data is translated onto the axes
        /// </summary>
        public void SetIndexToData(IndexToData indexToData)
        {
            this._indexToData = indexToData;
        }

        /// <summary>
        /// Sets the data of this trace
        /// </summary>
        /// <param name="data">
        /// Data in float format.
        /// </param>
        /// <param name="dataLength">
        /// Length of the float array
        /// </param>
        public void SetData(float[] data, int dataLength)
        {
            // Keeps the caller's array by reference, so later changes to it show up in the trace.
            _data = data;
            _dataLength = dataLength;

            this.InvalidateNormalization();
        }

        /// <summary>
        /// Sets the display range based on a value not
        /// converted back from the index range.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public override void SetRange(double start, double end, double timeStart, double timeEnd)
        {
            _startRange = start;
            // The end is raised to the start when smaller, so the data width is never negative;
            // the time arguments are not used here.
            _endRange = Math.Max(end, start);
        }

        /// <summary>
        /// Set the displayed points.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public override void SetIndexRange(int start, int end)
        {
            _startIndex = start;
            _endIndex = end;
            // Both ends are inclusive, so indexes 10 to 19 give 10 points. Clearing the
            // display-range flag makes MaximumYdataValue rescan the new window.
            _points = _endIndex - _startIndex + 1;
            NormalizeToDisplayRangeValid = false;
        }

        /// <summary>
        /// Starts from 0, so an empty range or one holding only negative values returns 0.
        /// </summary>
        private double GetMax(int start, int end)
        {
            double max = 0;
            for (int ii = start; ii <= end; ++ii)
            {
                if (_data[ii] > max)
                {
                    max = _data[ii];
                }
            }
            return max;
        }

        /// <summary>
        /// Returns the highest value of the data
        /// </summary>
        /// <returns></returns>
        internal override double MaximumYdataValue()
        {
            // LargestData measures the whole array and caches the result as the full value; other
            // modes measure only the displayed indexes and cache that separately.
            if (this.BaseModeForTrace == BaseMode.LargestData)
            {
                if (NormalizeFullValid == false)
                {
                    NormalizeFullDataValue = GetMax(0, _dataLength - 1);
                    NormalizeFullValid = true;
                }
                return NormalizeFullDataValue;
            }
            else
            {
                if (NormalizeToDisplayRangeValid == false)
                {
                    NormalizeToDisplayRangeDataValue = GetMax(_startIndex, _endIndex);
                    NormalizeToDisplayRangeValid = true;
                }
                return NormalizeToDisplayRangeDataValue;
            }
        }

        /// <summary>
        /// Returns the the lowest value in the data.
        /// </summary>
        /// <returns></returns>
        protected override double MinimumYdataValue()
        {
            int start;
            int end;
            // An empty range returns this starting value of 1.0E+30. The same LargestData choice
            // as in MaximumYdataValue picks the range, but nothing is cached.
            double min = 1.0E+30;

            if (this.BaseModeForTrace == BaseMode.LargestData)
            {
                start = 0;
                end = _dataLength - 1;
            }
            else
            {
                start = _startIndex;
                end = _endIndex;
            }

            for (int ii = start; ii <= end; ++ii)
            {
                if (_data[ii] < min)
                {
                    min = _data[ii];
                }
            }
            return min;
        }

        private void CreateTables()
        {
            DeleteTables();
            _scaledX = new int[_points];
            _scaledY = new int[_points];
            _amplified = new float[_points];
            _pointsArray = new Point[_points];
        }

        private void DeleteTables()
        {
            _scaledX = null;
            _scaledY = null;
            _amplified = null;
            _pointsArray = null;
        }

        /// <summary>
        /// Draws the trace on the supplied graphics
        /// </summary>
        /// <param name="graphics"></param>
        public override void Draw(Graphics graphics)
        {
            // No points means SetIndexRange was never called or its end came before its start.
            if (_points <= 0)
            {
                return;
            }

            // Tables are sized from _points, matching the count that ScaleXOffsets and
            // AmplifyIntensity write from _startIndex to _endIndex.
            CreateTables();

            ScaleXOffsets(_scaledX);
            AmplifyIntensity(_amplified);
            ScaleY(_amplified, _scaledY);

            MakePoints(_scaledX, _scaledY, _pointsArray);

            DrawPoints(graphics);

            DeleteTables();
        }

        /// <summary>
        /// X offsets are relative to the left edge, so the edge is added here; Y values are already
        /// absolute pixels.
        /// </summary>
        public void MakePoints(int[] scaledXOffsets, int[] scaledY, Point[] points)
        {
            int left = this.RectangleRegion.Left;
            for (int ii = 0; ii < scaledXOffsets.Length; ++ii)
            {
                points[ii].X = scaledXOffsets[ii] + left;
                points[ii].Y = scaledY[ii];
            }
        }

        private void DrawPoints(Graphics graphics)
        {
            // A line needs at least two points, so a single point draws no line, but labels are
            // still drawn.
            if ((_pointsArray != null) && (_pointsArray.Length > 1))
            {
                graphics.DrawLines(Pens.Black, _pointsArray);
            }

            foreach (TextLabel label in this.AnnotationList)
            {
                // Each segment between neighbouring points is reported to Collision with the
                // smaller of its two Y values.
                Collision collision = new Collision(this.RectangleRegion.Left, this.RectangleRegion.Right, this.RectangleRegion.Bottom);
                int graphWidthInPixels = this.RectangleRegion.Right - this.RectangleRegion.Left;
                double widthInData = _endRange - _startRange;
                double scaling = graphWidthInPixels / widthInData;

                for (int scanNum = 1; scanNum < _points; ++scanNum)
                {
                    collision.TraceHeight(_pointsArray[scanNum - 1].X,
                        _pointsArray[scanNum].X,
                        Math.Min(_pointsArray[scanNum - 1].Y,
                        _pointsArray[scanNum].Y));
                }

                label.Convert(this.GetYScaleFactor(), 0,
                    this.RectangleRegion.Bottom,
                    scaling, _startRange, this.RectangleRegion.Left,
                    this.Amplifier);
                label.RectangleRegion = this.LabelRectangleRegion;
                label.Collision = collision;
                label.Rotate = false;
                label.Draw(graphics);
            }     
        }

        /// <summary>
        /// Maps each index through _indexToData to an axis value, then to pixels from the left
        /// edge. With a 500-pixel width, a window of 10 to 20 and a value of 15, the offset is (15
        /// - 10) * 50 = 250. A zero-width window puts every point at offset 0.
        /// </summary>
        public void ScaleXOffsets(int[] xScaled)
        {
            int ii;
            int width = this.RectangleRegion.Right - this.RectangleRegion.Left;
            double widthInData = _endRange - _startRange;
            if (widthInData > 0.0)
            {
                double scaling = width / widthInData;
                for (ii = _startIndex; ii <= _endIndex; ++ii)
                {
                    xScaled[ii - _startIndex] = (int)((_indexToData.Convert(ii) - _startRange) * scaling);
                }
            }
            else
            {
                for (ii = _startIndex; ii <= _endIndex; ++ii)
                {
                    xScaled[ii - _startIndex] = 0;
                }
            }
        }

        public void AmplifyIntensity(float[] results)
        {
            int ii;
            // With a filled amplifier, each intensity is multiplied by the factor for its axis
            // position, after BeginPlot; otherwise values are copied unchanged.
            if ((this.Amplifier != null) && this.Amplifier.Filled())
            {
                this.Amplifier.BeginPlot();
                for (ii = _startIndex; ii <= _endIndex; ++ii)
                {
                    results[ii - _startIndex] = (float)(_data[ii] * Amplifier.Factor(_indexToData.Convert(ii)));
                }
            }
            else
            {
                for (ii = _startIndex; ii <= _endIndex; ++ii)
                {
                    results[ii - _startIndex] = _data[ii];
                }
            }
        }
        
        /// <summary>
        /// Collapses consecutive points into groups and keeps the largest (amplified) value of
        /// each: compress {3, 2} reads five points from _startIndex and writes two results. Each
        /// group reads at least one point, even when its count is 0 or less.
        /// </summary>
        public void AmplifyIntensity(float[] results, int[] compress )
        {
            int startIndex = _startIndex;

            if ((this.Amplifier != null) && this.Amplifier.Filled())
            {
                this.Amplifier.BeginPlot();

                for (int ii = 0; ii < compress.Length; ++ii)
                {
                    float max = (float)(_data[startIndex] * Amplifier.Factor(_indexToData.Convert(startIndex)));
                    startIndex += 1;

                    for (int jj = 1; jj < compress[ii]; ++jj)
                    {
                        float newValue = (float)(_data[startIndex] * Amplifier.Factor(_indexToData.Convert(startIndex)));
                        startIndex += 1;
                        if (newValue > max)
                        {
                            max = newValue;
                        }
                    }
                    results[ii] = max;
                }
            }
            else
            {
                for (int ii = 0; ii < compress.Length; ++ii)
                {
                    float max = _data[startIndex];
                    startIndex += 1;

                    for (int jj = 1; jj < compress[ii]; ++jj)
                    {
                        float newValue = _data[startIndex];
                        startIndex += 1;
                        if (newValue > max)
                        {
                            max = newValue;
                        }
                    }
                    results[ii] = max;
                }
            }
        }

        /// <summary>
        /// Pixels per intensity unit. Height is Top minus Bottom, so when Top has the smaller pixel
        /// value the factor is negative and larger intensities move up the screen. A range of zero
        /// or less is treated as 1.
        /// </summary>
        private double GetYScaleFactor()
        {
            int height = this.RectangleRegion.Top - this.RectangleRegion.Bottom;
            double intensityRange = this.GetScalingMode().IntensityRange;

            if (intensityRange <= 0.0)
            {
                intensityRange = 1.0;
            }

            double yScaleFactor = height / intensityRange;
            return yScaleFactor;
        }

        public void ScaleY(float[] intensites, int[] yPixel)
        {
            int ii;
            double yScaleFactor = GetYScaleFactor();
            int bottom = this.RectangleRegion.Bottom;
            int top = this.RectangleRegion.Top;
            for (ii = 0; ii < intensites.Length; ++ii)
            {
                // Offsets from the bottom edge and clamps at Top with Math.Max. For example,
                // Bottom 400, Top 100 and a range of 1000 give a factor of -0.3, so 500 maps to
                // 250, while 2000 maps to -200 and is held at 100.
                int scaledPoint = (int)(intensites[ii] * yScaleFactor) + bottom;
                yPixel[ii] = Math.Max(scaledPoint, top);
            }
        }
    }
}
