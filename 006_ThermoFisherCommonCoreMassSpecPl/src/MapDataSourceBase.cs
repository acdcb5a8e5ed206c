namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of the sources a map plot reads: the scans (numbered from FirstSpectrum), their
    /// mass limits and times, and the scan filter.
    /// </summary>
    public abstract class MapDataSourceBase
    {
        /// <summary>Lowest mass of the data.</summary>
        public double LowMass { get; set; }

        /// <summary>Highest mass of the data.</summary>
        public double HighMass { get; set; }

        /// <summary>Number of scans, from FirstSpectrum on.</summary>
        public int Scans { get; set; }

        /// <summary>Number of the first scan.</summary>
        public int FirstSpectrum { get; set; }

        /// <summary>Scans are tested with PassesFilter (else every scan is used).</summary>
        public bool FilteredData { get; set; }

        /// <summary>Mass spectrometer data (else PDA: the band width comes from the spacing of the first scan).</summary>
        public bool MassSpecData { get; set; }

        /// <summary>Width in mass of each band of the map for mass spectrometer data.</summary>
        public double Bandwidth { get; set; }

        /// <summary>Start time of the scan.</summary>
        public abstract double StartTime(int scan);

        /// <summary>The header of the scan (times, limits, base peak).</summary>
        public abstract GraphicsScan GetIndex(int scan);

        /// <summary>The scan with its readings.</summary>
        public abstract GraphicsScan GetScan(int scan);

        /// <summary>Whether the scan passes the source's filter.</summary>
        public abstract bool PassesFilter(int scan);
    }
}
