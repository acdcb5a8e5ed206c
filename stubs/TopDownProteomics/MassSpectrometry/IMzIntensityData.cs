// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Parallel m/z and intensity arrays of Length points, sorted by m/z.</summary>
    public interface IMzIntensityData
    {
        int Length { get; }
        double FirstMz { get; }
        double LastMz { get; }
        double[] GetMz();
        double[] GetIntensity();
    }
}
