/*
 * Tells whether spectrum data is raw profile points or centroided peaks.
 */
namespace TopDown
{
	public enum PeakDataType
	{
		Profile,
		Centroid
	}
}
