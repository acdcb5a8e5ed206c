namespace TopDown
{
    /// <summary>
    /// A matching window, either absolute (Da) or relative (ppm) to the mass being matched.
    /// </summary>
    public interface ITolerance
    {
        double Value { get; }

        MassUnit Unit { get; }

        /// <summary>
        /// Half-width of the window in Da at the given mass.
        /// </summary>
        double GetTolerance(double mass);

        /// <summary>
        /// 0 when the first mass lies within the window around the second, a negative value when it
        /// lies below it and a positive value when it lies above it.
        /// </summary>
        int IsWithinTolerance(double mass, double referenceMass);

        /// <summary>
        /// The window of theoretical masses that would match the observed mass.
        /// </summary>
        Range MassRangeFromObservedMass(double observedMass);

        /// <summary>
        /// The window of observed masses that would match some theoretical mass in the range.
        /// </summary>
        Range MassRangeFromTheoreticalRange(Range theoreticalRange);
    }
}
