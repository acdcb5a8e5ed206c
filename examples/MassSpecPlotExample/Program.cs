/*
 * Opens a Windows Forms window with a chromatogram, an XY plot, a calibration curve and an
 * m/z-over-time map, fills them with computed data, and then exercises zooming, panning and
 * resetting through the controls' own methods. PlotForm builds the layout and data in its
 * constructor; its Shown handler runs each zoom or pan, draws all controls into an off-screen
 * bitmap with Render and prints the plot's x and intensity ranges, then arms a timer that closes
 * the window. LinesMapSource produces the map's scans on request. The process returns 0 only when
 * every step in the Shown handler completed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.MassSpecPlot.Controls;

namespace MassSpecPlotExample
{
    /// <summary>
    /// A window with plot controls of ThermoFisher.CommonCore.MassSpecPlot: a chromatogram with
    /// two traces, an XY plot, a calibration curve and a file map with two ion lines, all with
    /// data made here.
    /// Once the window is shown it zooms and pans each plot through the controls' own methods and
    /// prints the ranges before and after, then closes after the given number of seconds
    /// (default 3; 0 closes as soon as the zooms are printed). A second argument names a PNG
    /// file to save the window to.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The invariant culture makes parsing the seconds and every printed number use a dot
            // as the decimal separator.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            double seconds = 3;
            if (args.Length > 0)
            {
                // A malformed number throws here, before any window is created.
                seconds = double.Parse(args[0], CultureInfo.InvariantCulture);
            }

            Application.EnableVisualStyles();
            using (PlotForm form = new PlotForm(seconds, args.Length > 1 ? args[1] : null))
            {
                Application.Run(form);
                return form.ExitCode;
            }
        }
    }

    internal class PlotForm : Form
    {
        private readonly ChromatogramPlotControl _chromatogram = new ChromatogramPlotControl();
        private readonly XYPlotControl _xyPlot = new XYPlotControl();
        private readonly CalibrationCurvePlotControl _calibration = new CalibrationCurvePlotControl();
        private readonly MapPlotControl _map = new MapPlotControl();
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so calling Close from it is allowed.
        /// </summary>
        private readonly System.Windows.Forms.Timer _closeTimer = new System.Windows.Forms.Timer();
        private readonly double _seconds;
        private readonly string _imagePath;

        public PlotForm(double seconds, string imagePath)
        {
            _seconds = seconds;
            _imagePath = imagePath;
            // Stays 1 unless OnShown runs to its end without an exception.
            ExitCode = 1;
            Text = "MassSpecPlot example";
            ClientSize = new Size(900, 700);
            // Chromatogram across the top row, XY plot and calibration curve side by side in the
            // middle, map across the bottom; the row percentages add up to 100.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 34));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 33));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 33));
            _chromatogram.Dock = DockStyle.Fill;
            _xyPlot.Dock = DockStyle.Fill;
            _calibration.Dock = DockStyle.Fill;
            _map.Dock = DockStyle.Fill;
            layout.Controls.Add(_chromatogram, 0, 0);
            layout.SetColumnSpan(_chromatogram, 2);
            layout.Controls.Add(_xyPlot, 0, 1);
            layout.Controls.Add(_calibration, 1, 1);
            layout.Controls.Add(_map, 0, 2);
            layout.SetColumnSpan(_map, 2);
            Controls.Add(layout);
            // Data is loaded before the window is shown, so the first paint and OnShown find
            // filled plots.
            LoadData();
            Shown += OnShown;
        }

        public int ExitCode { get; private set; }

        /// <summary>Two Gaussian chromatograms, a damped sine and a straight calibration line.</summary>
        private void LoadData()
        {
            const int points = 400;
            double[][] times = new double[2][];
            double[][] intensities = new double[2][];
            for (int t = 0; t < 2; t++)
            {
                times[t] = new double[points];
                intensities[t] = new double[points];
                for (int i = 0; i < points; i++)
                {
                    // 400 points evenly spaced from 0 to 10 min: point 0 is at 0, point 399 at 10.
                    double time = i * 10.0 / (points - 1);
                    times[t][i] = time;
                    // Trace 0 has a peak of 1e6 at 3 min and trace 1 one of 5e5 at 6 min; both
                    // share a 3e5 peak at 5.5 min and a 1e4 baseline.
                    intensities[t][i] = Peak(time, 3 + 3 * t, 0.25, 1e6 / (t + 1)) + Peak(time, 5.5, 0.4, 3e5) + 1e4;
                }
            }

            int traceCounter = 0;
            _chromatogram.InitializeChromatogram();
            _chromatogram.AddChromatogramTraces(times, intensities, 2, ref traceCounter);
            _chromatogram.Chromatogram.Overlay = true;
            _chromatogram.Chromatogram.LabelTime = true;
            _chromatogram.Chromatogram.LabelThreshold = 10;
            _chromatogram.Chromatogram.SetLabelGaps(1, 2.5);
            Console.WriteLine("chromatogram traces: " + traceCounter);

            double[] x = new double[200];
            double[] y = new double[200];
            for (int i = 0; i < x.Length; i++)
            {
                // x runs from 100 to 199.5 in steps of 0.5; y oscillates around 50 with an
                // amplitude of 40 that falls to 1/e of that by i = 80.
                x[i] = 100 + i * 0.5;
                y[i] = 50 + 40 * Math.Exp(-i / 80.0) * Math.Sin(i / 8.0);
            }

            _xyPlot.InitializePlot();
            int xyTrace = _xyPlot.AddTraces(new[] { x }, new[] { y }, 1);
            _xyPlot.DataUpdateComplete();
            Console.WriteLine("xy trace id: " + xyTrace);

            XYPoint[] curve = new XYPoint[11];
            for (int i = 0; i < curve.Length; i++)
            {
                // The fitted line y = 0.02 + 0.05 x at amounts 0, 10, ..., 100, ending at 5.02.
                curve[i] = new XYPoint(i * 10, 0.02 + i * 10 * 0.05);
            }

            NamedPoint[] included = new NamedPoint[5];
            for (int i = 0; i < included.Length; i++)
            {
                double amount = 10 + i * 20;
                // Levels at 10, 30, 50, 70 and 90 lie alternately 3 % above and below the line;
                // level 1 gives 0.02 + 10 × 0.05 × 1.03 = 0.535 against 0.52 on the line.
                included[i] = new NamedPoint(amount, 0.02 + amount * 0.05 * (1 + (i % 2 == 0 ? 0.03 : -0.03)), "Level " + (i + 1), "Peak " + (i + 1));
            }

            NamedPoint[] excluded = { new NamedPoint(60, 2.6, "Level X", "Peak X") };
            CalibrationCurvePlot calibration = _calibration.CalibrationCurve;
            calibration.SetAxesLabels("ng", "Area Ratio", "Area Ratio", "Area Ratio", "Area Ratio");
            calibration.AssignCursorInput(_calibration.CursorTranslator);
            calibration.AddData(curve, included, excluded);
            calibration.InitializeDataRange();
            calibration.SetOrnamentation("Caffeine", "linear fit through 5 levels", "Amount (ng)", "Area Ratio");
            calibration.SetSymbolType(Symbol.SymbolType.Box);
            calibration.SetIntensityRange(0, 5.5);
            _calibration.FittedCurveColor = Color.Blue;
            // The marker at amount 45 sits on the line, at 0.02 + 45 × 0.05 = 2.27.
            _calibration.SetCalculatedAmountMarker(45, 0.02 + 45 * 0.05);

            // The default source: m/z 400 to 420 in steps of 0.5, marked as mass spec data.
            _map.Map.PrepareData(new LinesMapSource());
        }

        private static double Peak(double x, double centre, double width, double height)
        {
            // width acts as the standard deviation: one width from the centre the value is height
            // × e^-0.5, about 61 % of height.
            double d = (x - centre) / width;
            return height * Math.Exp(-0.5 * d * d);
        }

        private void OnShown(object sender, EventArgs e)
        {
            try
            {
                // Each zoom or pan is followed by a render into a throwaway bitmap before the
                // plot's ranges are printed.
                Render().Dispose();
                Report("chromatogram", _chromatogram.Chromatogram);
                _chromatogram.ZoomInX();
                Render().Dispose();
                Report("chromatogram zoomed in x", _chromatogram.Chromatogram);
                _chromatogram.Pan(2.0, 4.5);
                Render().Dispose();
                Report("chromatogram panned to 2", _chromatogram.Chromatogram);
                _chromatogram.ZoomInY();
                Render().Dispose();
                Report("chromatogram zoomed in y", _chromatogram.Chromatogram);
                // FirstRegion gives null when the control has no cursor input or no regions, and
                // then the pixel line is skipped.
                CursorRegion region = FirstRegion(_chromatogram.CursorTranslator);
                if (region != null)
                {
                    // Converts the left and right pixel of the region's inner rectangle to x data
                    // values, showing which x range the zoomed view covers.
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "chromatogram pixels {0} - {1} show x {2:0.###} - {3:0.###}",
                        region.Inner.Left, region.Inner.Right, region.XdataValue(region.Inner.Left, region.Inner.Top), region.XdataValue(region.Inner.Right, region.Inner.Top)));
                }

                _chromatogram.ResetScaling();
                Render().Dispose();
                Report("chromatogram reset", _chromatogram.Chromatogram);

                Report("xy", _xyPlot.XYPlot);
                _xyPlot.ZoomInX();
                Render().Dispose();
                Report("xy zoomed in x", _xyPlot.XYPlot);
                _xyPlot.ZoomOutX();
                Render().Dispose();
                Report("xy zoomed out x", _xyPlot.XYPlot);

                Report("calibration", _calibration.CalibrationCurve);
                _calibration.ZoomInX();
                Render().Dispose();
                Report("calibration zoomed in x", _calibration.CalibrationCurve);
                // The calibration reset is not rendered on its own; the next Render draws it
                // together with the map.
                _calibration.ResetScaling();

                using (Bitmap image = Render())
                {
                    Report("map", _map.Map);
                    // The count covers only the map's rectangle, so chromatogram traces and other
                    // plots do not add to it.
                    Console.WriteLine("map coloured pixels: " + ColouredPixels(image, MapArea(image.Size)));
                }

                _map.ZoomInX();
                Render().Dispose();
                Report("map zoomed in x", _map.Map);
                // Switches the map to the PDA form: 81 readings 0.25 apart from 400, with the map
                // starting at 401 and not marked as mass spec data.
                _map.Map.PrepareData(new LinesMapSource(0.25, 401, false));
                using (Bitmap image = Render())
                {
                    Console.WriteLine("pda map coloured pixels: " + ColouredPixels(image, MapArea(image.Size)));
                }

                _chromatogram.ZoomInX();
                using (Bitmap image = Render())
                {
                    if (!string.IsNullOrEmpty(_imagePath))
                    {
                        image.Save(_imagePath, System.Drawing.Imaging.ImageFormat.Png);
                        Console.WriteLine("saved " + _imagePath);
                    }
                }

                Invalidate(true);
                ExitCode = 0;
            }
            catch (Exception exception)
            {
                // Any failure is printed and ExitCode stays 1; the close timer below is still
                // armed.
                Console.WriteLine("failed: " + exception);
            }

            Console.Out.Flush();
            // The interval must be at least 1 ms, so 0 or negative seconds close on the first
            // tick; 3 seconds gives 3000.
            _closeTimer.Interval = Math.Max(1, (int)(_seconds * 1000));
            _closeTimer.Tick += delegate { _closeTimer.Stop(); Close(); };
            _closeTimer.Start();
        }

        /// <summary>
        /// Draws the three controls, laid out as in the window, into a bitmap (this is also
        /// what the window paints).
        /// </summary>
        private Bitmap Render()
        {
            // A Bitmap cannot have zero width or height, so a collapsed client area still gives a
            // 1 × 1 image.
            Bitmap image = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                // For a 900 × 700 area third is 233: the chromatogram gets 0 to 233, the middle
                // row 233 to 466, and MapArea gives the map the rest, 466 to 700.
                int third = image.Height / 3;
                _chromatogram.Draw(new Rectangle(0, 0, image.Width, third), graphics);
                _xyPlot.Draw(new Rectangle(0, third, image.Width / 2, third), graphics);
                _calibration.Draw(new Rectangle(image.Width / 2, third, image.Width - image.Width / 2, third), graphics);
                _map.Draw(MapArea(image.Size), graphics);
            }

            return image;
        }

        private static Rectangle MapArea(Size size)
        {
            int third = size.Height / 3;
            // Shared by Render and ColouredPixels, so the pixel count inspects exactly where the
            // map was drawn.
            return new Rectangle(0, 2 * third, size.Width, size.Height - 2 * third);
        }

        /// <summary>Pixels in the area of a strong colour (the map's cells; axes and text are grey).</summary>
        private static int ColouredPixels(Bitmap image, Rectangle area)
        {
            int count = 0;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    Color c = image.GetPixel(x, y);
                    // A pixel counts when its strongest and weakest channels differ by more than
                    // 150: pure red gives 255 and counts, any grey gives 0 and does not.
                    if (Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B)) > 150)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        private static CursorRegion FirstRegion(CursorInput cursor)
        {
            return cursor == null || cursor.Regions.Count == 0 ? null : cursor.Regions[0];
        }

        private static void Report(string name, GraphPlotBase plot)
        {
            DoubleRange x = plot.Range;
            DoubleRange y = plot.IntensityRange;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: x {1:0.###} - {2:0.###}, y {3:0.###} - {4:0.###} ({5})",
                name, x.Low, x.High, y.Low, y.High, plot.NormalMode));
        }
    }

    /// <summary>
    /// Forty scans, 0.1 min apart, of m/z 400 to 420 in steps of 0.5: an ion at m/z 405 that
    /// elutes at 1.2 min and one at m/z 414 at 2.6 min, over a low flat background; or the same
    /// as PDA data, readings step apart from 400 with the map starting at lowMass.
    /// </summary>
    internal class LinesMapSource : MapDataSourceBase
    {
        /// <summary>
        /// Spacing of the m/z readings within each scan.
        /// </summary>
        private readonly double _step;

        public LinesMapSource()
            : this(0.5, 400, true)
        {
        }

        public LinesMapSource(double step, double lowMass, bool massSpecData)
        {
            _step = step;
            // Scans run from 1 to 40, so StartTime gives 0 for scan 1 and 3.9 min for scan 40.
            Scans = 40;
            FirstSpectrum = 1;
            LowMass = lowMass;
            HighMass = 420;
            Bandwidth = 1;
            MassSpecData = massSpecData;
        }

        public override double StartTime(int scan)
        {
            return (scan - FirstSpectrum) * 0.1;
        }

        public override GraphicsScan GetIndex(int scan)
        {
            return GetScan(scan);
        }

        public override GraphicsScan GetScan(int scan)
        {
            double time = StartTime(scan);
            // Readings always start at m/z 400: step 0.5 gives round(40) + 1 = 41 points up to
            // 420, step 0.25 gives 81.
            PeaksPoint[] points = new PeaksPoint[(int)Math.Round(20 / _step) + 1];
            for (int i = 0; i < points.Length; i++)
            {
                double mass = 400 + i * _step;
                // A background of 100 plus two ions; Line adds intensity only where the reading's
                // m/z is within 0.01 of the ion, which happens at 405 and 414 for both steps.
                double intensity = 100 + Line(time, mass, 1.2, 405, 1e5) + Line(time, mass, 2.6, 414, 6e4);
                points[i] = new PeaksPoint(mass, intensity);
            }

            PeaksPointArray readings = new PeaksPointArray();
            readings.PointsArray(points);
            GraphicsScan graphicsScan = new GraphicsScan(1) { StartTime = time, LowMass = LowMass, HighMass = HighMass };
            graphicsScan.SetReadings(readings, readings.Length, 0);
            return graphicsScan;
        }

        public override bool PassesFilter(int scan)
        {
            return true;
        }

        private static double Line(double time, double mass, double apex, double ion, double height)
        {
            // A Gaussian in time with a 0.25 min standard deviation: at scan 13, time 1.2, the m/z
            // 405 reading reaches about the full 1e5.
            double t = (time - apex) / 0.25;
            return Math.Abs(mass - ion) < 0.01 ? height * Math.Exp(-0.5 * t * t) : 0;
        }
    }
}
