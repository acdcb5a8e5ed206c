using System;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Paired m/z and intensity arrays, kept by reference; m/z is taken to be sorted ascending, so
    /// FirstMz and LastMz are its ends (0 for an empty array).
    /// </summary>
    [Serializable]
    public class MzIntensityData : IMzIntensityData
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;

        public MzIntensityData(double[] mz, double[] intensity)
        {
            _mz = mz;
            _intensity = intensity;
        }

        public double FirstMz => _mz.Length != 0 ? _mz[0] : 0;

        public double LastMz => _mz.Length != 0 ? _mz[_mz.Length - 1] : 0;

        public int Length => _mz.Length;

        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetIntensity()
        {
            return _intensity;
        }
    }
}
