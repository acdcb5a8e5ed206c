using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDown.Deconvolution;
using TopDown.Thermo.ProteinDeconvolution;
using TopDown.Thermo.ProteinDeconvolutionDirect;
using Xunit;

namespace TopDown.Thermo.Tests
{
    public class ReSpectTests
    {
        private const double Proton = 1.00727646688;

        /// <summary>A profile spectrum as the old deconvolution contract takes it.</summary>
        private class TestProfileSpectrum : IProfileSpectrum
        {
            private readonly double[] _mz;
            private readonly double[] _intensity;

            public TestProfileSpectrum(double[] mz, double[] intensity)
            {
                _mz = mz;
                _intensity = intensity;
            }

            public double FirstMz => _mz[0];
            public double LastMz => _mz[^1];
            public int Length => _mz.Length;
            public ISampledNoise SampledNoise => null;
            public double[] GetMz() => _mz;
            public double[] GetIntensity() => _intensity;
        }

        /// <summary>
        /// Profile spectrum of a protein of neutral mass <paramref name="mass"/>: Gaussian peaks (FWHM 0.5 m/z)
        /// for charges 12 to 26 on a small flat baseline, every 0.02 m/z over 700 to 2000.
        /// </summary>
        private static TestProfileSpectrum Profile(double mass)
        {
            var mzs = new List<double>();
            var intensities = new List<double>();
            double sigma = 0.5 / 2.3548;
            for (double mz = 700; mz <= 2000; mz += 0.02)
            {
                double y = 10;
                for (int z = 12; z <= 26; z++)
                {
                    double d = mz - (mass + z * Proton) / z;
                    if (Math.Abs(d) < 5 * sigma)
                        y += 1e6 * Math.Exp(-0.5 * Math.Pow((z - 19) / 4.0, 2)) * Math.Exp(-0.5 * d * d / (sigma * sigma));
                }
                mzs.Add(mz);
                intensities.Add(y);
            }
            return new TestProfileSpectrum(mzs.ToArray(), intensities.ToArray());
        }

        /// <summary>Runs the built ReSpectWrapper program, found beside the tests, as 008's node does.</summary>
        [Fact]
        public void ReSpectAnalysisToInferMass_RunsTheWrapperProgramAndGetsTheMassBack()
        {
            string dir = AppContext.BaseDirectory;
            string program = Path.Combine(dir, OperatingSystem.IsWindows() ? "ReSpectWrapper.exe" : "ReSpectWrapper");
            var analysis = new ReSpectAnalysisToInferMass(new ReSpectParameters(), program, dir);

            var masses = analysis.InferMass(Profile(25000), 700, 2000);

            var best = masses.OrderByDescending(m => m.Intensity).First();
            // The engine reports the mass with the charge carrier added, as GetMethodReSpect asks.
            Assert.InRange(best.Mass, 25000 + Proton - 0.5, 25000 + Proton + 0.5);
            // Charge 12 lies at m/z 2084, outside the spectrum; charges 13 to 26 remain.
            Assert.Equal(Enumerable.Range(13, 14), best.ChargeStates.Select(c => c.Charge).OrderBy(z => z));
        }

        /// <summary>The in-process engine is for 32-bit processes only; a 64-bit caller is refused.</summary>
        [Fact]
        public void ReSpectDirectAnalysisToInferMass_In64BitProcess_Refuses()
        {
            Assert.True(Environment.Is64BitProcess);
            var analysis = new ReSpectDirectAnalysisToInferMass(new ReSpectDirectParameters());

            var e = Assert.Throws<InvalidOperationException>(() => analysis.InferMass(Profile(25000)));
            Assert.Contains("32 bit", e.Message);
        }
    }
}
