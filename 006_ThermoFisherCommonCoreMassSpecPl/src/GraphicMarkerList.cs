using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The markers of a plot or trace: added, removed by group name or end symbol, drawn on a
    /// trace and hit-tested.
    /// </summary>
    public class GraphicMarkerList
    {
        private readonly List<GraphicMarkerBase> _markers = new List<GraphicMarkerBase>();

        public GraphicMarkerList()
        {
        }

        /// <summary>A new list holding the same markers (none for a null source).</summary>
        public GraphicMarkerList(GraphicMarkerList source)
        {
            if (source != null)
            {
                _markers.AddRange(source._markers);
            }
        }

        public ReadOnlyCollection<GraphicMarkerBase> MarkerList
        {
            get { return new ReadOnlyCollection<GraphicMarkerBase>(_markers); }
        }

        public void Add(GraphicMarkerBase marker)
        {
            if (marker != null)
            {
                _markers.Add(marker);
            }
        }

        public void Clear()
        {
            _markers.Clear();
        }

        /// <summary>Removes the markers of the named group.</summary>
        public void Remove(string groupName)
        {
            _markers.RemoveAll(delegate(GraphicMarkerBase m) { return m.GroupName == groupName; });
        }

        /// <summary>Removes the markers of the named group drawn on the trace.</summary>
        public void Remove(string groupName, int traceId)
        {
            _markers.RemoveAll(delegate(GraphicMarkerBase m) { return m.GroupName == groupName && m.TraceMarkerDrawnOn == traceId; });
        }

        /// <summary>Removes the markers whose end symbol is of the given type.</summary>
        public void Remove(Symbol.SymbolType symbolType)
        {
            _markers.RemoveAll(delegate(GraphicMarkerBase m) { return m.SymbolAtMarkerEnds != null && m.SymbolAtMarkerEnds.Type == symbolType; });
        }

        public void Draw(Graphics graphics, bool behind, DataScaler xScaler, DataScaler yScaler, Amplify amplify, int traceNumber)
        {
            foreach (GraphicMarkerBase marker in _markers)
            {
                marker.DrawMarker(graphics, behind, xScaler, yScaler, amplify, traceNumber);
            }
        }

        /// <summary>The last-added marker under (x, y), or null.</summary>
        public GraphicMarkerBase HitTest(Graphics graphics, int x, int y, Amplify amplify, CursorRegion region, int traceId)
        {
            for (int i = _markers.Count - 1; i >= 0; i--)
            {
                if (_markers[i].HitTest(graphics, x, y, amplify, region, traceId))
                {
                    return _markers[i];
                }
            }

            return null;
        }

        /// <summary>The largest absolute intensity of the markers (0 when none).</summary>
        public double GetMaximumY()
        {
            return GetMaximumYOverXRange(double.MinValue, double.MaxValue);
        }

        public double GetMaximumYOverXRange(double start, double end)
        {
            double max = 0;
            foreach (GraphicMarkerBase marker in _markers)
            {
                GraphicMarker graphic = marker as GraphicMarker;
                if (graphic != null && graphic.IntensityScale == GraphicMarker.ScaleType.Percent)
                {
                    continue;
                }

                if (Math.Max(marker.StartPosition, marker.EndPosition) >= start && Math.Min(marker.StartPosition, marker.EndPosition) <= end)
                {
                    max = Math.Max(max, Math.Max(marker.StartIntensity, marker.EndIntensity));
                }
            }

            return max;
        }
    }
}
