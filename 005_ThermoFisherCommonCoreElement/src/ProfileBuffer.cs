namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A pair of equally long arrays for profile or bin data: masses and intensities.
    /// </summary>
    internal class ProfileBuffer
    {
        public ProfileBuffer(int length)
        {
            MassArray = new double[length];
            IntensityArray = new double[length];
        }

        public double[] MassArray { get; }

        public double[] IntensityArray { get; }

        public int Length => MassArray.Length;
    }
}
