using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Makes the legend of a category plot: an optional title row and one row per series with
    /// its name in the series colour.
    /// </summary>
    public class CategoryLegend
    {
        public CategoryLegend()
        {
            LegendWidth = 10;
        }

        /// <summary>Width of the legend in characters.</summary>
        public int LegendWidth { get; set; }

        public TextBlock CreateCategoryPlotLegend(DataSeries[] dataSeries, string title, Color textColor)
        {
            int rows = (dataSeries == null ? 0 : dataSeries.Length) + (string.IsNullOrEmpty(title) ? 0 : 1);
            TextBlock legend = new TextBlock(LegendWidth, Math.Max(1, rows), null);
            int row = 0;
            if (!string.IsNullOrEmpty(title))
            {
                legend.Add(title, TextBlock.Centred, row++, textColor, true);
            }

            if (dataSeries != null)
            {
                for (int i = 0; i < dataSeries.Length; i++)
                {
                    DataSeries series = dataSeries[i];
                    string name = string.IsNullOrEmpty(series.Name) ? "Series " + (i + 1) : series.Name;
                    Color color = series.Symbol != Symbol.SymbolType.None ? series.SymbolColor : series.LineColor;
                    legend.Add(name, 0.5, row++, color, false);
                }
            }

            return legend;
        }
    }
}
