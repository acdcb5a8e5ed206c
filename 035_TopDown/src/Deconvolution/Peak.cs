namespace TopDown.Deconvolution
{
    /// <summary>
    /// One centroided peak: position and height, with the noise, baseline, resolution and fit
    /// score found for it and how many profile points were merged into it.
    /// </summary>
    public class Peak : IPeak
    {
        public Peak(double mz, double intensity, double noise = 0, double baseline = 0, double resolution = 0,
            double score = 0, int numPointsMerged = 1)
        {
            Mz = mz;
            Intensity = intensity;
            Noise = noise;
            Baseline = baseline;
            Resolution = resolution;
            Score = score;
            NumPointsMerged = numPointsMerged;
        }

        public double Mz { get; }
        public double Intensity { get; }
        public double Baseline { get; }
        public double Noise { get; }
        public int NumPointsMerged { get; }
        public double Resolution { get; }
        public double Score { get; }
    }
}
