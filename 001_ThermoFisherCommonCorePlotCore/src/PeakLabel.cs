using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// One label of a TextLabel list: its lines of text, the data point it belongs to and the
    /// device pixel (X, Y) it points at.
    /// </summary>
    public class PeakLabel : ILabel
    {
        public string[] Lines { get; set; }

        public double Position { get; set; }

        public double Intensity { get; set; }

        /// <summary>
        /// Labels of higher priority are placed first.
        /// </summary>
        public double Priority { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// The text colour of this label (null: the list's TextColor).
        /// </summary>
        public PlotColor? Color { get; set; }
    }
}
