using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// One series of a category plot: a value per category and how the series is drawn.
    /// </summary>
    public class DataSeries
    {
        public DataSeries()
        {
            DataValues = new double[0];
            LineColor = Color.Black;
            LineStyle = DashStyle.Solid;
            LineThickness = 1;
            Symbol = MassSpecPlot.Symbol.SymbolType.None;
            SymbolColor = Color.Black;
            SymbolSize = 0.1;
            Name = string.Empty;
        }

        public string Name { get; set; }

        public double[] DataValues { get; set; }

        public Color LineColor { get; set; }

        public DashStyle LineStyle { get; set; }

        public int LineThickness { get; set; }

        public Symbol.SymbolType Symbol { get; set; }

        public Color SymbolColor { get; set; }

        public bool SymbolFilled { get; set; }

        /// <summary>Symbol size in inches.</summary>
        public double SymbolSize { get; set; }
    }
}
