using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The cursor regions of a drawn plot: found by pixel or by x value, and used to turn a
    /// dragged pixel range into data ranges. While locked (during an off-screen draw such as a
    /// clipboard copy) the regions of the screen drawing are kept.
    /// </summary>
    public class CursorInput
    {
        private readonly List<CursorRegion> _regions = new List<CursorRegion>();
        private int _lockCount;

        /// <summary>Whether regions may overlap (a later one then hides an earlier one).</summary>
        public bool PermitOverlaps { get; set; }

        public bool IsLocked
        {
            get { return _lockCount > 0; }
        }

        public IList<CursorRegion> Regions
        {
            get { return _regions.AsReadOnly(); }
        }

        public void Lock()
        {
            _lockCount++;
        }

        public void Unlock()
        {
            _lockCount = Math.Max(0, _lockCount - 1);
        }

        public void Clear()
        {
            if (!IsLocked)
            {
                _regions.Clear();
            }
        }

        public void Add(CursorRegion region)
        {
            if (!IsLocked && region != null)
            {
                _regions.Add(region);
            }
        }

        /// <summary>
        /// The region whose inner (plot) area holds (x, y), else the one whose outer area does;
        /// the latest added wins. Null when none.
        /// </summary>
        public CursorRegion Find(int x, int y, CursorRegion.CursorRegionProperties properties)
        {
            for (int i = _regions.Count - 1; i >= 0; i--)
            {
                if (_regions[i].Inner.Contains(x, y))
                {
                    return _regions[i];
                }
            }

            for (int i = _regions.Count - 1; i >= 0; i--)
            {
                if (_regions[i].Outer.Contains(x, y))
                {
                    return _regions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The first region of the trace type whose x data range holds xValue, or null.
        /// </summary>
        public CursorRegion Find(double xValue, CursorPick.Style style, CursorRegion.TraceType traceType)
        {
            foreach (CursorRegion region in _regions)
            {
                if (region.RegionTraceType == traceType && xValue >= Math.Min(region.XdataStart, region.XdataEnd) && xValue <= Math.Max(region.XdataStart, region.XdataEnd))
                {
                    return region;
                }
            }

            return null;
        }

        /// <summary>The x values under start and end, low to high (null when start is on no region).</summary>
        public DoubleRange OrderedXdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
        {
            DoubleRange range = UnorderedXdataRange(start, end, properties);
            return Ordered(range);
        }

        public DoubleRange OrderedYdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
        {
            DoubleRange range = UnorderedYdataRange(start, end, properties);
            return Ordered(range);
        }

        /// <summary>
        /// The x values under start and end in drag order, both read through the region under
        /// start (null when start is on no region).
        /// </summary>
        public DoubleRange UnorderedXdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
        {
            CursorRegion region = Find(start.X, start.Y, properties);
            if (region == null)
            {
                return null;
            }

            return new DoubleRange(region.XdataValue(start.X, start.Y), region.XdataValue(end.X, end.Y));
        }

        public DoubleRange UnorderedYdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
        {
            CursorRegion region = Find(start.X, start.Y, properties);
            if (region == null)
            {
                return null;
            }

            return new DoubleRange(region.YdataValue(start.Y), region.YdataValue(end.Y));
        }

        private static DoubleRange Ordered(DoubleRange range)
        {
            if (range == null)
            {
                return null;
            }

            return new DoubleRange(Math.Min(range.Low, range.High), Math.Max(range.Low, range.High));
        }
    }
}
