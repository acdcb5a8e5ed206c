namespace ThermoFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// Results of a hit test.
	/// </summary>
	public class CalibrationCurveHitTestResult
	{
		/// <summary>
		/// Indicates whether there was a hit or not.
		/// </summary>
		public bool Hit { get; set; }

		/// <summary>
		/// The amount.
		/// </summary>
		public double Amount { get; set; }

		/// <summary>
		/// The response.
		/// </summary>
		public double Response { get; set; }

		/// <summary>
		/// The key.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Peak Key: The calibration key.
		/// </summary>
		public string PeakKey { get; set; }
	}
}
