namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Fills with a linear blend from Color to GradientColor along the direction Angle (degrees,
    /// 0 = left to right, 90 = top to bottom).
    /// </summary>
    public class PlotLinearGradientBrush : PlotBrush
    {
        public PlotLinearGradientBrush(PlotColor color, PlotColor gradientColor, double angle)
        {
            Color = color;
            GradientColor = gradientColor;
            Angle = angle;
        }

        public PlotColor Color { get; set; }

        public PlotColor GradientColor { get; set; }

        public double Angle { get; set; }
    }
}
