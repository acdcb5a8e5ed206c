/*
 * Holds parallel m/z and intensity arrays with a Midas instance; Length is taken from the m/z
 * array alone.
 */
namespace TopDown.Cadmium
{
    public class MzSpectrum
    {
        private Midas _midas;

        public MzSpectrum(double[] mz, double[] intensity, Midas midas)
        {
            _midas = midas;
            this.Mz = mz;
            this.Intensity = intensity;
        }

        public double[] Mz { get; private set; }

        public double[] Intensity { get; private set; }

        public int Length { get => Mz.Length; }
    }
}
