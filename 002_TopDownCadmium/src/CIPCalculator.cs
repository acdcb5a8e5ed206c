/*
 * Builds CIPs, curves of one frequency's content against time, from a Midas transient by
 * correlating its Fourier transform with rows of a matrix whose row t holds the transform of a
 * unit step lasting t samples. CalculateCIPs turns each m/z into a frequency and then into a
 * fractional bin index through one shared FourierTransformHelper, while the single-frequency
 * methods create and dispose their own helper when given none. Time points and step-transform
 * matrices are cached per instance by data length, so repeated calls on same-sized transients
 * reuse them.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra.Storage;
using TopDown.Collections;
using System.Numerics;

namespace TopDown.Cadmium
{
    public class CIPCalculator
    {
        private MultiKeyDictionary<long[], int, int, Complex[][]> _hsftCache;
        private MultiKeyDictionary<int, int, long[]> _timePointCache;
        private const double _twoPi = 2 * Math.PI;

        public CIPCalculator()
        {
            _hsftCache = new MultiKeyDictionary<long[], int, int, Complex[][]>();
            _timePointCache = new MultiKeyDictionary<int, int, long[]>();
        }

        public IList<CIPWithMetaData> CalculateCIPs(Midas midas, IList<double> mzs, int numPoints = 1024, int width = 40, double fractionTol = 0.0001)
        {
            IList<CIPWithMetaData> cips = new List<CIPWithMetaData>(mzs.Count);
            // One transform serves every m/z; disposing it after the loop returns its pooled
            // array.
            using (var fourierTransformHelper = FourierTransformHelper.Create(midas, pad: true, zeroFill: false))
            {
                foreach (var mz in mzs)
                {
                    var freq = midas.MzToFrequency(mz);

                    var cip = new CIPWithMetaData(CalculateCIPForFrequencyHz(midas, freq, fourierTransformHelper, numPoints, width, fractionTol), freq, mz, 0, 0, 0, 0);

                    cips.Add(cip);
                }
            }

            return cips;
        }

        public CIP CalculateCIPForFrequencyHz(Midas midas, double frequency, FourierTransformHelper? fourierTransformHelper = null, int numPoints = 1024, int width = 40, double fractionTol = 0.0001)
        {
            // Only a helper created here is disposed when the method ends; a caller's helper is
            // left open.
            using var ownedHelper = fourierTransformHelper == null ? GetFourierTransformHelper(midas) : null;
            if (fourierTransformHelper == null)
            {
                fourierTransformHelper = ownedHelper!;
            }

            var freqIndex = fourierTransformHelper.FrequencyToIndexNoRound(frequency);

            return CalculateCIPForFrequencyIndex(midas, freqIndex, fourierTransformHelper, numPoints, width, fractionTol);
        }

        public CIP CalculateCIPForFrequencyIndex(Midas midas, double frequencyIndex, FourierTransformHelper? fourierTransformHelper = null, int numPoints = 1024, int width = 40, double fractionTol = 0.0001)
        {
            using var ownedHelper = fourierTransformHelper == null ? GetFourierTransformHelper(midas) : null;
            if (fourierTransformHelper == null)
            {
                fourierTransformHelper = ownedHelper!;
            }

            var times = GetTimePoints(midas, numPoints);

            // times is the cached array from GetTimePoints, so repeat calls hand the matrix cache
            // the same array.
            var hsftMat = GetHSFTMatrix(midas, times);

            var corr = HSFTCorrelate(hsftMat, fourierTransformHelper.FourierTransform.GetFullArray(), frequencyIndex, midas.DataPointsCount, width: width, fTol: fractionTol);

            var timeStep = midas.TimeStep;

            // Each sample index becomes a time by multiplying it by TimeStep and by the transform
            // array's length over DataPointsCount.
            return CIP.Create(times.Select(l => timeStep * l * fourierTransformHelper.FourierTransform.GetFullArray().Length / midas.DataPointsCount).ToArray(), corr);
        }

        private FourierTransformHelper GetFourierTransformHelper(Midas midas)
        {
            return FourierTransformHelper.Create(midas, pad: true, zeroFill: false);
        }

        public long[] GetTimePoints(Midas midas, int numPoints = 1024)
        {
            int dataCount = midas.DataPointsCount;
            if (!_timePointCache.ContainsKey(numPoints, dataCount))
            {
                // Spreads numPoints indices evenly over 0..dataCount-1 with integer division;
                // numPoints must be at least 2 because it divides by numPoints - 1. Example:
                // numPoints 5 and dataCount 9 give 0, 2, 4, 6, 8.
                var ret = Enumerable.Range(0, numPoints).Select(i => ((long)i * (long)(dataCount - 1) / (numPoints - 1))).ToArray();
                _timePointCache.Add(numPoints, dataCount, ret);
            }

            return _timePointCache[numPoints, dataCount];
        }

        public Complex[][] GetHSFTMatrix(Midas midas, long[] times, int maxFreqRange = 200)
        {
            var dataCount = midas.DataPointsCount;
            if (!_hsftCache.ContainsKey(times, dataCount, maxFreqRange))
            {
                _hsftCache.Add(times, dataCount, maxFreqRange, HeavisideFTMatrix(times, dataCount, maxFreqRange));
            }

            return _hsftCache[times, dataCount, maxFreqRange];
        }

        /// <summary>
        /// One row per time point, each holding the truncated step transform for a step of that
        /// many samples.
        /// </summary>
        private Complex[][] HeavisideFTMatrix(long[] hLens, int refLen, int trLen)
        {
            return hLens.Select(t => HeavisideFTTruncated(t, refLen, trLen)).ToArray();
        }

        /// <summary>
        /// For bins k = 1..trLen with w = 2πk/refLen, term k is sin(wh)/w - i(1 - cos(wh))/w, the
        /// integral of e^(-iwt) over 0..h, and bin 0 is its limit h. The result has 2·trLen+1
        /// entries: the conjugates of bins trLen..1, then bins 0..trLen, so bin 0 sits at index
        /// trLen (200 of 401 by default).
        /// </summary>
        private Complex[] HeavisideFTTruncated(double hLen, int refLen, int trLen)
        {
            Func<double, double> wPrime = a => _twoPi * a / refLen;

            var recipTerms = new Complex[trLen + 1];

            for (int i = 1; i < trLen + 1; i++)
            {
                var omegaPrime = wPrime(i);
                var realPart = Math.Sin(omegaPrime * hLen) / omegaPrime;
                var imPart = (1 - Math.Cos(omegaPrime * hLen)) / omegaPrime;

                recipTerms[i] = new Complex(realPart, -imPart);
            }

            // Skip(1) keeps bin 0 out of the mirrored half, so setting recipTerms[0] afterwards
            // doesn't reach it even though the query only runs at Concat.
            var conjOmegaTerms = recipTerms.Skip(1).Select(c => Complex.Conjugate(c)).Reverse();

            recipTerms[0] = (Complex)hLen;
            return conjOmegaTerms.Concat(recipTerms).ToArray();
        }

        public Complex[] HSFTCorrelate(Complex[][] hsftMat, Complex[] fourierTransform, double omega, int dataPointsCount, int width = 40, double fTol = 0.001)
        {
            // An omega below width would start the 2·width+1 bin window at a negative index.
            if (omega < width)
            {
                throw new ArgumentException($"Frequency {omega} is too small for width {width}");
            }

            var refs = GetRefSignal(fourierTransform, ref omega, width, fTol);

            // offset selects bins -width..width around each row's centre; width must not exceed
            // the row's trLen (maxFreqRange) or the segment runs off the row.
            var initialOffset = hsftMat[0].Length / 2;
            var offset = initialOffset - width;

            // Because refs is reversed, each output entry is the sum over k of
            // row[k]·FT[floor(omega) - k], divided by the point count, giving one complex value
            // per time point.
            return (new DenseMatrix(DenseColumnMajorMatrixStorage<Complex>.OfRowArrays(hsftMat.Select(c => new ArraySegment<Complex>(c, offset, 2 * width + 1).ToArray()).ToArray()))
                .Multiply(new DenseVector(refs))
                .Divide(dataPointsCount)).AsArray();
        }

        /// <summary>
        /// Same product as above but with a caller-supplied reference window, which must already
        /// hold 2·width+1 bins in reversed order.
        /// </summary>
        public Complex[] HSFTCorrelate(Complex[][] hsftMat, Midas midas, double omega, Complex[] refSignal, int width = 40)
        {
            if (omega < width)
            {
                throw new ArgumentException($"Frequency {omega} is too small for width {width}");
            }

            var initialOffset = hsftMat[0].Length / 2;
            var offset = initialOffset - width;

            return (new DenseMatrix(DenseColumnMajorMatrixStorage<Complex>.OfRowArrays(hsftMat.Select(c => new ArraySegment<Complex>(c, offset, 2 * width + 1).ToArray()).ToArray()))
               .Multiply(new DenseVector(refSignal))
               .Divide(midas.DataPointsCount)).AsArray();
        }

        private Complex[] GetRefSignal(Complex[] fourierTransform, ref double omega, int width, double fTol)
        {
            int floorF = (int)Math.Floor(omega);
            double epsilon = omega - floorF;

            Complex[] refs;
            // When omega is within fTol above an integer bin the bins are read directly, otherwise
            // they are interpolated at the fractional offset. Example: omega 1000.00005 with fTol
            // 0.0001 and width 40 reads bins 960..1040.
            if (epsilon < fTol)
            {
                omega = floorF;
                refs = new ArraySegment<Complex>(fourierTransform, floorF - width, 2 * width + 1).Reverse().ToArray();
            }
            else
            {
                // With correction width 2·width, FTCorrectShift reads 6·width+1 bins and convolves
                // them with a 4·width+1 kernel, leaving 2·width+1 values; for width 40 that is
                // 241, 161 and 81.
                refs = FTCorrectShift(fourierTransform, floorF - width, floorF + width, epsilon, 2 * width).Reverse().ToArray();
            }

            return refs;
        }

        private Complex[] FTCorrectShift(Complex[] inFT, int minIndex, int maxIndex, double epsilon, int width = 100)
        {
            // Rejects windows whose widened segment would run past either end of inFT.
            if ((minIndex - width) < 0 || (maxIndex + width + 1) > (inFT.Length - 1))
            {
                throw new ArgumentException("correction width is too wide for the input array");
            }

            var correctionArray = ShiftCorrelationArray(epsilon, width);
            var inFtSegment = new ArraySegment<Complex>(inFT, minIndex - width, maxIndex - minIndex + 2 * width + 1);
            return Convolve(correctionArray, inFtSegment.ToArray());
        }

        private Complex[] ShiftCorrelationArray(double epsilon, int width = 100)
        {
            var beta = GetBetaCorrect(epsilon);
            // The kernel entry for offset i is beta/(i + epsilon); with a positive fTol, epsilon
            // is at least fTol and below 1 here, so the denominator is never zero.
            return Enumerable.Range(-width, width * 2 + 1).Select(i => beta / (i + epsilon)).ToArray();
        }

        private Complex GetBetaCorrect(double epsilon)
        {
            // beta = (sin 2πε - i(1 - cos 2πε))/2π; at ε = 0.5 this is -2i/2π, about -0.318i.
            var omegaEpsilon = _twoPi * epsilon;
            var realPart = Math.Sin(omegaEpsilon);
            var imagPart = -(1 - Math.Cos(omegaEpsilon));
            return new Complex(realPart, imagPart) / _twoPi;
        }

        private Complex[] Convolve(Complex[] a, Complex[] b)
        {
            // Valid-mode convolution: only positions where a fits fully inside b count, so the
            // result has b.Length - a.Length + 1 entries, and a is walked backwards.
            Complex[] convArray = new Complex[b.Length - a.Length + 1];

            for (int i = 0; i < convArray.Length; i++)
            {
                for (int j = 0; j < a.Length; j++)
                {
                    convArray[i] += a[a.Length - j - 1] * b[i + j];
                }
            }

            return convArray;
        }
    }
}
