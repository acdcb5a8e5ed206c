using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A pen a renderer has prepared for repeated use (see IPlotRender.CreatePen).
    /// </summary>
    public interface IRenderPen : IPlotPen, IDisposable
    {
    }
}
