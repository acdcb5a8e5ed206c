using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// One scan as the plots draw it: its readings (position, intensity) in one or more segments,
    /// its mass limits, start time and base peak.
    /// </summary>
    public class GraphicsScan
    {
        private PeaksPointArray[] _readings;
        private int[] _readingCounts;

        public GraphicsScan()
            : this(1)
        {
        }

        public GraphicsScan(int segments)
        {
            Segments = segments;
        }

        /// <summary>Number of segments; setting it starts every segment empty.</summary>
        public int Segments
        {
            get { return _readings.Length; }
            set
            {
                int count = Math.Max(1, value);
                _readings = new PeaksPointArray[count];
                _readingCounts = new int[count];
                for (int i = 0; i < count; i++)
                {
                    _readings[i] = new PeaksPointArray();
                }
            }
        }

        public double StartTime { get; set; }

        public double LowMass { get; set; }

        public double HighMass { get; set; }

        public bool IsCentroid { get; set; }

        /// <summary>The highest intensity of the scan; raised by SetReadings to the largest reading.</summary>
        public double BasePeakIntensity { get; set; }

        public PeaksPointArray GetReadings(int segment)
        {
            return _readings[segment];
        }

        public int GetNumberOfReadings(int segment)
        {
            return _readingCounts[segment];
        }

        /// <summary>Stores the first count readings of the segment.</summary>
        public void SetReadings(PeaksPointArray readings, int count, int segment)
        {
            _readings[segment] = readings ?? new PeaksPointArray();
            _readingCounts[segment] = Math.Min(count, _readings[segment].Length);
            for (int i = 0; i < _readingCounts[segment]; i++)
            {
                if (_readings[segment][i].Intensity > BasePeakIntensity)
                {
                    BasePeakIntensity = _readings[segment][i].Intensity;
                }
            }
        }
    }
}
