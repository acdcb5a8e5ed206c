using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The drawing settings of a trace of symbols.
    /// </summary>
    public interface ISymbolTrace
    {
        ISymbol SymbolToDraw { get; set; }

        Color SymbolColor { get; set; }

        Color FillColor { get; set; }

        double SizeInInches { get; set; }
    }
}
