namespace TopDown.KernelDensityEstimation.Kernels
{
    /// <summary>
    /// A kernel density estimation object.
    /// </summary>
    public interface IKernel
    {
        /// <summary>
        /// Get the center of the bell curve. 
        /// </summary>
        double Center { get; }

        /// <summary>
        /// Get the density at X.
        /// </summary>
        double Density(double x, double intensity = 1);        

        /// <summary>
        /// Get the limit outside of which we should disregard data.
        /// </summary>
        double GetCutoff(double sigma);

        /// <summary>
        /// Get the upper limit outside of which we should disregard data.
        /// </summary>
        double GetUpperBound(double sigma);

        /// <summary>
        /// Get the lower limit outside of which we should disregard data.
        /// </summary>
        double GetLowerBound(double sigma);
    }
}
