using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The boxes already taken on a plot (labels, marker lines), so that a new label can test
    /// whether it would overlap one. Each box may carry client data (the thing it belongs to).
    /// </summary>
    public class ClashBox
    {
        private readonly List<BoxInt> _boxes = new List<BoxInt>();

        /// <summary>One taken box, in pixels, with its client data.</summary>
        public class BoxInt
        {
            public int Left { get; set; }

            public int Right { get; set; }

            public int Top { get; set; }

            public int Bottom { get; set; }

            public object ClientData { get; set; }

            public bool Overlaps(int left, int right, int top, int bottom)
            {
                return left <= Right && right >= Left && top <= Bottom && bottom >= Top;
            }
        }

        public ClashBox()
        {
        }

        /// <summary>A copy holding the same boxes.</summary>
        public ClashBox(ClashBox source)
        {
            if (source != null)
            {
                _boxes.AddRange(source._boxes);
            }
        }

        public ReadOnlyCollection<BoxInt> Boxes
        {
            get { return new ReadOnlyCollection<BoxInt>(_boxes); }
        }

        public void Add(int left, int right, int top, int bottom, object clientData)
        {
            _boxes.Add(new BoxInt { Left = Math.Min(left, right), Right = Math.Max(left, right), Top = Math.Min(top, bottom), Bottom = Math.Max(top, bottom), ClientData = clientData });
        }

        public void Clear()
        {
            _boxes.Clear();
        }

        /// <summary>Drops the client data of every box, keeping the boxes.</summary>
        public void ClearClientData()
        {
            foreach (BoxInt box in _boxes)
            {
                box.ClientData = null;
            }
        }

        /// <summary>True when the box overlaps a taken one.</summary>
        public bool Test(int left, int right, int top, int bottom)
        {
            int l = Math.Min(left, right), r = Math.Max(left, right), t = Math.Min(top, bottom), b = Math.Max(top, bottom);
            foreach (BoxInt box in _boxes)
            {
                if (box.Overlaps(l, r, t, b))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>True when the line (x1, y1)-(x2, y2) passes through a taken box.</summary>
        public bool TestLine(int x1, int y1, int x2, int y2)
        {
            int steps = Math.Max(1, Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1)));
            foreach (BoxInt box in _boxes)
            {
                if (!box.Overlaps(Math.Min(x1, x2), Math.Max(x1, x2), Math.Min(y1, y2), Math.Max(y1, y2)))
                {
                    continue;
                }

                for (int i = 0; i <= steps; i++)
                {
                    int x = x1 + (x2 - x1) * i / steps;
                    int y = y1 + (y2 - y1) * i / steps;
                    if (x >= box.Left && x <= box.Right && y >= box.Top && y <= box.Bottom)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
