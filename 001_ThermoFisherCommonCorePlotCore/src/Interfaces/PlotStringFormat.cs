namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Text placement: horizontal Alignment and vertical LineAlignment.
    /// </summary>
    public class PlotStringFormat
    {
        public PlotTextAlignment Alignment { get; set; } = PlotTextAlignment.Left;

        public PlotStringAlignment LineAlignment { get; set; } = PlotStringAlignment.Near;
    }
}
