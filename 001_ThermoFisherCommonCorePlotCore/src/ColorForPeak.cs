using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The pens of the points of a trace from its bio peak colour table.
    /// </summary>
    public class ColorForPeak : IPeakPen
    {
        private readonly PeakColorTable _table;
        private readonly IXYData _data;

        public ColorForPeak(PeakColorTable table, IXYData data)
        {
            _table = table;
            _data = data;
        }

        public IPlotPen PenForPoint(int index)
        {
            return _table == null || _data == null || index < 0 || index >= _data.Length ? null : _table.PenAt(_data.X(index));
        }
    }
}
