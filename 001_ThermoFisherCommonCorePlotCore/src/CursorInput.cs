using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The cursor regions of a plot, searched by pixel.
    /// </summary>
    public class CursorInput
    {
        private readonly List<CursorRegion> _regions = new List<CursorRegion>();

        public IList<CursorRegion> Regions => _regions.AsReadOnly();

        public void Add(CursorRegion region)
        {
            if (region != null)
            {
                _regions.Add(region);
            }
        }
    }
}
