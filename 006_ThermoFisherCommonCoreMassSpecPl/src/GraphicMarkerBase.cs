/*
 * Abstract base for plot markers that stores a marker's start and end intensity and position plus
 * its symbol, trace, id and group, and leaves drawing and hit testing to subclasses.
 */
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
  public abstract class GraphicMarkerBase
  {
    public double StartIntensity { get; set; }
    public double EndIntensity { get; set; }
    public double StartPosition { get; set; }
    public double EndPosition { get; set; }
    public ISymbol SymbolAtMarkerEnds { get; set; }
    public int TraceMarkerDrawnOn { get; set; }
    public int IdValue { get; set; }
    public string GroupName { get; set; }

    public bool SameLocation(GraphicMarkerBase marker)
    {
      // Uses exact double equality on the four coordinates only, so symbol, trace, id and group do
      // not affect the result.
      return StartIntensity == marker.StartIntensity && EndIntensity == marker.EndIntensity &&
             StartPosition == marker.StartPosition && EndPosition == marker.EndPosition;
    }
    

    public abstract void DrawMarker(Graphics graphics, bool behind, DataScaler xScaler, DataScaler yScaler, Amplify amplify, int traceMarkerDrawnOn);
    public abstract bool HitTest(Graphics graphics, int x, int y, Amplify amplify, CursorRegion region, int traceId);
  }
}
