/*
 * Builds the complex Fourier transform of a Midas transient in an array rented from Midas' shared
 * pool and keeps the bin spacing in hertz, so frequencies can be turned into fractional bin
 * indices. The helper owns that pooled array: Dispose returns it, so the transform must not be
 * used after disposal.
 */
using MathNet.Numerics.IntegralTransforms;
using System.Numerics;

namespace TopDown.Cadmium
{
    public class FourierTransformHelper : IDisposable
    {
        private ArrayPoolHelper _arrayPoolHelper;

        public double Increment { get; private set; }

        public ArrayPoolHelper.Array<Complex> FourierTransform { get; private set; }

        private FourierTransformHelper(ArrayPoolHelper.Array<Complex> fourierTransform, double increment, ArrayPoolHelper arrayPoolHelper)
        {
            FourierTransform = fourierTransform;
            Increment = increment;
            _arrayPoolHelper = arrayPoolHelper;
        }

        public static FourierTransformHelper Create(Midas midas, bool pad, bool zeroFill)
        {
            var ft = CalculateFourierTransform(midas, pad, zeroFill);
            // The spacing is twice the bandwidth over the padded length; for example, a bandwidth
            // of 1,000,000 Hz and a length of 2,000,000 give 1 Hz per bin, so 150,000 Hz maps to
            // index 150,000.
            var increment = ((midas.Bandwidth / (double)ft.Length)) * 2;
            return new(ft, increment, Midas._arrayPoolHelper);
        }

        private static ArrayPoolHelper.Array<Complex> CalculateFourierTransform(Midas midas, bool pad, bool zeroFill)
        {
            // The data is copied in as real parts with zero imaginary parts before padding.
            var arr = Midas._arrayPoolHelper.Rent<Complex>(midas.Data.Length);
            for (int i = 0; i < midas.Data.Length; i++)
            {
                arr[i] = new Complex(midas.Data[i], 0);
            }
            // PadAndZeroFill takes arr by ref and can replace it, so the length used below is read
            // afterwards.
            Midas.PadAndZeroFill(ref arr, pad, zeroFill);

            // The transform runs on the first Length elements only, and
            // scaling depends on whether the length is a power of two.
            var samples = new Complex[arr.Length];
            Array.Copy(arr.GetFullArray(), samples, arr.Length);
            if (midas.IsPowerofTwo((ulong)arr.Length))
            {
                Fourier.Forward(samples, FourierOptions.NoScaling);
            }
            else
            {
                Fourier.Forward(samples);
            }
            Array.Copy(samples, arr.GetFullArray(), arr.Length);

            return arr;
        }

        public double FrequencyToIndexNoRound(double frequency)
        {
            return frequency / Increment;
        }

        public void Dispose()
        {
            FourierTransform.Dispose();
        }
    }
}
