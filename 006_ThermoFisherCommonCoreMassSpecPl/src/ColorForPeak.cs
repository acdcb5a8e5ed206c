using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Colours the points of a trace by the detected peaks they fall in (see PeakColorTable).
    /// </summary>
    internal class ColorForPeak : IPeakPen
    {
        private readonly PeakColorTable _table;
        private readonly IXYData _data;

        public ColorForPeak(PeakColorTable table, IXYData data)
        {
            _table = table;
            _data = data;
        }

        public Pen PenFor(int index)
        {
            return _table.GetPen(_data.X(index));
        }

        public void Dispose()
        {
            _table.Dispose();
        }
    }
}
