/*
 * Wraps another simulated ion and computes its signal once on a fixed time grid, so later reads
 * come from an array instead of re-evaluating the wrapped ion. Create fills the cache,
 * GetSignal(int) reads one sample, and GetSignal(double) reads or linearly blends neighboring
 * samples. All descriptive properties pass through to the wrapped ion.
 */
using System;

namespace TopDown.Cadmium.Simulation
{
    public class CachedSimulatedIon : ISimulatedIon
    {
        private ISimulatedIon _original;
        private double _sampleRate;
        private double[] _cache;

        public double Mz => _original.Mz;
        public double Frequency => _original.Frequency;
        public double PhaseShift => _original.PhaseShift;
        public double Intensity => _original.Intensity;
        public Func<double, double> ScalingFunction => _original.ScalingFunction;

        public static CachedSimulatedIon Create(ISimulatedIon original, double sampleRate, double length)
        {
            // sampleRate is used as the time between samples; length 1 with sampleRate 0.25 gives
            // 4 samples, at times 0, 0.25, 0.5 and 0.75.
            var cachLen = (int)Math.Floor(length / sampleRate);
            var cache = new double[cachLen];
            for (int i = 0; i < cachLen; i++)
            {
                var time = i * sampleRate;
                cache[i] = original.GetSignal(time);
            }

            var result = new CachedSimulatedIon()
            {
                _original = original,
                _cache = cache,
                _sampleRate = sampleRate
            };
            return result;
        }

        public double GetSignal(double time)
        {
            var indexDouble = time / _sampleRate;
            var index = (int) Math.Round(indexDouble);
            // Times within 0.01 of a sample index return that sample. Otherwise the two nearest
            // samples are blended: index 1.2 gives 0.8·cache[1] + 0.2·cache[2], and index 0.8
            // gives 0.8·cache[1] + 0.2·cache[0].
            if (Math.Abs(indexDouble - index) < 0.01)
            {
                return _cache[index];
            }
            var fractionalIndex = indexDouble - index;
            if (fractionalIndex > 0)
            {
                return _cache[index] * (1 - fractionalIndex) + _cache[index + 1] * fractionalIndex;
            }
            else
            {
                return _cache[index] * (1 + fractionalIndex) + _cache[index - 1] * -fractionalIndex;
            }
        }

        public double GetSignal(int index)
        {
            return _cache[index];
        }
    }
}
