/*
 * Collects the grid segments that AxisBase.DrawGridLines produces, keeping ordinary lines apart
 * from the enhanced lines drawn at a zero tick value. Each list is then drawn in one batch through
 * the renderer with its own pen. Both lists are cleared afterwards, so every call draws only its
 * own lines.
 */
using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
  public class AxisGridLinePlotter
  {
    #region Fields
    private readonly List<PlotLine> _lines = new List<PlotLine>();

    private readonly List<PlotLine> _enhancedLines = new List<PlotLine>();

    private readonly IPlotRender _draw;

    private readonly PlotPen _pen;

    /// <summary>
    /// Optional. It is passed to the renderer only when at least one enhanced line was collected.
    /// </summary>
    private readonly PlotPen _enhancePen;
    #endregion

    #region Constructors

    public AxisGridLinePlotter(IPlotRender render, PlotPen pen, PlotPen enhancePen = null)
    {
      _draw = render;
      _pen = pen;
      _enhancePen = enhancePen;
    }
    #endregion

    #region Methods

    #region public Methods
    public void DrawGridLines(AxisBase axisX, AxisBase axisY, bool horizontal, bool vertical, bool sparse,
                              bool enhanceZeroGrid = true)
    {
      // The two private adders serve as the line callbacks, so nothing is drawn during the axis
      // walk.
      AxisBase.DrawGridLines(axisX, axisY, DrawLine, DrawEnhancedLine, horizontal, vertical, sparse, enhanceZeroGrid);
      FlushLines();
    }

    #endregion

    #region private Methods

    private void DrawLine(double x1, double y1, double x2, double y2)
    {
      _lines.Add(new PlotLine(x1, y1, x2, y2));
    }

    private void DrawEnhancedLine(double x1, double y1, double x2, double y2)
    {
      _enhancedLines.Add(new PlotLine(x1, y1, x2, y2));
    }

    /// <summary>
    /// Renders the collected lines and then clears the lists for the next call.
    /// </summary>
    private void FlushLines()
    {
      // The ordinary batch is sent even when it is empty. The enhanced batch is sent only when it
      // has lines.
      _draw.DrawLines(_pen, _lines.ToArray());
      if (_enhancedLines.Count > 0)
      {
        _draw.DrawLines(_enhancePen, _enhancedLines.ToArray());
      }
      _lines.Clear();
      _enhancedLines.Clear();
    }
    #endregion
    #endregion


  }
}
