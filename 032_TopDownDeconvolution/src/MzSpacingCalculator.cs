/*
 * Fits grid spacing as constant * mz^power, using the first and last gaps of a spectrum with at
 * least two points.
 */
using System;

namespace TopDown.Deconvolution
{
    class MzSpacingCalculator
    {
        private readonly double _constant;
        private readonly double _power;
        public MzSpacingCalculator(IMzIntensityData mzSpectrum)
        {
            var mzList = mzSpectrum.GetMz();
            var startSpacing = mzList[1] - mzList[0];
            var endSpacing = mzList[mzSpectrum.Length - 1] - mzList[mzSpectrum.Length - 2];
            // Example: spacing 0.01 at m/z 400 and 0.04 near 1600 gives power log base 4 of 4,
            // which is 1. The constant is then 2.5e-5.
            _power = Math.Log(endSpacing / startSpacing, mzList[mzSpectrum.Length - 2] / mzList[0]);
            _constant = startSpacing / Math.Pow(mzList[0], _power);
        }
        public double Constant { get { return _constant; } }
        public double GetSpacingAtMz(double mz)
        {
            return _constant * Math.Pow(mz, _power);
        }
    }
}
