namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The scale of one axis of a trace: data from DataLow to DataHigh, with DataLow at pixel
    /// LowDataPixel and ScaleFactor pixels per data unit.
    /// </summary>
    public class DataScaler
    {
        public double DataLow { get; set; }

        public double DataHigh { get; set; }

        public int LowDataPixel { get; set; }

        public double ScaleFactor { get; set; }
    }
}
