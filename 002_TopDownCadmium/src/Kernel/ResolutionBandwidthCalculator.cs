/*
 * Converts a reference resolving power into a kernel bandwidth. Resolution falls with the square
 * root of m/z, peak width is m/z × weight / resolution, and the bandwidth is width × 0.1963 ×
 * charge. E.g. resolution 100000 at 400 gives 50000 at m/z 1600, a width of 0.032 and a bandwidth
 * of about 0.00628 at charge 1.
 */
using TopDown.Tools;

namespace TopDown.Cadmium.Kernel;

public class ResolutionBandwidthCalculator: IBandwidthCalculator
{
    private const double NormalKDEBandwithRelationship = 0.1963;
    private double _referenceRes;
    private double _referenceMz;

    private double _weight;

    public ResolutionBandwidthCalculator(double referenceRes, double referenceMz, double weight = 1)
	{
		// Only the weight is range-checked; the reference resolution and m/z are stored as given.
		if(weight <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(weight), "The resolution weight must be > 0.");
        }

		_referenceRes = referenceRes;
		_referenceMz = referenceMz;
		_weight = weight;
	}

	private double GetResolutionAtMz(double mz)
	{
		return _referenceRes * Math.Sqrt(_referenceMz/mz);
	}

	public double GetTheoreticalWidth(double mz)
    {
        return mz * _weight / GetResolutionAtMz(mz);
    }

	public double GetBandwidth(double mz, int charge)
	{
		// Multiplying by charge scales the m/z-domain width to the neutral-mass domain, where mass
		// is about m/z × charge.
		return GetTheoreticalWidth(mz) * NormalKDEBandwithRelationship * charge;
	}
}
