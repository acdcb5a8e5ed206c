/*
 * Extends a filter precursor with the charge, isolation window offsets and monoisotopic m/z
 * recorded for an actual scan.
 */
namespace TopDown.SpectralProcessing;

public interface IScanPrecursor : IScanFilterPrecursor
{
	#region Instance Properties

	public int Charge { get; }

	public double IsolationWindowLowerOffset { get; }

	public double IsolationWindowUpperOffset { get; }

	public double MonoisotopicMz { get; }

	#endregion
}
