using System.Collections.Generic;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.InstrumentData;
using TopDown.SpectralProcessing;
using TopDown.Interfaces;

namespace TopDown.Viewer.Shared.Providers
{
    /// <summary>
    /// Interface for a data provider for read-only user interaction.
    /// </summary>
    public interface IReadOnlyDataSetProvider
    {
        /// <summary>
        /// Gets the application-specific information.
        /// </summary>
        IExtendedInformationProvider CoreInformationProvider { get; }

        /// <summary>
        /// Gets whether the data set has false-discovery rate estimates.
        /// </summary>
        bool HasFalseDiscoveryEstimates();

        /// <summary>
        /// Gets the summary results information.
        /// </summary>
        /// <param name="dataFileIds">The IDs of the data file we are targetting.</param>
        /// <param name="resultSetIds">The IDs of the results sets to which to limit the return.</param>
        /// <param name="scoreTypes">The search score types to store.</param>
        /// <param name="falseDiscoveryRateCutoff">The maximum level at which to include hits.</param>
        /// <returns>Summary of results for these files and score types.</returns>
        SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, IList<int> resultSetIds, IList<IScoreType> scoreTypes, double falseDiscoveryRateCutoff);

        /// <summary>
        /// Gets the summary results information.
        /// </summary>
        /// <param name="dataFileIds">The IDs of the data file we are targetting.</param>
        /// <param name="resultSetIds">The result sets to use in the search.</param>
        /// <param name="scoreTypeIdForSort">The search score to sort the output by.</param>
        /// <returns>Summary of results for these files and score types.</returns>
        SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, IList<int> resultSetIds, int scoreTypeIdForSort);

        /// <summary>
        /// Get a search that has isoform information.
        /// </summary>
        /// <param name="proteinEntryId">The protein entry ID to search against.</param>
        /// <param name="dataFileIds">Files to target in the search.</param>
        /// <param name="resultSetIds">Result types to search over.</param>
        /// <param name="scoreTypes">Search scores to search over.</param>
        /// <param name="falseDiscoveryRateCutoff">Filter for the search.</param>
        /// <param name="hasFalseDiscoveryEstimates">Filter for the search.</param>
        /// <returns>Search result pairs.</returns>
        IEnumerable<IsoformResultInfo> GetIsoformResultSummary(
            int proteinEntryId,
            ICollection<int> dataFileIds,
            IList<int> resultSetIds,
            IList<IScoreType> scoreTypes,
            double falseDiscoveryRateCutoff,
            bool hasFalseDiscoveryEstimates);

        /// <summary>
        /// Get a search that has the result information.
        /// </summary>
        /// <param name="isoformId">The transcript ID to search against.</param>
        /// <param name="dataFileIds">Files to target in the search.</param>
        /// <param name="resultSetIds">Result types to search over.</param>
        /// <param name="falseDiscoveryRateCutoff">Filter for the search.</param>
        /// <param name="hasFalseDiscoveryEstimates">Filter for the search.</param>
        /// <returns>Search result pairs.</returns>
        IEnumerable<ProteoformResultInfo> GetProteoformResultSummary(
            int isoformId,
            ICollection<int> dataFileIds,
            IList<int> resultSetIds,
            double falseDiscoveryRateCutoff,
            bool hasFalseDiscoveryEstimates);

        /// <summary>
        /// Get a search that has proteoform information.
        /// </summary>
        /// <param name="proteoformId">The transcript ID to search against.</param>
        /// <param name="dataFileIds">Files to target in the search.</param>
        /// <param name="resultSetIds">Result types to search over.</param>
        /// <param name="scoreTypes">Search scores to search over.</param>
        /// <param name="falseDiscoveryRateCutoff">Filter for the search.</param>
        /// <returns>Search result pairs.</returns>
        IEnumerable<ProteoformMinimalInfo> GetProteoformSummaries(
            int proteoformId,
            ICollection<int> dataFileIds,
            IList<int> resultSetIds,
            IList<IScoreType> scoreTypes,
            double falseDiscoveryRateCutoff);

        /// <summary>
        /// Wildcard search for all gene matches to the search string.
        /// </summary>
        /// <param name="dataFileIds">Filter of data files to target.</param>
        /// <param name="resultSetIds">Result types to search over.</param>
        /// <param name="scoreTypes">Scores to save with the output.</param>
        /// <param name="falseDiscoveryRateCutoff">Filter for the search.</param>
        /// <returns>A list of gene matches from the search.</returns>
        IList<ProteoformCentricInfo> GetAllProteoforms(
            ICollection<int> dataFileIds,
            ICollection<int> resultSetIds,
            IList<IScoreType> scoreTypes,
            double falseDiscoveryRateCutoff);

        /// <summary>
        /// Retrieve a search result for use in construction of an "experimenter." 
        /// </summary>
        /// <param name="hitId">Unique ID of the search result to get.</param>
        /// <returns>Search result information from the database.</returns>
        ProteoformResultInfo GetProteoformResult(int hitId);

        /// <summary>
        /// Run an arbitrary SQL command and get the result.
        /// </summary>
        /// <param name="rawSqlQuery">SQL query.</param>
        /// <returns>Results of SQL query.</returns>
        IList<IList<object>> RunRawSQL(string rawSqlQuery);

        /// <summary>
        /// Run an arbitrary SQL command and get a single scalar result.
        /// </summary>
        /// <param name="rawSqlQuery">SQL query.</param>
        /// <returns>Results of SQL query.</returns>
        object RunRawSQLSingleResult(string rawSqlQuery);

        /// <summary>
        /// Gets spectra grouped by precursor charge state for a single search result.
        /// </summary>
        /// <param name="hitId">Unique ID of the measurement to retrieve spectra to view.</param>
        /// <returns>Search result information from the database.</returns>
        IEnumerable<ISpectrumSummary> GetSpectra(int hitId);

        /// <summary>
        /// Get individual spectrum information by unique ID.
        /// </summary>
        /// <param name="spectrumId">Unique ID of the spectrum to retrieve.</param>
        /// <returns>Retrieved spectrum information.</returns>
        Spectrum GetSpectrum(int spectrumId);

        /// <summary>
        /// Get results grouped by the aggregation level and search.
        /// </summary>
        /// <param name="aggregationLevel">Level at which to aggregate the results.</param>
        /// <param name="searchId">ID of the search for which to get results.</param>
        /// <param name="fdrCutoff">The maximum level at which to include hits.</param>
        /// <returns>Grouped results when the IDs are unspecified.</returns>
        IEnumerable<GenericResultInfo> GetGenericResults(AggregationLevel aggregationLevel, int searchId, double fdrCutoff);

        /// <summary>
        /// Retrieve the false-discovery rate estimates for a specific search and aggregation level.
        /// </summary>
        /// <param name="aggregationLevel">Level at which to aggregate hits.</param>
        /// <param name="searchId">The search set the false-discovery rates are associated with.</param>
        /// <returns>The false-discovery rate estimate data structure, which tells which results should be included if a higher false-discovery rate estimate is desired.</returns>
        FalseDiscoveryRateData GetFalseDiscoveryRateData(AggregationLevel aggregationLevel, int searchId);

        /// <summary>
        /// Returns a list of the data sets available for an analysis. In the CLR viewer, this presents the known locations. In the network viewer, it returns the available options.
        /// </summary>
        /// <returns>The list of available parameter sets.</returns>
        IList<IResultSetSummary> GetResultSets();

        /// <summary>
        /// Returns a list of the data files available for visualization.
        /// </summary>
        /// <returns>The list of the data files in the data set.</returns>
        IList<IDataFileSummary> GetDataFileSummaries();

        /// <summary>
        /// Returns the known experiment categories so that they can be presented to the user.
        /// </summary>
        /// <returns>The list of available experiment categories.</returns>
        IEnumerable<ProjectCategory> GetProjectCategories();

        /// <summary>
        /// Returns a a list of the parameters used in the search.
        /// </summary>
        /// <returns>A list of parameter types and the values.</returns>
        IEnumerable<IResultParameter> GetResultParameters();

        /// <summary>
        /// Saves measurement summary information for the data files to the underlying data source.
        /// </summary>
        /// <param name="dataFiles">List of the data files that should be updated in the underlying data source.</param>
        void SaveDataFiles(IEnumerable<DataFile> dataFiles);
    }
}
