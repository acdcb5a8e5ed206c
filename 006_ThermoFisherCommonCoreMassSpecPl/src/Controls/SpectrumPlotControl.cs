using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A control that shows a SpectrumPlot with its headings, drawn double buffered into the
    /// client area.
    /// </summary>
    public class SpectrumPlotControl : UserControl
    {
        private readonly SpectrumPlot _spectrum = new SpectrumPlot();
        private readonly CursorInput _cursorInput = new CursorInput();
        private HeadingManager _headerManager = new HeadingManager();

        public SpectrumPlotControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            _spectrum.AssignCursorInput(_cursorInput);
        }

        /// <summary>The spectrum shown.</summary>
        public SpectrumPlot Spectrum
        {
            get { return _spectrum; }
        }

        /// <summary>Translates mouse positions to data values of the drawn plot.</summary>
        public CursorInput CursorTranslator
        {
            get { return _cursorInput; }
        }

        protected HeadingManager PlotHeaderManager
        {
            get { return _headerManager; }
            set { _headerManager = value; }
        }

        /// <summary>Shows the scan as the spectrum's trace, over its full range.</summary>
        protected void CreateSpectrum(GraphicsScan scan)
        {
            _spectrum.SetScans(new[] { scan }, 1, 1, true, 0, null, null);
            _spectrum.RangeFull();
        }

        /// <summary>Draws the spectrum with its headings into the rectangle.</summary>
        public void Draw(Rectangle rect, Graphics graphics)
        {
            _headerManager.GraphPlot = _spectrum;
            _headerManager.SetHeader();
            _spectrum.RectangleRegion = rect;
            _spectrum.Draw(graphics);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(ClientRectangle, e.Graphics);
        }
    }
}
