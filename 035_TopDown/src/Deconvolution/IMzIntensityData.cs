/*
 * The base contract for m/z and intensity arrays, their length and m/z bounds.
 */
namespace TopDown.Deconvolution
{
    public interface IMzIntensityData
    {
        double FirstMz { get; }
        double LastMz { get; }
        double[] GetMz();
        double[] GetIntensity();

        int Length { get; }
    }
}
