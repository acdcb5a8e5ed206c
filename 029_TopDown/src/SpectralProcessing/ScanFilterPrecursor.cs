/*
 * Holds the precursor settings a scan filter matches on: fragmentation method, target m/z, and
 * optional collision energy and reaction time. It is built either from explicit values or from an
 * observed scan precursor, and in that case it reads only those four values from it.
 */
namespace TopDown.SpectralProcessing;

public class ScanFilterPrecursor : IScanFilterPrecursor
{
    public ScanFilterPrecursor(
        string fragmentationMethodId,
        double targetMz,
        double? collisionEnergy = null,
        double? reactionTime = null
    )
    {
        this.CollisionEnergy = collisionEnergy;
        this.FragmentationMethodId = fragmentationMethodId;
        this.TargetMz = targetMz;
        this.ReactionTime = reactionTime;
    }

    public ScanFilterPrecursor(IScanPrecursor observedPrecursor)
    {
        this.CollisionEnergy = observedPrecursor.CollisionEnergy;
        this.FragmentationMethodId = observedPrecursor.FragmentationMethodId;
        this.TargetMz = observedPrecursor.TargetMz;
        this.ReactionTime = observedPrecursor.ReactionTime;
    }

    public double? CollisionEnergy { get; set; }

    public string FragmentationMethodId { get; set; }

    /// <summary>
    /// Target m/z has no setter, so it is fixed at construction while the other three values can
    /// change.
    /// </summary>
    public double TargetMz { get; }

    public double? ReactionTime { get; set; }
}
