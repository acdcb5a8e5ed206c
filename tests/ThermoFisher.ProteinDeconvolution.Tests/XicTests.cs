/*
 * Checks XIC generation over a synthetic profile RAW file. ScanAt models one protein of 20 kDa
 * whose charge states are Gaussian m/z peaks scaled by a Gaussian elution profile at the given
 * time. WriteRawFile writes one such scan per time point to a temporary RAW file. Each test
 * deconvolves the apex scan to a single component, then asks the deconvolution access for XIC
 * traces from the reopened RAW file. It checks that the elution peak lands at the simulated apex,
 * and deletes the file in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.RawFileReader.Writers;
using ThermoFisher.ProteinDeconvolution.Access;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using Xunit;

namespace ThermoFisher.ProteinDeconvolution.Tests
{
    public class XicTests
    {
        /// <summary>
        /// Neutral mass of the simulated protein, which deconvolution must recover within ±0.5 Da.
        /// </summary>
        private const double Mass = 20000;
        private const double ApexTime = 6.0;

        /// <summary>
        /// Profile spectrum over m/z 1000 to 1600 (every 0.05) of a protein eluting with a Gaussian profile
        /// (apex at 6 min, sigma 0.5 min), charges 13 to 19 in range.
        /// </summary>
        private static Spectrum ScanAt(double time)
        {
            // Elution weight from 0 to 1 with sigma 0.5 min. At 6 min it is 1, and at 5 min it is
            // exp(-0.5·2²) ≈ 0.135.
            double elution = Math.Exp(-0.5 * Math.Pow((time - ApexTime) / 0.5, 2));
            var spectrum = new Spectrum { IsCentroid = false, Position = new List<double>(), Intensity = new List<double>() };
            // 0.5 / 2.3548 turns a full width at half maximum of 0.5 m/z into a Gaussian sigma of
            // about 0.212.
            double sigma = 0.5 / 2.3548;
            // The step is added as a double, so rounding can shift the last points slightly; about
            // 12,001 points are produced.
            for (double mz = 1000; mz <= 1600; mz += 0.05)
            {
                // A flat baseline of 5 keeps every point nonzero.
                double y = 5;
                for (int z = 12; z <= 20; z++)
                {
                    double d = mz - (Mass + z * SimulatedSpectra.Proton) / z;
                    // Only points within five sigma of an ion's m/z get its contribution, which
                    // cuts off the negligible tails.
                    if (Math.Abs(d) < 5 * sigma) y += 1e6 * elution * Math.Exp(-0.5 * d * d / (sigma * sigma));
                }
                spectrum.Position.Add(mz);
                spectrum.Intensity.Add(y);
            }
            return spectrum;
        }

        private static string WriteRawFile(double[] times)
        {
            // A GUID in the name keeps concurrent runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "xic_" + Guid.NewGuid().ToString("N") + ".raw");
            using (IRawFileWriter file = RawFileWriterAdapter.GetRawFileWriter(path, false))
            using (IMassSpecDeviceWriter ms = DeviceWriterAdapter.CreateMassSpecDeviceWriter(path, SpectrumPacketType.ProfileSpectrum))
            {
                // PrepareForRun must succeed before any scan is written; the using blocks close
                // both writers before the path is returned.
                Assert.True(ms.PrepareForRun(null, null, null, null));
                foreach (double t in times)
                {
                    Spectrum s = ScanAt(t);
                    Assert.True(ms.WriteInstData(new MsInstrumentData
                    {
                        StatisticsData = new ScanStatistics { StartTime = t, LowMass = 1000, HighMass = 1600 },
                        ScanData = new SegmentedScan { Positions = s.Position.ToArray(), Intensities = s.Intensity.ToArray() }
                    }));
                }
            }
            return path;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GenerateXICs_OverRawFile_FindsTheElutionPeakOfTheDeconvolvedMass(bool withRtRange)
        {
            // 61 time points from 0 to 12 min every 0.2 min; index 30 is the 6 min apex.
            double[] times = Enumerable.Range(0, 61).Select(i => i * 0.2).ToArray();
            string path = WriteRawFile(times);
            try
            {
                using IRawDataExtended raw = RawFileReaderAdapter.FileFactory(path);
                // The MS device must be selected before the raw object is handed over for XIC
                // extraction.
                raw.SelectInstrument(Device.MS, 1);

                var access = new ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>>();
                // 5 to 7 min spans two sigma either side of the apex; it is set before Deconvolve.
                if (withRtRange)
                    access.SpecifyRTRange(5.0, 7.0);
                access.SetInputSpectrum(ScanAt(ApexTime));
                access.SetParameters(new MethodReSpect { InputMzLow = 1000, InputMzHigh = 1600 });
                access.Deconvolve();
                // One component is expected for the single simulated protein.
                var component = Assert.Single(access.GetDeconvolutionResults());
                Assert.InRange(component.MonoisotopicMass, Mass - 0.5, Mass + 0.5);

                Assert.True(access.SetRawDataObject(raw));
                access.SetXICMzTolerance(0.5);
                // The XICs are built over the whole file, so the trace has one point per scan
                // whether or not an RT range was given.
                Assert.True(access.GenerateXICs(false));

                ComponentXICData xic = Assert.Single(access.GetXICTraceDictionary()).Value;
                Assert.Equal(times.Length, xic.XICTrace[0].GetTime().Length);
                Assert.NotNull(xic.Peak);
                // ±0.25 min allows a little more than one 0.2 min scan either side of the true
                // apex.
                Assert.InRange(xic.Peak.Apex.RetentionTime, ApexTime - 0.25, ApexTime + 0.25);
                Assert.InRange(xic.RT, ApexTime - 0.25, ApexTime + 0.25);
                // Without an RT range the peak and RT are reported but no area is summed.
                Assert.Equal(withRtRange, xic.Area > 0);
            }
            finally
            {
                // Runs even when an assertion fails, so no temporary RAW file is left behind.
                File.Delete(path);
            }
        }

        [Fact]
        public void PrepareXICs_TakesTheResultCollection()
        {
            // Three scans around the apex are enough, because only the number of returned traces
            // is checked.
            string path = WriteRawFile(new[] { 5.8, 6.0, 6.2 });
            try
            {
                using IRawDataExtended raw = RawFileReaderAdapter.FileFactory(path);
                raw.SelectInstrument(Device.MS, 1);
                var access = new ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>>();
                access.SetInputSpectrum(ScanAt(ApexTime));
                access.SetParameters(new MethodReSpect { InputMzLow = 1000, InputMzHigh = 1600 });
                access.Deconvolve();

                // PrepareXICs works without SetRawDataObject or SetXICMzTolerance and yields one
                // trace entry for the one component.
                Assert.Single(access.PrepareXICs(raw, access.GetDeconvolutionResults(), 0.5));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
