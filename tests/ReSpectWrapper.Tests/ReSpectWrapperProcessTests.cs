/*
 * Drives the built wrapper executable end to end as a separate process and checks what it sends
 * back. RunWrapper writes one serialized input to stdin and closes it, then collects all of stdout
 * and decodes exactly one object, either a result collection or an exception. Profile builds a
 * synthetic profile spectrum of a known neutral mass, and MethodAs040 supplies the settings sent
 * with it. The tests then check the inferred mass and charges, and that an empty spectrum comes
 * back as a serialized exception while the process still exits with 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using TopDown.Thermo.ProteinDeconvolution;
using Xunit;

namespace ReSpectWrapper.Tests
{
    /// <summary>
    /// Runs the built ReSpectWrapper as 040's ReSpectAnalysisToInferMass does: a process with redirected
    /// stdio, one BinaryFormatter ReSpectWrapperInput on stdin, stdin closed, the whole stdout read, then
    /// decoded as a result collection or else as an exception.
    /// </summary>
    public class ReSpectWrapperProcessTests
    {
        /// <summary>
        /// Proton mass in daltons, used both to place each charge state in Profile and to offset
        /// the expected output mass.
        /// </summary>
        private const double Proton = 1.00727646688;

        private static object RunWrapper(ReSpectWrapperInput input, out int exitCode)
        {
            string dir = AppContext.BaseDirectory;
            // Prefers the platform apphost next to the test assembly. When it is absent, the dll
            // is run through dotnet, with its path quoted so a directory with spaces stays one
            // argument.
            string apphost = Path.Combine(dir, OperatingSystem.IsWindows() ? "ReSpectWrapper.exe" : "ReSpectWrapper");
            var startInfo = File.Exists(apphost)
                ? new ProcessStartInfo { FileName = apphost }
                : new ProcessStartInfo { FileName = "dotnet", Arguments = "\"" + Path.Combine(dir, "ReSpectWrapper.dll") + "\"" };
            startInfo.WorkingDirectory = dir;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardInput = true;
            // Redirecting the standard streams requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            using var process = new Process { StartInfo = startInfo };
            process.Start();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(process.StandardInput.BaseStream, input);
            // Closing stdin marks the end of the input, so the wrapper can finish reading and
            // start replying.
            process.StandardInput.Close();
            var reply = new MemoryStream();
            // All of stdout is copied before WaitForExit, so the test is not waiting for exit
            // while the process is still writing. Stderr is then read to the end and discarded.
            process.StandardOutput.BaseStream.CopyTo(reply);
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;

            reply.Seek(0, SeekOrigin.Begin);
            object result = formatter.Deserialize(reply);
            // The reply must hold exactly one serialized object with no trailing bytes.
            Assert.Equal(reply.Length, reply.Position);
            return result;
        }

        /// <summary>The method 040's ReSpectParameters.GetMethodReSpect builds from its defaults.</summary>
        private static MethodReSpect MethodAs040(Spectrum spectrum)
        {
            // An empty spectrum gets 0 for both m/z bounds instead of calling First or Last on an
            // empty list, which would throw before the wrapper ever ran.
            return new MethodReSpect
            {
                InputMzLow = spectrum.Position.Count > 0 ? spectrum.Position.First() : 0,
                InputMzHigh = spectrum.Position.Count > 0 ? spectrum.Position.Last() : 0,
                ChargeCarrier = "H",
                OutputMassLow = 5000,
                OutputMassHigh = 100000,
                MassTolerance = 30,
                IsPpmTolerance = true,
                TargetPeakMass = 150000,
                ChargeLow = 5,
                ChargeHigh = 100,
                HighNumberAdjacentCharges = 10,
                LowNumberAdjacentCharges = 4,
                NoiseRejection = 95,
                UseRelativeIntensities = true,
                NumberOfIterations = 3,
                NoiseCompensation = true,
                NumberOfPeakModels = 1,
                TargetPeakShapeL = 2,
                TargetPeakShapeR = 2,
                ResolutionAt400 = 1000,
                MinPeakSignificance = 1,
                DoGeneratePeakModel = true,
                IncludeAdductWithOutputMass = true,
                TargetPeakMz = 1000,
                TargetPeakWidthMzL = 700,
                TargetPeakWidthMzR = 1300,
            };
        }

        /// <summary>
        /// Profile spectrum of a protein of neutral mass <paramref name="mass"/>: Gaussian peaks (FWHM 0.5 m/z)
        /// for charges 12 to 26 on a small flat baseline, every 0.02 m/z over 700 to 2000.
        /// </summary>
        private static Spectrum Profile(double mass)
        {
            var spectrum = new Spectrum { IsCentroid = false, Position = new List<double>(), Intensity = new List<double>() };
            // Converts the 0.5 m/z FWHM to a standard deviation: 0.5 / 2.3548 ≈ 0.212 m/z.
            double sigma = 0.5 / 2.3548;
            // About 65,000 points; because the step is added repeatedly, positions carry small
            // floating-point drift.
            for (double mz = 700; mz <= 2000; mz += 0.02)
            {
                double y = 10;
                for (int z = 12; z <= 26; z++)
                {
                    // d is the distance from the peak of charge z at (mass + z·Proton)/z; for
                    // 25000 Da, z = 26 sits near m/z 962.5 and z = 13 near 1924.1.
                    double d = mz - (mass + z * Proton) / z;
                    // Only points within five standard deviations, about ±1.06 m/z, get a
                    // contribution. The charge envelope is a Gaussian in z centred on 19 with
                    // width 4, so charge 19 rises about 1e6 above the baseline of 10.
                    if (Math.Abs(d) < 5 * sigma)
                        y += 1e6 * Math.Exp(-0.5 * Math.Pow((z - 19) / 4.0, 2)) * Math.Exp(-0.5 * d * d / (sigma * sigma));
                }
                spectrum.Position.Add(mz);
                spectrum.Intensity.Add(y);
            }
            return spectrum;
        }

        [Fact]
        public void Wrapper_ProfileSpectrumOfKnownMass_RepliesWithThatMass()
        {
            var spectrum = Profile(25000);

            var reply = RunWrapper(new ReSpectWrapperInput { Method = MethodAs040(spectrum), Spectrum = spectrum }, out int exitCode);

            Assert.Equal(0, exitCode);
            var results = Assert.IsType<CollectionGroupResultData<ItemResultDataReSpect>>(reply);
            // The most intense result is taken as the deconvolved protein.
            var best = results.OrderByDescending(r => r.Intensity).First();
            // The output mass carries the proton (IncludeAdductWithOutputMass, as 040 sets it).
            Assert.InRange(best.MonoisotopicMass, 25000 + Proton - 0.5, 25000 + Proton + 0.5);
            // Charge 12 lies at m/z 2084, outside the spectrum; charges 13 to 26 remain.
            Assert.Equal(Enumerable.Range(13, 14), best.ItemResultDataList.Select(c => c.Charge));
        }

        [Fact]
        public void Wrapper_EmptySpectrum_RepliesWithTheSerializedException()
        {
            var spectrum = new Spectrum { IsCentroid = false, Position = new List<double>(), Intensity = new List<double>() };

            var reply = RunWrapper(new ReSpectWrapperInput { Method = MethodAs040(spectrum), Spectrum = spectrum }, out int exitCode);

            Assert.Equal(0, exitCode);
            // The wrapper still exits with 0 and reports the failure through the serialized reply,
            // with the cause as the inner exception.
            var exception = Assert.IsType<InvalidOperationException>(reply);
            Assert.Equal("ReSpectWrapper Exception", exception.Message);
            Assert.Contains("No profile spectrum was supplied for ReSpect", exception.InnerException.Message);
        }
    }
}
