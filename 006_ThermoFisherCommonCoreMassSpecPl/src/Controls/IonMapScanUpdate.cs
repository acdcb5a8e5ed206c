namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>The scan an ion map hands on when the point chosen on it changes.</summary>
    public class IonMapScanUpdate
    {
        public IonMapScanUpdate(GraphicsScan scan)
        {
            Scan = scan;
        }

        public GraphicsScan Scan { get; private set; }
    }
}
