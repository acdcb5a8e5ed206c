namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Receives the peaks of a distribution as they are made. PublishIsotope gets the last
    /// element of the list with the probability and mass of the other elements' choice; it
    /// publishes the last element's entries above limit and returns true when there were none.
    /// </summary>
    internal interface IDistributionPublisher
    {
        /// <summary>
        /// Whether PublishBegin needs the exact number of peaks (which costs a counting pass).
        /// </summary>
        bool CountRequired { get; }

        void PublishBegin(ElementList list, long count);

        bool PublishIsotope(ElementList current, double probabilitySpace, double massToDate, double limit);

        void PublishEnd();
    }
}
