namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Supplies the bins that published peaks are summed into, and takes them back when done.
    /// </summary>
    internal interface IPatternBinner
    {
        PatternBinner CreateBins(double minMass, double maxMass);

        void EndBinning(PatternBinner patternBinner);
    }
}
