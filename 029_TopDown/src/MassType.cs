namespace TopDown
{
	/// <summary>
	/// Mass types for reporting.
	/// </summary>
	public enum MassType
	{
		/// <summary>
		/// Selects which mass an IDualMass returns.
		/// </summary>
		Monoisotopic,
		Average
	}
}
