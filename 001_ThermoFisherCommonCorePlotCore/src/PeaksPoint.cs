namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// One point of a peaks trace: its position (mass, time or scan) and intensity.
    /// </summary>
    public struct PeaksPoint
    {
        public PeaksPoint(double position, double intensity)
        {
            Position = position;
            Intensity = intensity;
        }

        public double Position { get; set; }

        public double Intensity { get; set; }
    }
}
