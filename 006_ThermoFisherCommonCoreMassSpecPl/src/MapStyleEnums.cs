namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>The colouring styles of a map.</summary>
    public static class MapStyleEnums
    {
        /// <summary>ColoredSeparate: each cell coloured by intensity; Monochrome: grey levels.</summary>
        public enum Style
        {
            ColoredSeparate,
            Monochrome
        }
    }
}
