using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// One label of a TextLabel list: its lines of text, where it is anchored (data position and
    /// intensity, converted to pixels X, Y), an optional pointer line to a second point, and how
    /// it is drawn. Labels form a singly linked list through Next, in priority order.
    /// </summary>
    public class PeakLabel
    {
        public PeakLabel()
        {
            LineList = new string[0];
            XAnchor = TextLabel.XAnchor.CentreX;
            YAnchor = TextLabel.YAnchor.BottomY;
            TextAlign = TextLabel.TextAlign.AlignCentre;
        }

        /// <summary>A copy of label (not linked to any list).</summary>
        public PeakLabel(PeakLabel label)
            : this()
        {
            if (label == null)
            {
                return;
            }

            LineList = label.LineList == null ? new string[0] : (string[])label.LineList.Clone();
            Lines = label.Lines;
            SmallText = label.SmallText == null ? null : (bool[])label.SmallText.Clone();
            Formula = label.Formula == null ? null : (bool[])label.Formula.Clone();
            X = label.X;
            Y = label.Y;
            XEnd = label.XEnd;
            YEnd = label.YEnd;
            Position = label.Position;
            Intensity = label.Intensity;
            EndPosition = label.EndPosition;
            EndIntensity = label.EndIntensity;
            HasPointerLine = label.HasPointerLine;
            Priority = label.Priority;
            Trace = label.Trace;
            ClientData = label.ClientData;
            Rotated = label.Rotated;
            Boxed = label.Boxed;
            AboveGraph = label.AboveGraph;
            CanDraw = label.CanDraw;
            XAnchor = label.XAnchor;
            YAnchor = label.YAnchor;
            TextAlign = label.TextAlign;
        }

        public string[] LineList { get; set; }

        public int Lines { get; set; }

        /// <summary>Per line: drawn in the smaller font after the delimiter.</summary>
        public bool[] SmallText { get; set; }

        /// <summary>Per line: a chemical formula (digits drawn as subscripts).</summary>
        public bool[] Formula { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int XEnd { get; set; }

        public int YEnd { get; set; }

        public double Position { get; set; }

        public double Intensity { get; set; }

        public double EndPosition { get; set; }

        public double EndIntensity { get; set; }

        public bool HasPointerLine { get; set; }

        public double Priority { get; set; }

        public int Trace { get; set; }

        public object ClientData { get; set; }

        public bool Rotated { get; set; }

        public bool Boxed { get; set; }

        public bool AboveGraph { get; set; }

        public bool CanDraw { get; set; }

        public TextLabel.XAnchor XAnchor { get; set; }

        public TextLabel.YAnchor YAnchor { get; set; }

        public TextLabel.TextAlign TextAlign { get; set; }

        public PeakLabel Next { get; set; }

        /// <summary>
        /// Makes LineList, SmallText and Formula hold at least Lines entries.
        /// </summary>
        public void EnsureCapacity()
        {
            int count = Math.Max(Lines, LineList == null ? 0 : LineList.Length);
            LineList = Grow(LineList, count);
            SmallText = Grow(SmallText, count);
            Formula = Grow(Formula, count);
        }

        private static T[] Grow<T>(T[] items, int count)
        {
            if (items != null && items.Length >= count)
            {
                return items;
            }

            T[] grown = new T[count];
            if (items != null)
            {
                Array.Copy(items, grown, items.Length);
            }

            return grown;
        }
    }
}
