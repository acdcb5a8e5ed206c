namespace TopDown.Interfaces
{
    public interface IFragmentGenerativeModel
    {
        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        double Center { get; }
        /// <summary>
        /// Gets the half-width of the distribution
        /// For symmetric distributions, this is the same as the standard deviation.
        /// </summary>
        /// <value>The width.</value>
        double HalfOfWidth { get; }

        /// <summary>
        /// The area under the distribution, for use in normalizing heights.
        /// </summary>
        double GetArea();

        /// <summary>
        /// The deltaMass is the offset from Center.
        /// </summary>
        double GetHeightAtDeltaMass(double deltaMass);
    }
}
