// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Builds the segmented list of scan events a device writer is prepared with.</summary>
    public class ScanEventsBuilder : IScanEvents
    {
        private readonly List<IScanEvent[]> _segments = new List<IScanEvent[]>();

        public void AddSegment(IScanEvent[] events)
        {
            _segments.Add(events == null ? new IScanEvent[0] : events.ToArray());
        }

        public int ScanEventSegments { get { return _segments.Count; } }

        public int GetEventCount(int segment)
        {
            return _segments[segment].Length;
        }

        public IScanEvent GetEvent(int segment, int eventNumber)
        {
            return _segments[segment][eventNumber];
        }
    }
}
