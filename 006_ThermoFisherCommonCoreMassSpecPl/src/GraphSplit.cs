using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Draws one graph as several stacked sub-plots, each showing an equal slice of the graph's
    /// current X range; the graph's X range, axis names and trace scaling are put back after
    /// drawing.
    /// </summary>
    class GraphSplit : DrawnRectangle
    {
        private Graph _graph;
        private int _numberOfSplits;
        private bool _normalizeSame;    //true if we want the same Y axis for all splits
        private bool _stackUp;          //true if the plots are to be stacked up instead of down

        public Graph Graph
        {
            set { _graph = value; }
        }

        public int NumberOfSplits
        {
            // Clamped to at least 1 so Draw never divides by zero; the constructor stores its
            // value unclamped, but Draw treats any value of 1 or less as a single plot.
            set { _numberOfSplits = System.Math.Max(1, value); }
        }

        public bool NormalizeSame
        {
            set { _normalizeSame = value; }
        }

        public bool StackUp
        {
            get { return _stackUp; }
            set { _stackUp = value; }
        }

        public GraphSplit() : this(null, 1, false, true)
        {

        }

        /// <summary>
        /// Constructor for the GraphSplit class.
        /// </summary>
        /// <param name="graph">The graph to split.</param>
        /// <param name="splits">The number of splits.</param>
        /// <param name="stackUp">True to stack the plots on top of each other instead of vertically down the rectangle.</param>
        /// <param name="scaleSame">True to draw each plot with the same scale.</param>
        public GraphSplit(Graph graph, int splits, bool stackUp, bool scaleSame)
        {
            _graph = graph;
            _numberOfSplits = splits;
            _stackUp = stackUp;
            _normalizeSame = scaleSame;
        }

        /// <summary>
        /// Overrides Draw in class DrawnRectangle.  This will split the drawing area of
        /// the rectangle into sub-rectangles.  It will split the graph of the specified splits number of times.
        /// It will use the scaling parameters specified in the constructor.
        /// </summary>
        /// <param name="graphics">The graphics object to draw on.</param>
        public override void Draw(Graphics graphics)
        {
            // SetFont is applied to the shared graph before the split check, so even an unsplit
            // draw picks up this rectangle's font.
            if (_graph == null || graphics == null) { return; }
            _graph.SetFont(DrawFont);
            if (_numberOfSplits <= 1)
            {
                // With one split the graph simply takes the whole rectangle; none of the saving
                // and restoring below is needed.
                _graph.RectangleRegion = RectangleRegion;
                _graph.Draw(graphics);
                return;
            }
            List<TraceBase> traceList = _graph.Traces;

            if (traceList == null) return;

            int traceCount = traceList.Count;

            // Get the current X range
            DoubleRange mz = _graph.GetXRange();
            double startMZ = mz.Low;
            double endMZ = mz.High;

            // Get the current scaling for each trace
            double[] maxBaseArray;
            // Must run before any slice is drawn: with NormalizeSame it locks every trace's base
            // and switches it to Absolute over the full X range, so all slices share one Y scale.
            TraceBase.ScalingInfo[] scalingInfoArray = GetScalingInfoArray(traceList, traceCount, out maxBaseArray);

            // Integer division, so a remainder of pixels stays unused; for example a height of 301
            // split 3 ways gives three slices of 100 and leaves 1 pixel empty.
            int height = RectangleRegion.Height / _numberOfSplits;
            // Each slice covers an equal m/z width; for example 100 to 400 in 3 splits gives
            // 100-200, 200-300 and 300-400.
            double rangePerPlot = (endMZ - startMZ) / _numberOfSplits;
            Rectangle region = RectangleRegion;

            // Saved now because every slice overwrites the axis names and only the middle one
            // keeps the Y name.
            string savedXAxisName = _graph.GetXAxisName();
            string savedYAxisName = _graph.GetYAxisName(0);
            for (int i = 0; i < _numberOfSplits; i++)
            {
                //do drawing rectangle stuff
                if (_stackUp)
                {
                    // Stacking up puts slice 0 at the bottom, with later slices above it.
                    region.Y = RectangleRegion.Bottom - (i + 1) * height;
                }
                else
                {
                    // Otherwise slice 0 sits at the top and the last slice touches the bottom
                    // edge.
                    region.Y = RectangleRegion.Bottom - (_numberOfSplits - i) * height;
                }
                region.Height = height;
                _graph.RectangleRegion = region;

                //set the X values in a 1/n of size bulk
                double startRange = startMZ + i * rangePerPlot;
                double endRange = startRange + rangePerPlot;
                _graph.SetXRange(startRange, endRange, 0, 0);

                //if they're splitting it and they don't want the y to be same, then normalize each subsection
                if (_numberOfSplits > 1 && !_normalizeSame)
                {
                    // Each slice rescales to its own data, with the base locked to the maximum
                    // taken over the full range before any slicing.
                    SetScalingForSplitAxis(traceList, traceCount, scalingInfoArray, maxBaseArray);
                }

                //set the axis name
                if (i == _numberOfSplits / 2)
                {
                    _graph.SetAxisNames(savedXAxisName, savedYAxisName, 0);
                }
                else
                {
                    // A null name stays null, which keeps any other slice from getting a Y label
                    // the graph never had.
                    _graph.SetAxisNames(savedXAxisName, savedYAxisName == null ? null : string.Empty, 0);
                }

                _graph.Draw(graphics);

                //restore anything they changed
                if (_numberOfSplits > 1 && !_normalizeSame)
                {
                    // Must be undone after every slice, because the next slice reads its scaling
                    // from the traces again in SetScalingForSplitAxis.
                    RestoreTraceScaling(traceList, traceCount, scalingInfoArray);
                }
            }

            //restore
            _graph.SetAxisNames(savedXAxisName, savedYAxisName, 0);
            // Restores the full range so the graph is left as it was found once the split drawing
            // ends.
            _graph.SetXRange(startMZ, endMZ, 0, 0);
            if (_normalizeSame)
            {
                RestoreScaling(traceList, traceCount, scalingInfoArray);
            }
        }

        /// <summary>
        /// Iterate through the traces unlocking their base and restoring
        /// the saved scaling parameters.
        /// </summary>
        /// <param name="traceList">List of traces.</param>
        /// <param name="traceCount">Number of traces.</param>
        /// <param name="scalingInfoArray">Scaling information that was saved.</param>
        private static void RestoreTraceScaling(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray)
        {
            for (int i = 0; i < traceCount; i++)
            {
                TraceBase.ScalingInfo scalingInfo = scalingInfoArray[i];
                traceList[i].UnlockBase();
                // A mode other than the default restores the from/to range; the default mode
                // restores the min/max percentages instead.
                if (scalingInfo.NormalMode != default(NormalMode))
                {
                    traceList[i].SetScalingMode(scalingInfo.NormalMode, scalingInfo.ScaleFrom, scalingInfo.ScaleTo);
                }
                else
                {
                    traceList[i].SetScalingMode(scalingInfo.NormalMode, scalingInfo.MinPercent, scalingInfo.MaxPercent);
                }
            }
        }

        /// <summary>
        /// Save information about the current scaling and, if scaling all is desired
        /// set all the scaling to be absolute.
        /// </summary>
        /// <param name="traceList">List of traces.</param>
        /// <param name="traceCount">Number of traces.</param>
        /// <param name="maxBaseArray">Array to store maximum values.</param>
        /// <returns>Array of scaling information.</returns>
        private TraceBase.ScalingInfo[] GetScalingInfoArray(List<TraceBase> traceList, int traceCount, out double[] maxBaseArray)
        {
            TraceBase.ScalingInfo[] scalingInfo = new TraceBase.ScalingInfo[traceCount];
            maxBaseArray = new double[traceCount];
            for (int i = 0; i < traceCount; i++)
            {
                if (_normalizeSame)
                {
                    // The base is locked before the mode is read and changed, so the shared Y
                    // scale holds across every slice.
                    traceList[i].LockBase();
                    TraceBase.ScalingInfo scalingInf = traceList[i].GetScalingMode();
                    scalingInfo[i] = scalingInf;
                    traceList[i].SetScalingMode(NormalMode.Absolute, scalingInf.ScaleFrom, scalingInf.ScaleTo);
                }
                else
                {
                    maxBaseArray[i] = traceList[i].TraceBaseValue();
                }
            }
            return scalingInfo;
        }

        /// <summary>
        /// Set the scaling information for a split axis.  Sets the normalization mode to Absolute with the
        /// same info so we can specify the maximum readings.
        /// </summary>
        /// <param name="traceList">List of traces.</param>
        /// <param name="traceCount">Number of traces.</param>
        /// <param name="scalingInfoArray">Scaling information.</param>
        /// <param name="maxBaseArray">Maximum Y scale height.</param>
        private static void SetScalingForSplitAxis(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray, double[] maxBaseArray)
        {
            // Save all the scaling and use it for each plot
            for (int i = 0; i < traceCount; i++)
            {
                TraceBase.ScalingInfo scaleInfo = traceList[i].GetScalingMode();
                // Overwrites the saved entry on every slice; RestoreTraceScaling runs after each
                // slice, so the entry read here is the original scaling again.
                scalingInfoArray[i] = scaleInfo;
                traceList[i].SetScalingMode(NormalMode.Absolute, scaleInfo.ScaleFrom, scaleInfo.ScaleTo);
                traceList[i].LockBase(maxBaseArray[i]);
            }
        }

        /// <summary>
        /// Undoes the locking and the Absolute mode set in GetScalingInfoArray once all slices are
        /// drawn with the shared scale.
        /// </summary>
        private static void RestoreScaling(List<TraceBase> traceList, int traceCount, TraceBase.ScalingInfo[] scalingInfoArray)
        {
            for (int i = 0; i < traceCount; i++)
            {
                TraceBase.ScalingInfo scalingInfo = scalingInfoArray[i];
                traceList[i].UnlockBase();
                if (scalingInfo.NormalMode != default(NormalMode))
                {
                    traceList[i].SetScalingMode(scalingInfo.NormalMode, scalingInfo.ScaleFrom, scalingInfo.ScaleTo);
                }
                else
                {
                    traceList[i].SetScalingMode(scalingInfo.NormalMode, scalingInfo.MinPercent, scalingInfo.MaxPercent);
                }
            }
        }
    }
}
