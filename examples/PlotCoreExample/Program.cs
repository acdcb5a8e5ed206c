// PlotCore example: draws a centroid spectrum with its axes and peak labels through GdiPlusRender
// into a PNG file. Usage: mono PlotCoreExample.exe [output.png]
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.PlotCore;
using ThermoFisher.CommonCore.PlotCore.Interfaces;
using ThermoFisher.CommonCore.PlotCore.Renderers;

namespace PlotCoreExample
{
    internal static class Program
    {
        private const int TraceId = 1;

        private static int Main(string[] args)
        {
            // With no argument, the image is written to spectrum.png in the current directory.
            string output = args.Length > 0 ? args[0] : "spectrum.png";

            // A small spectrum: an isotope cluster of a 2+ ion and two singly charged peaks.
            double[] masses = { 445.1200, 445.6216, 446.1231, 446.6245, 524.2650, 536.1650 };
            // The first four masses step by about 0.5, which fits the charge of 2 given to them in
            // Charges.
            double[] intensities = { 100000, 55000, 18000, 4000, 62000, 30000 };
            var centroids = new CentroidStream
            {
                Length = masses.Length,
                Masses = masses,
                Intensities = intensities,
                Resolutions = masses.Select(m => 60000.0).ToArray(),
                Baselines = new double[masses.Length],
                Noises = masses.Select(m => 500.0).ToArray(),
                Charges = new double[] { 2, 2, 2, 2, 1, 1 },
                Flags = new PeakOptions[masses.Length]
            };

            var labels = new SpectrumPeakLabelBuilder();
            labels.LabelSettings.LabelMass = true;
            labels.LabelSettings.LabelCharge = true;
            labels.LabelSettings.MinimumChargeLabelled = 1;
            labels.LabelSettings.LabelResolution = true;
            // The same TraceId is set on the trace, which links these label data to the sticks it
            // draws.
            labels.SetLabelData(TraceId, centroids);

            // This gives a plot area 690 pixels wide and 400 high, from x 80 to 770 and from y 40
            // down to 440.
            const int width = 800, height = 500, left = 80, right = 770, top = 40, bottom = 440;
            // 110000 is 110% of the tallest intensity, 100000, the same ratio as the trace's
            // MaxPercent of 110.
            double lowMass = 430, highMass = 550, maxIntensity = 110000;
            using (var bitmap = new Bitmap(width, height))
            {
                using (var render = new GdiPlusRender(bitmap))
                {
                    // A new Bitmap starts fully transparent, so the whole canvas is filled white
                    // before anything else is drawn.
                    render.DrawFilledRectangle(PlotColor.White, new PlotRectangle(0, 0, width, height));
                    var font = new PlotFont("DejaVu Sans", 9);
                    var black = new PlotPen(PlotColor.Black, 1);
                    var format = new PlotStringFormat { Alignment = PlotTextAlignment.Center };

                    // Both axes start at the pixel (80, 440); the x axis runs right along the
                    // bottom edge and the y axis runs up to the top.
                    var xAxis = new Axis(render, font, black) { XStart = left, YStart = bottom, XEnd = right, YEnd = bottom };
                    xAxis.SetDataRange(lowMass, highMass, true);
                    xAxis.Draw(format);
                    var yAxis = new Axis(render, font, black) { XStart = left, YStart = bottom, XEnd = left, YEnd = top };
                    yAxis.SetDataRange(0, maxIntensity, true);
                    yAxis.Draw(new PlotStringFormat { Alignment = PlotTextAlignment.Right, LineAlignment = PlotStringAlignment.Center });

                    // The spectrum trace: sticks with the label builder's lines over each apex.
                    var trace = new SpectrumTrace { RectangleRegion = new PlotRectangle(left, top, right - left, bottom - top), DrawFont = font, TraceId = TraceId, MaxPercent = 110, PeakLabelBuilderInterface = labels };
                    trace.SetPeaks(new ThermoFisher.CommonCore.PlotCore.PeaksPointArray(masses.Select((m, i) => new ThermoFisher.CommonCore.PlotCore.PeaksPoint(m, intensities[i])).ToArray()));
                    // This m/z range matches the x axis range, so the sticks line up with its
                    // ticks.
                    trace.SetRange(lowMass, highMass, 0, 0);
                    trace.SetLabeling(true, 4, false, false, false, 2, false, false, 0);
                    trace.Draw(render);
                    // The label is centred at x 425, which is (770 + 80) / 2, and sits 30 pixels
                    // below the axis line.
                    render.DrawText("m/z", font, PlotBrush.Black, (right + left) / 2, bottom + 30, PlotTextAlignment.Center);
                }
                // The image is saved only after the renderer's using block has ended.
                bitmap.Save(output, ImageFormat.Png);
            }
            Console.WriteLine("Wrote " + output);
            return 0;
        }

        /// <summary>
        /// An axis drawn through the renderer: AxisBase lays out the ticks and labels and calls
        /// back for lines and text.
        /// </summary>
        private sealed class Axis : AxisBase
        {
            public Axis(IPlotRender render, PlotFont font, IPlotPen pen)
            {
                // These delegates capture the renderer, font and pen, and AxisBase calls them to
                // draw lines, measure text and draw rotated text.
                LineDelegate = (x1, y1, x2, y2) => render.DrawLine(pen, new PlotPoint(x1, y1), new PlotPoint(x2, y2));
                SizeDelegate = text => render.MeasureStringExact(text, font);
                RotateDelegate = (text, angle, x, y, format) => render.DrawRotatedString(text, font, angle, (float)x, (float)y, PlotBrush.Black, format);
            }

            public PlotSize Draw(PlotStringFormat format)
            {
                // The size from DrawAxis is returned to the caller, and Main ignores it.
                return DrawAxis(96, StartingStep(2), 0.5, format);
            }
        }
    }
}
