using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A list of labels drawn above the points they belong to. Labels are placed in order of
    /// priority: each goes just above the trace (Collision) and clear of the labels already
    /// placed (ClashBox); when its place is taken it may move sideways by up to MaxShift pixels,
    /// or, with ElbowMarkersPermitted, up above what is in the way, and a line then joins it to
    /// its point. A label that finds no place is not drawn.
    /// </summary>
    public class TextLabel : DrawnRectangle, IAnnotations
    {
        private const int Gap = 2;
        private readonly List<PeakLabel> _labels = new List<PeakLabel>();
        private bool _protectTrace = true;
        private bool _protectLabels = true;

        /// <summary>
        /// The trace the labels belong to.
        /// </summary>
        public int Trace { get; set; }

        public IList<PeakLabel> Labels => _labels.AsReadOnly();

        public Collision Collision { get; set; }

        public ClashBox ClashBox { get; set; }

        /// <summary>
        /// When set, labels are written upwards (turned 90 degrees).
        /// </summary>
        public bool Rotate { get; set; }

        public PlotFont DrawFont { get; set; }

        /// <summary>
        /// When set, each label is drawn with a frame.
        /// </summary>
        public bool Boxed { get; set; }

        public PlotColor TextColor { get; set; } = PlotColor.Black;

        public PlotColor LineColor { get; set; } = PlotColor.Black;

        public float LineThickness { get; set; }

        /// <summary>
        /// When set, joining lines are drawn with smoothing on.
        /// </summary>
        public bool SmoothJoiningLine { get; set; }

        /// <summary>
        /// When set, a label whose place is taken may go up above what is in the way.
        /// </summary>
        public bool ElbowMarkersPermitted { get; set; }

        /// <summary>
        /// Brush of the joining line of a label that went up (null: LineColor).
        /// </summary>
        public PlotBrush ElbowBrush { get; set; }

        /// <summary>
        /// Brush of the joining line of a label that went up, below a negative trace (null: LineColor).
        /// </summary>
        public PlotBrush ElbowDownBrush { get; set; }

        /// <summary>
        /// Brush of the joining line of a label that moved sideways (null: LineColor).
        /// </summary>
        public PlotBrush LineBrush { get; set; }

        /// <summary>
        /// Brush of the joining line of a label that moved sideways below its point (null: LineColor).
        /// </summary>
        public PlotBrush LineDownBrush { get; set; }

        /// <summary>
        /// How many label heights a label may go up with an elbow.
        /// </summary>
        public int ElbowMarkerShapes { get; set; } = 1;

        /// <summary>
        /// When set, a label that finds no place above its point may go below it.
        /// </summary>
        public bool AllowLabelsBelowPeakApex { get; set; }

        public double PercentageThreshold { get; set; }

        public double Threshold { get; set; }

        public bool TestClashBox { get; set; } = true;

        public bool TestCollision { get; set; } = true;

        public bool PermitShift { get; set; } = true;

        public double MaxCharacterShift { get; set; }

        public int MaxShift { get; set; }

        public bool DrawAfterPeakLabels { get; set; }

        public Action<ILabel, IBox> Drawn { get; set; }

        public void AddNewLabel(PeakLabel label)
        {
            if (label != null)
            {
                _labels.Add(label);
            }
        }

        public void Clear()
        {
            _labels.Clear();
        }

        /// <summary>
        /// Whether labels keep off the trace and off the other labels.
        /// </summary>
        public void SetProtection(bool protectTrace, bool protectLabels)
        {
            _protectTrace = protectTrace;
            _protectLabels = protectLabels;
        }

        public void Convert(double intensityToPixel, double startIntensity, int bottom, double dataToPixel, double startRange, int left, Amplify amplifier)
        {
            var useAmplifier = amplifier != null && amplifier.Filled();
            if (useAmplifier)
            {
                amplifier.BeginPlot();
            }

            foreach (var label in _labels.OrderBy(l => l.Position))
            {
                var intensity = useAmplifier ? label.Intensity * amplifier.Factor(label.Position) : label.Intensity;
                label.X = (int)((label.Position - startRange) * dataToPixel) + left;
                label.Y = (int)((intensity - startIntensity) * intensityToPixel) + bottom;
            }
        }

        /// <summary>
        /// Places and draws the labels.
        /// </summary>
        public override void Draw(IPlotRender render)
        {
            Place(render, true);
        }

        /// <summary>
        /// Places the labels (taking their boxes in ClashBox) without drawing them.
        /// </summary>
        public void TestDraw(IPlotRender render)
        {
            Place(render, false);
        }

        private void Place(IPlotRender render, bool draw)
        {
            if (DrawFont == null)
            {
                return;
            }

            var region = RectangleRegion;
            foreach (var label in _labels.OrderByDescending(l => l.Priority).ToList())
            {
                if (label.Lines == null || label.Lines.Length == 0 || Math.Abs(label.Intensity) < Threshold)
                {
                    continue;
                }

                if (label.X < region.Left || label.X > region.Right)
                {
                    continue;
                }

                var size = MeasureLabel(render, label);
                int width = (int)Math.Ceiling(Rotate ? size.Height : size.Width), height = (int)Math.Ceiling(Rotate ? size.Width : size.Height);
                if (!FindPlace(label, width, height, out var left, out var top, out var elbow))
                {
                    continue;
                }

                var box = new ClashBox.Box { Left = left, Right = left + width, Top = top, Bottom = top + height, ClientData = new PlotPoint(label.Position, label.Intensity) };
                ClashBox?.Add(box);
                if (draw)
                {
                    DrawLabel(render, label, box, elbow);
                    Drawn?.Invoke(label, box);
                }
            }
        }

        private bool FindPlace(PeakLabel label, int width, int height, out int left, out int top, out bool elbow)
        {
            elbow = false;
            var region = RectangleRegion;
            var maxShift = PermitShift ? Math.Max(0, MaxShift) : 0;
            var step = Math.Max(1, width / 4);
            for (var shift = 0; shift <= maxShift; shift += step)
            {
                foreach (var offset in shift == 0 ? new[] { 0 } : new[] { shift, -shift })
                {
                    left = label.X - width / 2 + offset;
                    if (left < region.Left || left + width > region.Right)
                    {
                        continue;
                    }

                    // just above the apex, or above the trace under the label when that is higher
                    var bottom = label.Y - Gap;
                    if (_protectTrace && TestCollision && Collision != null)
                    {
                        bottom = Math.Min(bottom, Collision.Above(left, left + width) - Gap);
                    }

                    top = bottom - height;
                    if (top >= region.Top && !Clashes(left, top, width, height))
                    {
                        return true;
                    }

                    if (ElbowMarkersPermitted)
                    {
                        for (var lift = 1; lift <= Math.Max(1, ElbowMarkerShapes); lift++)
                        {
                            var raised = top - lift * height;
                            if (raised >= region.Top && !Clashes(left, raised, width, height))
                            {
                                top = raised;
                                elbow = true;
                                return true;
                            }
                        }
                    }
                }
            }

            if (AllowLabelsBelowPeakApex)
            {
                left = label.X - width / 2;
                top = label.Y + Gap;
                if (left >= region.Left && left + width <= region.Right && top + height <= region.Bottom && !Clashes(left, top, width, height))
                {
                    return true;
                }
            }

            left = 0;
            top = 0;
            return false;
        }

        private bool Clashes(int left, int top, int width, int height)
        {
            return _protectLabels && TestClashBox && ClashBox != null && ClashBox.Test(left, left + width, top, top + height);
        }

        private PlotSize MeasureLabel(IPlotRender render, PeakLabel label)
        {
            double width = 0, height = 0;
            foreach (var line in label.Lines)
            {
                var size = render.MeasureStringExact(line ?? string.Empty, DrawFont);
                width = Math.Max(width, size.Width);
                height += size.Height;
            }

            return new PlotSize(width, height);
        }

        private void DrawLabel(IPlotRender render, PeakLabel label, ClashBox.Box box, bool elbow)
        {
            var centre = (box.Left + box.Right) / 2;
            if (Math.Abs(centre - label.X) > 1 || elbow)
            {
                var below = box.Top > label.Y;
                var brush = elbow ? (below ? ElbowDownBrush : ElbowBrush) : (below ? LineDownBrush : LineBrush);
                var pen = new PlotPen(brush ?? new PlotSolidColorBrush(LineColor), GetPenWidth(render, LineThickness));
                if (SmoothJoiningLine)
                {
                    render.PushSmooth();
                }

                render.DrawLine(pen, new PlotPoint(label.X, label.Y), new PlotPoint(centre, below ? box.Top : box.Bottom));
                if (SmoothJoiningLine)
                {
                    render.PopSmooth();
                }
            }

            if (Boxed)
            {
                render.DrawRectangle(null, new PlotPen(LineColor, 1), new PlotRectangle(box.Left - 1, box.Top - 1, box.Right - box.Left + 2, box.Bottom - box.Top + 2));
            }

            var textBrush = new PlotSolidColorBrush(label.Color ?? TextColor);
            if (Rotate)
            {
                // written upwards, the text's first line is at the left of the box
                var x = (float)box.Left;
                foreach (var line in label.Lines)
                {
                    var size = render.MeasureStringExact(line ?? string.Empty, DrawFont);
                    render.DrawRotatedString(line ?? string.Empty, DrawFont, -90, x, box.Bottom, textBrush, new PlotStringFormat());
                    x += (float)size.Height;
                }

                return;
            }

            double y = box.Top;
            foreach (var line in label.Lines)
            {
                var size = render.MeasureStringExact(line ?? string.Empty, DrawFont);
                render.DrawText(line ?? string.Empty, DrawFont, textBrush, centre - size.Width / 2, y);
                y += size.Height;
            }
        }
    }
}
