using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Fills a table of apex label candidates: while there is room each offer is stored; when
    /// full, an offer replaces the lowest-priority candidate if it is more intense. A candidate's
    /// priority is its intensity.
    /// </summary>
    internal class ApexLabelTable : IConnectedPlotAutoLabelSupport
    {
        private readonly ApexLabelCandidate[] _table;
        private readonly IXYData _data;

        public ApexLabelTable(ApexLabelCandidate[] table, IXYData data)
        {
            _table = table ?? new ApexLabelCandidate[0];
            _data = data;
        }

        public int Count { get; private set; }

        public void AddCandidate(int index, int x, int y)
        {
            ApexLabelCandidate candidate = new ApexLabelCandidate
            {
                Index = index,
                X = x,
                Y = y,
                Position = _data.X(index),
                Priority = _data.Y(index),
                BasePeak = _data.Y(index)
            };
            if (Count < _table.Length)
            {
                _table[Count++] = candidate;
                return;
            }

            int lowest = -1;
            for (int i = 0; i < _table.Length; i++)
            {
                if (lowest < 0 || _table[i].Priority < _table[lowest].Priority)
                {
                    lowest = i;
                }
            }

            if (lowest >= 0 && _table[lowest].Priority < candidate.Priority)
            {
                _table[lowest] = candidate;
            }
        }
    }
}
