/*
 * Holds parallel frequency and complex-value arrays. GetMzSpectrum maps each frequency to m/z
 * through the stored Midas, keeps each value's magnitude, and reverses both arrays together so
 * pairs stay aligned.
 */
using System.Numerics;
using TopDown.Tools;

namespace TopDown.Cadmium
{
    public class FrequencySpectrum
    {
        private Midas _midas;

        public FrequencySpectrum(double[] frequency, Complex[] value, Midas midas)
        {
            Frequency = frequency;
            Value = value;
            _midas = midas;
        }

        public double[] Frequency { get; private set; }

        public Complex[] Value { get; private set; }

        public int Length { get => Frequency.Length; }

        public MzSpectrum GetMzSpectrum()
        {
            return new MzSpectrum(Frequency.Select(_midas.FrequencyToMz).Reverse().ToArray(), Value.Select(c => c.Magnitude).Reverse().ToArray(), _midas);
        }
    }
}
