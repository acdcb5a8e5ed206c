using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.SpectralProcessing;

/// <summary>
/// Splits profile signal into runs that rise and then fall, and fits a parabola through the apex
/// and its two neighbours of each run to get the centroid m/z, its height and the resolution
/// (m/z over the full width at half maximum).
/// </summary>
public class Centroider : ICentroider
{
	#region Public Methods

	public ICentroidSpectrum CalculateCentroidData(IProfileSpectrum profileSpectrum, ITolerance mzTolerance = null)
	{
		var mz = profileSpectrum.GetMz();
		var intensity = profileSpectrum.GetIntensity();

		var centroidMz = new List<double>();
		var centroidIntensity = new List<double>();
		var resolution = new List<double>();

		foreach (var (start, end) in GroupPeaks(mz, intensity, mzTolerance))
		{
			var (peakMz, peakIntensity, peakResolution) = Centroid(mz, intensity, start, end);
			centroidMz.Add(peakMz);
			centroidIntensity.Add(peakIntensity);
			resolution.Add(peakResolution);
		}

		return new CentroidSpectrum(centroidMz.ToArray(), centroidIntensity.ToArray(), resolution.ToArray(),
			profileSpectrum.ScanRangeLow, profileSpectrum.ScanRangeHigh, profileSpectrum.SampledNoise);
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Zero points are skipped; a run climbs while the next point is higher and then descends while
	/// it is not higher and not zero. A valley point between two runs of three or more points ends
	/// the first run and starts the next.
	/// </summary>
	private static List<(int Start, int End)> GroupPeaks(double[] mz, double[] intensity, ITolerance tolerance)
	{
		var groups = new List<(int, int)>();
		if (mz.Length == 1)
		{
			groups.Add((0, 0));
			return groups;
		}

		var index = 0;
		while (index < mz.Length)
		{
			var start = index;
			if (intensity[index] == 0)
			{
				index++;
				continue;
			}

			index++;
			while (index < mz.Length && intensity[index - 1] < intensity[index] && WithinTolerance(tolerance, mz[index - 1], mz[index]))
				index++;
			while (index < mz.Length && intensity[index - 1] >= intensity[index] && intensity[index] != 0 && WithinTolerance(tolerance, mz[index - 1], mz[index]))
				index++;

			groups.Add((start, index - 1));

			if (index < mz.Length && intensity[index] != 0 && index - start >= 3)
				index--;
		}

		return groups;
	}

	private static bool WithinTolerance(ITolerance tolerance, double mzLow, double mzHigh)
	{
		return tolerance == null || tolerance.IsWithinTolerance(mzLow, mzHigh) == 0;
	}

	/// <summary>
	/// One or two points give the highest point and no resolution. A run without an inner apex
	/// (only rising or only falling) uses its higher end, with a zero point one spacing outside.
	/// </summary>
	private static (double Mz, double Intensity, double Resolution) Centroid(double[] mz, double[] intensity, int start, int end)
	{
		if (start == end)
			return (mz[start], intensity[start], 0);

		if (start == end - 1)
		{
			var highest = intensity[start] < intensity[end] ? end : start;
			return (mz[highest], intensity[highest], 0);
		}

		double mzLow = 0, mzMid = 0, mzHigh = 0, intensityLow = 0, intensityMid = 0, intensityHigh = 0;
		var found = false;
		for (var i = start; i <= end - 2; i++)
		{
			if (intensity[i] < intensity[i + 1] && intensity[i + 1] > intensity[i + 2])
			{
				(mzLow, mzMid, mzHigh) = (mz[i], mz[i + 1], mz[i + 2]);
				(intensityLow, intensityMid, intensityHigh) = (intensity[i], intensity[i + 1], intensity[i + 2]);
				found = true;
				break;
			}
		}

		if (!found)
		{
			if (intensity[start] > intensity[end])
			{
				mzMid = mz[start];
				mzHigh = mz[start + 1];
				mzLow = start - 1 < 0 ? 2 * mzMid - mzHigh : mz[start - 1];
				(intensityLow, intensityMid, intensityHigh) = (0, intensity[start], intensity[start + 1]);
			}
			else
			{
				mzLow = mz[end - 1];
				mzMid = mz[end];
				mzHigh = end + 1 >= mz.Length ? 2 * mzMid - mzLow : mz[end + 1];
				(intensityLow, intensityMid, intensityHigh) = (intensity[end - 1], intensity[end], 0);
			}
		}

		var (a, b, c) = MathUtility.FitQuadraticToThreePoints(mzLow, mzMid, mzHigh, intensityLow, intensityMid, intensityHigh);
		var xPeak = -b / (2.0 * a);
		var yPeak = xPeak * b / 2.0 + c;
		if (yPeak < 0)
			throw new Exception($"Negative value calculated in centroiding! m/zs used: {mzLow}, {mzMid}, {mzHigh}. Intensities used: {intensityLow}, {intensityMid}, {intensityHigh}.");

		return (xPeak, yPeak, Resolution(mz, intensity, start, end, xPeak, yPeak / 2.0));
	}

	/// <summary>
	/// The half-height crossings are interpolated on each side; past either end of the run a zero
	/// point one spacing outside is used.
	/// </summary>
	private static double Resolution(double[] mz, double[] intensity, int start, int end, double xPeak, double halfHeight)
	{
		var i = start;
		while (i <= end && intensity[i] < halfHeight)
			i++;
		if (i > end)
			return 0;

		var leftX = i > 0
			? MathUtility.LinearInterpolationToFindX(halfHeight, mz[i - 1], intensity[i - 1], mz[i], intensity[i])
			: MathUtility.LinearInterpolationToFindX(halfHeight, mz[start] - (mz[start + 1] - mz[start]), 0, mz[start], intensity[start]);

		// A left crossing at the last point has no point after it, so the zero point is used there too.
		var rightX = i == end ? MathUtility.LinearInterpolationToFindX(halfHeight, mz[end], intensity[end], mz[end] + (mz[end] - mz[end - 1]), 0) : 0.0;
		for (i++; i <= end; i++)
		{
			if (intensity[i] <= halfHeight)
			{
				rightX = MathUtility.LinearInterpolationToFindX(halfHeight, mz[i - 1], intensity[i - 1], mz[i], intensity[i]);
				break;
			}

			if (i >= end)
			{
				rightX = MathUtility.LinearInterpolationToFindX(halfHeight, mz[i], intensity[i], mz[i] + (mz[i] - mz[i - 1]), 0);
				break;
			}
		}

		return xPeak / (rightX - leftX);
	}

	#endregion
}
