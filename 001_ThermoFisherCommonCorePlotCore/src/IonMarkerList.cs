using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The ion markers of a trace. Each marker in the shown range is drawn as a short tick down
    /// from the top of the plot with its text under it; the text takes its box in ClashBox so
    /// that peak labels keep clear of it.
    /// </summary>
    public class IonMarkerList
    {
        private const int TickLength = 6;

        public List<IonMarker> AllIonMarkerList { get; } = new List<IonMarker>();

        public PlotFont DrawFont { get; set; }

        public ClashBox ClashBox { get; set; }

        public Collision Collision { get; set; }

        public void DrawIonMarker(IPlotRender render, double startRange, double endRange, PlotRectangle region, double massToPixel)
        {
            foreach (var marker in AllIonMarkerList)
            {
                if (marker.Mass < startRange || marker.Mass > endRange)
                {
                    continue;
                }

                var x = (int)((marker.Mass - startRange) * massToPixel) + region.Left;
                render.DrawLine(new PlotPen(marker.Color, 1), new PlotPoint(x, region.Top), new PlotPoint(x, region.Top + TickLength));
                if (string.IsNullOrEmpty(marker.Text) || DrawFont == null)
                {
                    continue;
                }

                var size = render.MeasureStringExact(marker.Text, DrawFont);
                var left = x - (int)(size.Width / 2);
                var top = region.Top + TickLength;
                var right = left + (int)size.Width;
                var bottom = top + (int)size.Height;
                if (ClashBox != null && ClashBox.Test(left, right, top, bottom))
                {
                    continue;
                }

                render.DrawText(marker.Text, DrawFont, new PlotSolidColorBrush(marker.Color), left, top);
                ClashBox?.Add(new ClashBox.Box { Left = left, Right = right, Top = top, Bottom = bottom });
            }
        }
    }
}
