namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Creates a new progress event
    /// </summary>
    /// <param name="source">The event source</param>
    /// <param name="eventArgument">The event arguments</param>
    public delegate void UpdateProgressEventHandler(
        object source,
        PercentEventArgs eventArgument);

    /// <summary>
    /// Creates a new label event
    /// </summary>
    /// <param name="source">The event source</param>
    /// <param name="eventArgument">The event arguments</param>
    public delegate void UpdateLabelEventHandler(
        object source,
        LabelEventArgs eventArgument);
}
