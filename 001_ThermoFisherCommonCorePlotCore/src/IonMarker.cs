using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A mass to be pointed out on a spectrum (an expected ion): a tick at the top of the plot
    /// with its text.
    /// </summary>
    public class IonMarker
    {
        public double Mass { get; set; }

        public string Text { get; set; }

        public PlotColor Color { get; set; } = PlotColor.DimGray;
    }
}
