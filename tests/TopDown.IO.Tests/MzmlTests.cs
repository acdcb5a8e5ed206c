/*
 * Exercises the mzML writer and reader together on small synthetic files. WriteThreeScanFile
 * writes two scaled copies of a two-peak Gaussian profile around one centroid MS2 scan using the
 * writer's element methods, then makes an indexed copy. The tests open that copy, or the plain
 * file, with MzmlFileReader and compare scan info, arrays, averages, chromatograms and metadata
 * with what was written. Other tests convert through ConvertToMzml and
 * ConvertSingleSpectrumToMzml, check the index byte offsets, and read files that have no index,
 * including one whose run starts past the first megabyte.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TopDown.IO.Mzml;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.IO.Tests;

public class MzmlTests
{
    /// <summary>
    /// Averages spectra that share one m/z grid point by point (the spectra here do).
    /// </summary>
    private sealed class GridAverager : IAverager
    {
        /// <summary>
        /// Index i of every spectrum is taken as the same m/z, so all spectra must have equal
        /// length, and an empty input fails at spectra[0]; intensities 1 and 3 at one point average
        /// to 2.
        /// </summary>
        public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            var spectra = scanData.ToList();
            var mz = spectra[0].GetMz();
            var intensity = mz.Select((_, i) => spectra.Average(s => s.GetIntensity()[i])).ToArray();
            return new ProfileSpectrum(mz, intensity);
        }

        /// <summary>
        /// Collects the async sequence into a list and reuses the synchronous overload.
        /// </summary>
        public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return Average(await scanData.ToListAsync(cancellationToken), cancellationToken);
        }

        public ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            var spectra = scanData.ToList();
            var mz = spectra[0].GetMz();
            var intensity = mz.Select((_, i) => spectra.Average(s => s.GetIntensity()[i])).ToArray();
            // The third array is zero-filled to the same length as the m/z array.
            return new CentroidSpectrum(mz, intensity, new double[mz.Length]);
        }

        public async Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            return Average(await scanData.ToListAsync(cancellationToken), cancellationToken);
        }
    }

    /// <summary>
    /// 201 points from 400.00 to 402.00 in steps of 0.01, built as a new array on each read.
    /// </summary>
    private static double[] Grid => Enumerable.Range(0, 201).Select(i => 400.0 + i * 0.01).ToArray();

    /// <summary>
    /// Two Gaussian peaks at 400.5 and 401.2 on a 0.01 grid, scaled.
    /// </summary>
    private static ProfileSpectrum Profile(double scale)
    {
        var mz = Grid;
        // A width of 0.02 makes each peak a few grid points wide; at 400.5 the first term is 1000
        // and the second is negligible, so the apex of Profile(scale) is 1000 * scale.
        var intensity = mz.Select(x => scale * (1000 * Math.Exp(-Math.Pow((x - 400.5) / 0.02, 2)) + 500 * Math.Exp(-Math.Pow((x - 401.2) / 0.02, 2)))).ToArray();
        return new ProfileSpectrum(mz, intensity);
    }

    /// <summary>
    /// Centroids with a zero third array; their intensities sum to 6000, which the TIC check
    /// expects for scan 2.
    /// </summary>
    private static readonly CentroidSpectrum Fragments = new(new[] { 200.125, 300.25, 450.5 }, new[] { 1000.0, 3000.0, 2000.0 }, new[] { 0.0, 0.0, 0.0 });

    /// <summary>
    /// One configuration with a single CV parameter in each of four groups; the test reads the
    /// first, third and fourth back as base, analyzer and detector parameters.
    /// </summary>
    private static List<MzmlInstrumentConfiguration> Configurations() => new()
    {
        new MzmlInstrumentConfiguration(
            new List<MzmlCvParameter> { new("MS:1001742", "LTQ Orbitrap Velos") },
            new List<MzmlCvParameter> { new("MS:1000073", "electrospray ionization") },
            new List<MzmlCvParameter> { new("MS:1000484", "orbitrap") },
            new List<MzmlCvParameter> { new("MS:1000624", "inductive detector") })
    };

    /// <summary>
    /// Scans 1 and 3 are MS1 profile spectra, scan 2 an MS2 centroid spectrum with one HCD
    /// precursor; written with the writer's element methods, then indexed.
    /// </summary>
    private static string WriteThreeScanFile(TestFiles files, mzMLCompressionModes compression)
    {
        // Both paths stay inside the TestFiles folder, and tests that need the unindexed file open
        // plain.mzML by that name afterwards.
        string plain = files.PathOf("plain.mzML");
        string indexed = files.PathOf("indexed.mzML");
        var infos = new[]
        {
            new ScanInfo(1, 0.5) { Level = 1, PeakDataType = PeakDataType.Profile, DetectionType = DetectionType.FourierTransform, StartMz = 400, EndMz = 402 },
            new ScanInfo(2, 0.6)
            {
                Level = 2, PeakDataType = PeakDataType.Centroid, DetectionType = DetectionType.FourierTransform,
                Precursors = new List<IScanPrecursor> { new ScanPrecursor("HCD") { TargetMz = 400.5, IsolationWindowLowerOffset = 1, IsolationWindowUpperOffset = 1.5, CollisionEnergy = 30 } }
            },
            new ScanInfo(3, 0.7) { Level = 1, PeakDataType = PeakDataType.Profile, DetectionType = DetectionType.FourierTransform, StartMz = 400, EndMz = 402 },
        };
        // spectra[i] pairs with infos[i]: profiles at scale 1 and 3 for the MS1 scans, and the
        // fragments for scan 2.
        var spectra = new IMzSpectrum[] { Profile(1), Fragments, Profile(3) };

        using (var stream = File.Create(plain))
        using (var writer = new MzmlWriter(stream, Encoding.ASCII))
        {
            // Elements are opened and closed in nesting order, and the spectrum list start is
            // given the count 3 to match the spectra written after it.
            writer.WriteMzmlStartElement("test");
            writer.WriteMzmlFileDescription(files.PathOf("test.raw"));
            writer.WriteMzmlSoftwareList();
            writer.WriteMzmlInstrumentConfigurationList(Configurations());
            writer.WriteMzmlDataProcessingList(new Dictionary<string, Dictionary<string, string>> { ["deconvolution"] = new() { ["snr"] = "3" } });
            writer.WriteMzmlRunStartElement("test");
            writer.WriteMzmlSpectrumListStartElement(3);
            for (int i = 0; i < 3; i++)
            {
                // Each native id ends in its scan number, and the peak type passed matches that
                // scan's info.
                writer.WriteMzmlSpectrum($"controllerType=0 controllerNumber=1 scan={i + 1}", spectra[i], infos[i], infos[i].PeakDataType, compression);
            }
            writer.WriteMzmlSpectrumListEndElement();
            writer.WriteMzmlRunEndElement();
            writer.WriteMzmlEndElement();
        }

        // Writes an indexed copy and leaves the plain file in place.
        MzmlWriter.CreateIndexedMzml(plain, indexed, false);
        return indexed;
    }

    [Fact]
    public async Task WrittenMzml_ReadsBackScansPrecursorsConfigurationAndAverages()
    {
        using var files = new TestFiles();
        string path = WriteThreeScanFile(files, mzMLCompressionModes.Gzip);

        using var reader = await MzmlFileReader.Create(path, new Centroider(), new GridAverager());

        Assert.Equal((1, 3), (reader.FirstScanNumber, reader.LastScanNumber));

        var ms2 = await reader.GetScanInfo(2);
        Assert.Equal((2, 0.6, PeakDataType.Centroid), (ms2.Level, ms2.RetentionTime, ms2.PeakDataType));
        var precursor = ms2.Precursors.Single();
        Assert.Equal((400.5, "HCD", 1.0, 1.5, 30.0), (precursor.TargetMz, precursor.FragmentationMethodId, precursor.IsolationWindowLowerOffset, precursor.IsolationWindowUpperOffset, precursor.CollisionEnergy));
        // The width is the sum of the two offsets: 1 + 1.5 = 2.5.
        Assert.Equal(2.5, await reader.GetIsolationWindowWidth(2));

        // zlib-compressed 64-bit arrays come back exactly.
        var profile = await reader.GetProfileScanData(1);
        Assert.Equal(Profile(1).GetMz(), profile.GetMz());
        Assert.Equal(Profile(1).GetIntensity(), profile.GetIntensity());
        Assert.Equal(Fragments.GetMz(), (await reader.GetCentroidScanData(2)).GetMz());

        // A profile scan asked for as centroids goes through the centroider.
        var centroids = await reader.GetCentroidScanData(1);
        // Rounded to two places; the centroider gives exactly one centroid per Gaussian.
        Assert.Equal(new[] { 400.5, 401.2 }, centroids.GetMz().Select(x => Math.Round(x, 2)));

        // Averaging scans 1 and 3 (intensities x1 and x3) gives x2.
        var average = await reader.AverageProfile(new[] { 1, 3 });
        // Compared at the apex: the average of 1000 and 3000 is 2000, the maximum of Profile(2),
        // to six places.
        Assert.Equal(Profile(2).GetIntensity().Max(), average.GetIntensity().Max(), 6);

        var tic = await reader.GetTotalIonChromatogram();
        Assert.Equal(new[] { 1, 2, 3 }, tic.GetScanNumbers());
        // Scan 2's TIC equals the sum of its centroid intensities, 1000 + 3000 + 2000.
        Assert.Equal(Fragments.GetIntensity().Sum(), tic.GetIntensities()[1], 6);

        var configuration = (await reader.GetInstrumentConfigurations()).Single();
        Assert.Equal("LTQ Orbitrap Velos", configuration.BaseParameters.Single().Name);
        Assert.Equal("orbitrap", configuration.AnalyzerParameters.Single().Name);
        Assert.Equal("inductive detector", configuration.DetectorParameters.Single().Name);

        var processing = await reader.GetProcessingParameters();
        // The dictionary written as a data-processing entry comes back by name with its snr
        // parameter.
        Assert.Contains(processing, x => x.Name == "deconvolution" && x.Parameters.Any(p => p.Name == "snr" && p.Value == "3"));
    }

    [Fact]
    public async Task WrittenMzml_ReadsDottedNumbersUnderACommaCulture()
    {
        using var files = new TestFiles();
        string path = WriteThreeScanFile(files, mzMLCompressionModes.Gzip);
        // Saved so the finally block restores it even when an assertion fails, keeping the comma
        // culture from reaching later code on this thread.
        var previous = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
        // With the separators swapped, a culture-sensitive parse of 0.6 would misread it, so the
        // expected values hold only if the reader parses the file's numbers invariantly.
        CultureInfo.CurrentCulture = comma;
        try
        {
            using var reader = await MzmlFileReader.Create(path, new Centroider(), new GridAverager());
            var ms2 = await reader.GetScanInfo(2);
            Assert.Equal((0.6, 400.5, 1.5), (ms2.RetentionTime, ms2.Precursors.Single().TargetMz, ms2.Precursors.Single().IsolationWindowUpperOffset));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Theory]
    [InlineData(mzMLCompressionModes.MsNumpress)]
    [InlineData(mzMLCompressionModes.MsNumpressZlib)]
    public async Task ConvertToMzml_WithNumpressAndChromatogram_RoundTrips(mzMLCompressionModes compression)
    {
        using var files = new TestFiles();
        string source = WriteThreeScanFile(files, mzMLCompressionModes.Gzip);
        string target = files.PathOf("converted.mzML");

        using (var reader = await MzmlFileReader.Create(source, new Centroider(), new GridAverager()))
        {
            // ensureCentroid turns scans 1 and 3 into centroid data in the output, and
            // createChromatogram writes a TIC chromatogram into the file.
            await MzmlWriter.ConvertToMzml(reader, source, target, new Centroider(), ensureCentroid: true, compressionMode: compression, createChromatogram: true);
        }

        using var converted = await MzmlFileReader.Create(target, new Centroider(), new GridAverager());
        Assert.Equal((1, 3), (converted.FirstScanNumber, converted.LastScanNumber));

        // Every scan is now centroid data; numpress keeps m/z to well under a ppm.
        Assert.Equal(PeakDataType.Centroid, (await converted.GetScanInfo(1)).PeakDataType);
        var fragments = await converted.GetCentroidScanData(2);
        // Numpress is lossy, so m/z values are compared to four decimal places and intensities to
        // whole numbers.
        Assert.All(fragments.GetMz().Zip(Fragments.GetMz()), p => Assert.Equal(p.Second, p.First, 4));
        Assert.All(fragments.GetIntensity().Zip(Fragments.GetIntensity()), p => Assert.Equal(p.Second, p.First, 0));
        Assert.Equal("HCD", (await converted.GetScanInfo(2)).Precursors.Single().FragmentationMethodId);

        // The written TIC chromatogram is read from the file.
        var tic = await converted.GetTotalIonChromatogram();
        // The times are the scans' retention times 0.5, 0.6 and 0.7.
        Assert.Equal(new[] { 0.5, 0.6, 0.7 }, tic.GetTimes());
        Assert.Equal(3, tic.GetIntensities().Length);
    }

    [Fact]
    public async Task ConvertSingleSpectrumToMzml_WritesOneScan()
    {
        using var files = new TestFiles();
        string target = files.PathOf("single.mzML");

        // No scan info is given, yet the file still gets a single scan numbered 1.
        await MzmlWriter.ConvertSingleSpectrumToMzml(Profile(1), null, target, false, mzMLCompressionModes.MsNumpress, Configurations());

        using var reader = await MzmlFileReader.Create(target, new Centroider(), new GridAverager());
        Assert.Equal((1, 1), (reader.FirstScanNumber, reader.LastScanNumber));
        var profile = await reader.GetProfileScanData(1);
        // All 201 grid points are kept.
        Assert.Equal(Profile(1).GetMz().Length, profile.Length);
        // The highest point sits at 400.5, compared to four places because numpress stores m/z
        // inexactly.
        Assert.Equal(400.5, profile.GetMz()[Array.IndexOf(profile.GetIntensity(), profile.GetIntensity().Max())], 4);
    }

    [Fact]
    public async Task ConvertedMzml_IndexOffsetsPointAtTheirElements()
    {
        using var files = new TestFiles();
        string target = files.PathOf("single.mzML");
        await MzmlWriter.ConvertSingleSpectrumToMzml(Profile(1), null, target, false, mzMLCompressionModes.MsNumpress, Configurations());

        // One character per byte, the byte-order mark included.
        string text = Encoding.ASCII.GetString(File.ReadAllBytes(target));
        // Captures the number in each spectrum offset and in indexListOffset; with one spectrum
        // there are two.
        var offsets = Regex.Matches(text, "<(?:offset idRef=\"[^\"]*\"|indexListOffset)>(\\d+)<").Select(m => int.Parse(m.Groups[1].Value));
        // The ten characters at each offset must open the element that offset names.
        Assert.Equal(new[] { "<spectrum ", "<indexList" }, offsets.Select(o => text.Substring(o, 10)));
    }

    [Fact]
    public async Task FileWithoutIndex_IsIndexedWhenAskedAndRefusedOtherwise()
    {
        using var files = new TestFiles();
        // Only the plain, unindexed file is used; the returned indexed path is ignored.
        WriteThreeScanFile(files, mzMLCompressionModes.Gzip);
        string plain = files.PathOf("plain.mzML");

        // With calculateIndices true the reader builds the offsets itself instead of refusing the
        // file.
        using (var reader = await MzmlFileReader.Create(plain, new Centroider(), new GridAverager(), calculateIndices: true))
        {
            Assert.Equal(3, reader.LastScanNumber);
        }
        await Assert.ThrowsAsync<NoMzmlIndicesException>(() => MzmlFileReader.Create(plain, new Centroider(), new GridAverager(), calculateIndices: false));
    }

    [Fact]
    public async Task FileWithoutIndex_IsIndexedPastItsFirstMegabyte()
    {
        using var files = new TestFiles();
        WriteThreeScanFile(files, mzMLCompressionModes.Gzip);
        string plain = files.PathOf("plain.mzML");
        // A comment of 1,100,000 characters before the run element pushes every spectrum past
        // 1,048,576 bytes, so the offsets found must lie beyond the first megabyte.
        File.WriteAllText(plain, File.ReadAllText(plain).Replace("<run ", "<!--" + new string('x', 1_100_000) + "-->\n<run "));

        using var reader = await MzmlFileReader.Create(plain, new Centroider(), new GridAverager(), calculateIndices: true);
        Assert.Equal((1, 3), (reader.FirstScanNumber, reader.LastScanNumber));
        // Scan 3's full profile must still match after the shift.
        Assert.Equal(Profile(3).GetIntensity(), (await reader.GetProfileScanData(3)).GetIntensity());
    }
}
