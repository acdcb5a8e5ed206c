namespace ThermoFisher.ProteinDeconvolution.Access
{
    /// <summary>
    /// One charge-state peak of a ReSpect component, for grouping peaks of all components by m/z:
    /// its m/z, the component's index and the charge state's index within that component.
    /// </summary>
    internal class MzPeakInfo
    {
        internal double mz;
        internal int iComponent;
        internal int jPeak;
    }
}
