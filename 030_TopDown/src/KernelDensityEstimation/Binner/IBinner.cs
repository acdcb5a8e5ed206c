using TopDown.KernelDensityEstimation.Kernels;

namespace TopDown.KernelDensityEstimation.Binner
{
    /// <summary>
    /// Accumulates kernel densities into bins. GetXValues and GetYValues return parallel arrays,
    /// one entry per bin.
    /// </summary>
    public interface IBinner
    {
        /// <summary>
        /// Add a kernel to the bins.
        /// </summary>
        void BinKernel(IKernel kernel, double intensity = 1.0);

        /// <summary>
        /// Get the set of x values for all bins.
        /// </summary>
        double[] GetXValues();

        /// <summary>
        /// Get the sets of y values for all bins.
        /// </summary>
        double[] GetYValues();
    }
}
