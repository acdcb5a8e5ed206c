namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// How a peak fill colour is made from the trace colour.
    /// </summary>
    public class ColorBrightnessOptions
    {
        /// <summary>
        /// How far the trace colour is moved towards white (0: the trace colour, 1: white).
        /// </summary>
        public double Lighten { get; set; } = 0.6;

        /// <summary>
        /// The alpha of the fill (255: opaque).
        /// </summary>
        public byte Alpha { get; set; } = 160;
    }
}
