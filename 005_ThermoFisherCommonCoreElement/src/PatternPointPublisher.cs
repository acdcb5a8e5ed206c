/*
 * Turns each published peak into a pattern point with mass massToDate plus the entry's mass and
 * abundance probabilitySpace times the entry's abundance. PublishBegin restarts the list.
 */
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Collects the published peaks as pattern points (mass, abundance), unsorted.
    /// </summary>
    internal class PatternPointPublisher : IDistributionPublisher
    {
        private List<PatternPoint> _points = new List<PatternPoint>();

        public bool CountRequired => true;

        public PatternPoint[] Results => _points.ToArray();

        public long Ions => _points.Count;

        public void PublishBegin(ElementList list, long count)
        {
            // The count is clamped to 0..int.MaxValue so that a long count cannot overflow the int
            // capacity.
            _points = new List<PatternPoint>((int)System.Math.Max(0, System.Math.Min(count, int.MaxValue)));
        }

        public bool PublishIsotope(ElementList current, double probabilitySpace, double massToDate, double limit)
        {
            double[] abundances = current._abundances;
            double[] masses = current._masses;
            bool none = true;
            for (int i = current._tableElementsAllocated - 1; i >= 0; i--)
            {
                // Entries are read from the end, and the first one at or below limit ends the
                // loop.
                if (abundances[i] <= limit)
                {
                    break;
                }
                _points.Add(new PatternPoint { Mass = massToDate + masses[i], Abundance = probabilitySpace * abundances[i] });
                none = false;
            }
            return none;
        }

        public void PublishEnd()
        {
        }
    }
}
