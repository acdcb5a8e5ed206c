namespace TopDown.Interfaces
{
	/// <summary>
	/// Paired m/z and intensity values.
	/// </summary>
	public interface IMzIntensityData
	{
        // Mass / charge (m/z)
        double[] Mz { get; }
        // Relative intensity
        double[] Intensity { get; }

		/// <summary>
		/// Length is the element count of the paired arrays, which have the same length.
		/// </summary>
		int Length { get; }
	}
}
