using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of the map plots: scans along x (time or precursor mass) and mass bands of
    /// MassBandwidth up the plot. Each band is kept as one trace of intensity over the scans;
    /// the Density layout paints the bands as cells coloured by intensity, the Stacked layout
    /// draws each band's trace in its own slice.
    /// </summary>
    public abstract class MapPlot : XYGraphBase
    {
        /// <summary>First and last mass shown.</summary>
        protected double _startMass;
        protected double _endMass;

        /// <summary>Mass of the first and last band drawn.</summary>
        protected double _lowMass;
        protected double _highMass;

        /// <summary>Paints the cells of the Density layout.</summary>
        internal MapCells _plot3d = new MapCells();

        private float[][] _data;
        private double[] _scanTime;
        private int _scans;
        private int _firstBand;
        private int _bands;

        protected MapPlot()
        {
            MassBandwidth = 1.0;
            Style = MapStyleEnums.Style.ColoredSeparate;
            Layout = MapLayout.Density;
            RightAxisType = CursorRegion.CursorInputType.CursorMass;
            SetAxesLabels("Time (min)", "Intensity", "Relative Abundance", null, "m/z");
        }

        protected MapPlot(MapPlot plotToCopy)
            : base(plotToCopy)
        {
            if (plotToCopy == null)
            {
                MassBandwidth = 1.0;
                return;
            }

            _startMass = plotToCopy._startMass;
            _endMass = plotToCopy._endMass;
            _lowMass = plotToCopy._lowMass;
            _highMass = plotToCopy._highMass;
            _plot3d.FillEdges = plotToCopy._plot3d.FillEdges;
            _plot3d.EnhanceSize = plotToCopy._plot3d.EnhanceSize;
            MassBandwidth = plotToCopy.MassBandwidth;
            Style = plotToCopy.Style;
            Layout = plotToCopy.Layout;
            BaseOfFile = plotToCopy.BaseOfFile;
            FixedScale = plotToCopy.FixedScale;
            BasePeakPlot = plotToCopy.BasePeakPlot;
            NormalizeTo = plotToCopy.NormalizeTo;
            RightAxisType = plotToCopy.RightAxisType;
        }

        public MapStyleEnums.Style Style { get; set; }

        public MapLayout Layout { get; set; }

        /// <summary>Larger (elliptical) points are drawn for higher intensities.</summary>
        public bool EnhanceSize
        {
            get { return _plot3d.EnhanceSize; }
            set { _plot3d.EnhanceSize = value; }
        }

        /// <summary>Width in mass of each band.</summary>
        public double MassBandwidth { get; set; }

        /// <summary>Intensities are scaled to the largest base peak of the data.</summary>
        public bool BaseOfFile { get; set; }

        /// <summary>Intensities are scaled to NormalizeTo.</summary>
        public bool FixedScale { get; set; }

        /// <summary>Each band holds its largest reading (else the sum of its readings).</summary>
        public bool BasePeakPlot { get; set; }

        /// <summary>The intensity at the top of the scale for BaseOfFile or FixedScale.</summary>
        public double NormalizeTo { get; set; }

        /// <summary>What the bands (the right axis) measure.</summary>
        public CursorRegion.CursorInputType RightAxisType { get; set; }

        /// <summary>Number of bands of MassBandwidth from the low to the high mass, both included.</summary>
        public int NumberOfTraces(DoubleRange range)
        {
            if (MassBandwidth <= 0)
            {
                return 0;
            }

            return Math.Max(0, (int)(((range.High - range.Low) / MassBandwidth) + 0.5) + 1);
        }

        /// <summary>
        /// Starts the traces for scans of the scan times and totalTraces bands from startMass
        /// to endMass; the x data limits become the span of the scans.
        /// </summary>
        protected void InitTraceList(int numberOfScans, int totalTraces, double startMass, double endMass, double[] scanTime)
        {
            // Clearing the traces sets the full range; the zoom the plot had is kept.
            double xStart = XAxisDataStart;
            double xEnd = XAxisDataEnd;
            bool fromStart = IsPlotFromStart;
            bool toEnd = IsPlotToEnd;
            ClearTraceList();
            XAxisDataStart = xStart;
            XAxisDataEnd = xEnd;
            IsPlotFromStart = fromStart;
            IsPlotToEnd = toEnd;
            _scans = scanTime == null ? 0 : Math.Min(numberOfScans, scanTime.Length);
            _scanTime = scanTime;
            _bands = totalTraces;
            _startMass = startMass;
            _endMass = endMass;
            if (_scans > 0)
            {
                XAxisDataMin = scanTime[0];
                XAxisDataMax = scanTime[_scans - 1];
            }
        }

        /// <summary>
        /// Makes one trace per band from the rows of data from startTrace on: x the scan value,
        /// y the band's intensity in that scan.
        /// </summary>
        protected void CreateTracesFromData(int numberOfScans, float[][] data, CursorRegion.TraceType traceType, CursorRegion.CursorInputType xType, int startTrace)
        {
            _data = data;
            _firstBand = Math.Max(0, startTrace);
            if (data == null)
            {
                return;
            }

            for (int band = 0; band < _bands; band++)
            {
                int row = _firstBand + band;
                if (row >= data.Length)
                {
                    _bands = band;
                    break;
                }

                PeaksPoint[] points = new PeaksPoint[_scans];
                for (int scan = 0; scan < _scans; scan++)
                {
                    points[scan] = new PeaksPoint(_scanTime[scan], scan < data[row].Length ? data[row][scan] : 0);
                }

                PeaksPointArray bandData = new PeaksPointArray();
                bandData.PointsArray(points);
                XYTrace trace = new XYTrace { TraceId = band, XValueType = xType, Title = (_lowMass + band * MassBandwidth).ToString("0.##") };
                trace.SetPeaks(bandData);
                AddTraceWithData(trace, null);
            }
        }

        /// <summary>
        /// Makes the traces of the bands from startMass to endMass out of data, whose first row
        /// is the band of lowestMass.
        /// </summary>
        protected void SetTraces(int numberOfScans, double startMass, double endMass, double lowestMass, float[][] data, double[] scanTime, CursorRegion.TraceType traceType, CursorRegion.CursorInputType xType)
        {
            int totalTraces = NumberOfTraces(new DoubleRange(startMass, endMass));
            InitTraceList(numberOfScans, totalTraces, startMass, endMass, scanTime);
            int startTrace = NumberOfTraces(new DoubleRange(lowestMass, _startMass)) - 1;
            _lowMass = (int)(_startMass + 0.5);
            _highMass = (int)(_lowMass + (totalTraces - 1) * MassBandwidth);
            if (_highMass > _endMass && _endMass > _lowMass)
            {
                _highMass = endMass;
            }

            CreateTracesFromData(numberOfScans, data, traceType, xType, startTrace);
        }

        /// <summary>Every trace back to percent of its base (no fixed scale).</summary>
        protected void ResetTracesFixScale()
        {
            FixScale = false;
            foreach (TraceBase trace in TraceList)
            {
                trace.SetScalingMode(NormalMode.PercentBase, 0, 100);
            }
        }

        /// <summary>Every trace and the plot scaled absolutely from 0 to the intensity.</summary>
        protected void FixedScaleSettings(double intensity)
        {
            if (intensity <= 0)
            {
                return;
            }

            foreach (TraceBase trace in TraceList)
            {
                trace.SetScalingMode(NormalMode.Absolute, 0, intensity);
            }

            SetIntensityRange(0, intensity);
        }

        /// <summary>The intensity at the top of the colour scale.</summary>
        private double TopOfScale()
        {
            if (NormalMode == NormalMode.Absolute && YAxisMaximum > 0)
            {
                return YAxisMaximum;
            }

            double top = NormalizeTo;
            if ((!BaseOfFile && !FixedScale) || top <= 0)
            {
                top = 0;
                for (int band = 0; band < _bands && _data != null && _firstBand + band < _data.Length; band++)
                {
                    float[] row = _data[_firstBand + band];
                    for (int scan = 0; scan < _scans && scan < row.Length; scan++)
                    {
                        double x = _scanTime[scan];
                        if (x >= XAxisDataStart && x <= XAxisDataEnd && row[scan] > top)
                        {
                            top = row[scan];
                        }
                    }
                }
            }

            return YAxisMaximum > 0 ? top * YAxisMaximum / 100.0 : top;
        }

        /// <summary>
        /// Draws axes and traces; the Density layout then paints the cells over the plot area
        /// and the band masses in place of the intensity axis.
        /// </summary>
        public override void Draw(Graphics graphics)
        {
            Overlay = Layout == MapLayout.Density;
            base.Draw(graphics);
            if (Layout == MapLayout.Density && graphics != null)
            {
                Rectangle area = PlotRectangle;
                using (Brush background = new SolidBrush(Color.White))
                {
                    graphics.FillRectangle(background, area);
                }

                _plot3d.Draw(graphics, area, _data, _firstBand, _bands, _scanTime, _scans, XAxisDataStart, XAxisDataEnd, TopOfScale(), Style);
                Font font = GraphFont ?? SystemFonts.DefaultFont;
                Rectangle margin = Rectangle.FromLTRB(RectangleRegion.Left + 2, area.Top - font.Height - 4, area.Left - 1, area.Bottom + (font.Height / 2) + 1);
                _plot3d.DrawMassAxis(graphics, area, margin, _lowMass, MassBandwidth, _bands, ZAxisName[0], font, Color.White);
            }
        }

        /// <summary>A copy through the copy constructor of the plot's own class.</summary>
        public override object Clone()
        {
            return Activator.CreateInstance(GetType(), this);
        }
    }
}
