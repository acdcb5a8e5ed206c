namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A dash pattern: lengths of dash, gap, dash... in pen widths, starting Offset into the
    /// pattern. No dashes means a solid line.
    /// </summary>
    public class PlotDashStyle
    {
        public PlotDashStyle()
        {
            Dashes = new double[0];
        }

        public PlotDashStyle(double[] dashes, double offset)
        {
            Dashes = dashes ?? new double[0];
            Offset = offset;
        }

        public double[] Dashes { get; set; }

        public double Offset { get; set; }

        public static PlotDashStyle Solid => new PlotDashStyle();

        public static PlotDashStyle Dash => new PlotDashStyle(new[] { 4.0, 2.0 }, 0);

        public static PlotDashStyle Dot => new PlotDashStyle(new[] { 1.0, 2.0 }, 0);
    }
}
