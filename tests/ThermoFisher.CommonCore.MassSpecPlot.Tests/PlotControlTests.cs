/*
 * xUnit tests that share one ExampleRun through IClassFixture, so the example window runs once for
 * the whole class. Each test reads the lines printed for one plot and checks the range after a
 * zoom, pan or reset. The chromatogram starts at x 0 to 10 and y 0 to 100; zooming in x about its
 * centre 5 gives 2.5 to 7.5, and panning to 2 keeps the width 5, so it gives 2 to 7.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ThermoFisher.CommonCore.MassSpecPlot.Tests
{
    /// <summary>
    /// The plot controls of the example window: traces go in, and zoom, pan and reset change the
    /// plotted ranges as asked.
    /// </summary>
    public class PlotControlTests : IClassFixture<ExampleRun>
    {
        private readonly ExampleRun _run;

        /// <summary>
        /// xUnit passes in the single shared fixture instance.
        /// </summary>
        public PlotControlTests(ExampleRun run)
        {
            _run = run;
        }

        [Fact]
        public void ChromatogramTakesTwoTracesAndShowsTheirTimeRange()
        {
            // The whole output is the failure message, so a crash of the example shows its text.
            Assert.True(_run.ExitCode == 0, _run.Output);
            Assert.Contains("chromatogram traces: 2", _run.Output);
            var full = _run.Ranges("chromatogram");
            Assert.Equal((0.0, 10.0, 0.0, 100.0), full);
            // More than 1000 bytes shows that a real image was saved, not an empty file.
            Assert.True(new FileInfo(_run.ImagePath).Length > 1000);
        }

        [Fact]
        public void ZoomInXHalvesTheRangeAboutItsCentreAndPanKeepsTheWidth()
        {
            var zoomed = _run.Ranges("chromatogram zoomed in x");
            // The 6 is the number of decimal places compared, which allows for rounding in the
            // printed text.
            Assert.Equal(2.5, zoomed.XLow, 6);
            Assert.Equal(7.5, zoomed.XHigh, 6);
            var panned = _run.Ranges("chromatogram panned to 2");
            Assert.Equal(2.0, panned.XLow, 6);
            Assert.Equal(7.0, panned.XHigh, 6);
        }

        [Fact]
        public void ZoomInYHalvesThePercentScaleAndResetRestoresBoth()
        {
            var zoomed = _run.Ranges("chromatogram zoomed in y");
            Assert.Equal((0.0, 50.0), (zoomed.YLow, zoomed.YHigh));
            var reset = _run.Ranges("chromatogram reset");
            Assert.Equal((0.0, 10.0, 0.0, 100.0), reset);
        }

        [Fact]
        public void DrawnPlotMapsItsPixelEdgesToTheZoomedRange()
        {
            // This line has no ^ anchor, so it can appear anywhere in the output. Its x range is
            // expected to equal the panned range, 2 to 7.
            Match m = Regex.Match(_run.Output, @"chromatogram pixels (\d+) - (\d+) show x (\S+) - (\S+)");
            Assert.True(m.Success, _run.Output);
            // The right pixel edge must lie to the right of the left one.
            Assert.True(int.Parse(m.Groups[2].Value) > int.Parse(m.Groups[1].Value));
            Assert.Equal(2.0, ExampleRun.D(m.Groups[3].Value), 6);
            Assert.Equal(7.0, ExampleRun.D(m.Groups[4].Value), 6);
        }

        [Fact]
        public void XyZoomOutUndoesZoomInWithinTheDataLimits()
        {
            var full = _run.Ranges("xy");
            var zoomed = _run.Ranges("xy zoomed in x");
            var back = _run.Ranges("xy zoomed out x");
            Assert.Equal((100.0, 199.5), (full.XLow, full.XHigh));
            // Full width 199.5 - 100 = 99.5, so the zoomed width must be 49.75, to 3 decimals.
            Assert.Equal((full.XHigh - full.XLow) / 2, zoomed.XHigh - zoomed.XLow, 3);
            // Zooming out after zooming in must give back exactly the full data limits.
            Assert.Equal((full.XLow, full.XHigh), (back.XLow, back.XHigh));
        }

        [Fact]
        public void CalibrationCurveZoomsInXAndKeepsItsAbsoluteResponseScale()
        {
            var full = _run.Ranges("calibration");
            var zoomed = _run.Ranges("calibration zoomed in x");
            Assert.Equal((0.0, 100.0, 0.0, 5.5), full);
            // Only x changes: 0 to 100 about centre 50 halves to 25 to 75, and y stays at 0 to
            // 5.5.
            Assert.Equal((25.0, 75.0, 0.0, 5.5), zoomed);
        }

        [Fact]
        public void FileMapShowsTheScansOfItsSourceAsColouredCellsAndZooms()
        {
            var full = _run.Ranges("map");
            Assert.Equal((0.0, 3.9), (full.XLow, full.XHigh));
            Match m = Regex.Match(_run.Output, @"map coloured pixels: (\d+)");
            // More than 500 coloured pixels shows that the scans were actually drawn.
            Assert.True(m.Success && int.Parse(m.Groups[1].Value) > 500, _run.Output);
            var zoomed = _run.Ranges("map zoomed in x");
            // Width 3.9 halves to 1.95 about centre 1.95, which gives 0.975 to 2.925.
            Assert.Equal((0.975, 2.925), (zoomed.XLow, zoomed.XHigh));
        }

        [Fact]
        public void FileMapOfPdaReadingsCloserThanHalfAUnitShowsColouredCells()
        {
            Assert.True(_run.ExitCode == 0, _run.Output);
            // Any coloured pixel at all counts as a pass.
            Match m = Regex.Match(_run.Output, @"pda map coloured pixels: (\d+)");
            Assert.True(m.Success && int.Parse(m.Groups[1].Value) > 0, _run.Output);
        }
    }
}
