namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base class for data sources that provide the scans and precursor
    /// information needed to build an ion map.
    /// </summary>
    public abstract class IonMapDataSourceBase : MapDataSourceBase
    {
        /// <summary>
        /// Reads and writes the FilteredData of the base class directly.
        /// </summary>
        public bool IsDataFiltered
        {
            get { return FilteredData; }
            set { FilteredData = value; }
        }

        /// <summary>
        /// flag if this is the same data as the last file, so if we get a request to parse the
        /// file again we can ignore it, as it was already parsed
        /// </summary>
        public bool Same { get; set; }

        /// <summary>
        /// The last spectrum index is included; CalculateMassLimitsForFile loops up to and
        /// including it.
        /// </summary>
        public int LastSpectrum { get; protected set; }

        public abstract PrecursorMasses GetPrecursorMasses(GraphicsScan scanIndex);
    }
}
