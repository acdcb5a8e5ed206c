/*
 * Checks the binary raw-file reader against a file built byte by byte in memory. WriteRawFile
 * writes each record in sequence and leaves placeholders for three addresses that are only known
 * later: the data start, the run header and the scan index. It patches them into the finished
 * array. WriteMethodFile builds the embedded OLE compound file with OpenMcdf. The first test reads
 * back dates, scan metadata, spectra, chromatograms, logs, the method text and the exported method
 * bytes and compares each with what was written; the second changes only the version field and
 * expects the reader to refuse the file.
 */
using System.Text;
using OpenMcdf;
using TopDown.IO.Raw;
using Xunit;

namespace TopDown.IO.Tests;

public class BinaryRawReaderTests
{
    /// <summary>
    /// Writes a version-57 raw file with the records the reader parses: file header, sample row,
    /// file info with an OLE method file, two scan packets (an MS1 scan with profile and centroid
    /// data, an MS2 centroid scan), the run header, instrument details and log, error log, two
    /// scan-event templates, tune log and the scan index.
    /// </summary>
    private static byte[] WriteRawFile(byte[] methodFile)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);

        // Each string is an int count of UTF-16 characters followed by their bytes, so an empty
        // string is just a zero int.
        void Str(string s) { w.Write(s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        void Zeros(int n) { w.Write(new byte[n]); }

        // File header: the version sits at byte 36; the sample row starts at 1356.
        w.Write((ushort)0xA101);
        // Two bytes plus 34 zeros put the version int at byte 36, the offset the second test
        // overwrites.
        Zeros(34);
        w.Write(57);
        // Pads from wherever the header ended up to 1356, so the sample row starts at that offset
        // regardless of the fields above.
        Zeros(1356 - (int)ms.Position);

        // Sample row (version < 60), autosampler info.
        Zeros(64);
        for (int i = 0; i < 11; i++) Str("");
        // The twelfth string of the sample row, which the test expects back as FilePath.
        Str("sample.raw");
        for (int i = 0; i < 4; i++) Str("");
        Zeros(8);
        Zeros(20);
        Str("");

        // File info: has method, acquisition date, the data address, then the device table whose
        // first MS device (type 0) points at its run header.
        w.Write(1);
        // Eight ushort fields in SYSTEMTIME order (year, month, day of week, day, hour, minute,
        // second, milliseconds); the expected date in the test shows that the third value is not
        // used as the day.
        foreach (ushort v in new ushort[] { 2024, 5, 5, 17, 13, 45, 30, 0 }) w.Write(v);
        w.Write(0u);
        // Position of a zero placeholder for the data address, which is patched once the scan
        // packets have been written.
        long dataAddressAt = ms.Position;
        w.Write(0u);
        Zeros(8);
        // Each device entry is an int type, an int and a uint address (12 bytes); the first entry
        // starts here, so its address field lies 8 bytes on and is patched later with the run
        // header position.
        long runHeaderAddressAt = ms.Position + 8;
        // Sixty-four entries, of which only the first has type 0 and the rest -1, so exactly one
        // entry carries type 0.
        for (int i = 0; i < 64; i++) { w.Write(i == 0 ? 0 : -1); w.Write(0); w.Write(0u); }

        // Method info and the OLE method file.
        Zeros(1356);
        // The method file's byte count comes first, but its bytes follow only after the path and
        // the instrument names.
        w.Write(methodFile.Length);
        Str(@"C:\methods\topdown.meth");
        // One instrument entry: a display name, then the storage name used inside the method file;
        // the test reads the method text back keyed by the display name.
        w.Write(1);
        Str("Orbitrap MS");
        Str("LTQ");
        w.Write(methodFile);

        // Scan packets.
        uint dataAddress = (uint)ms.Position;
        // Scan 1: two profile chunks of three bins on a 500 + 0.01 * bin axis, two centroids.
        w.Write(1u); w.Write(16u); w.Write(5u); w.Write(0u); w.Write(2u); w.Write(0u); w.Write(0u); w.Write(0u);
        w.Write(400f); w.Write(2000f);
        // Axis origin 500.0 and step 0.01 as doubles, then the chunk count 2.
        w.Write(500.0); w.Write(0.01); w.Write(2u); w.Write(300u);
        // The first chunk starts at bin 10 with three intensities, giving m/z 500 + 0.01 * 10 =
        // 500.10, then 500.11 and 500.12, as the profile assertion expects.
        w.Write(10); w.Write(3); w.Write(100f); w.Write(300f); w.Write(100f);
        // The second chunk starts at bin 100, giving 501.00 to 501.02.
        w.Write(100); w.Write(3); w.Write(50f); w.Write(150f); w.Write(50f);
        // Two centroids stored as floats; the test casts them back to float because 500.11f is not
        // exactly 500.11 as a double.
        w.Write(2); w.Write(500.11f); w.Write(300f); w.Write(501.01f); w.Write(150f);
        // Four bytes for each of the two centroids.
        for (int i = 0; i < 2; i++) { w.Write((ushort)0); w.Write((byte)0); w.Write((byte)0); }
        // Scan index offsets are relative to the data address, so scan 1 sits at 0 and scan 2 at
        // this difference.
        uint scan2Offset = (uint)ms.Position - dataAddress;
        // Scan 2: centroids only.
        w.Write(1u); w.Write(0u); w.Write(7u); w.Write(0u); w.Write(0u); w.Write(0u); w.Write(0u); w.Write(0u);
        w.Write(100f); w.Write(1600f);
        // Three centroids and no profile chunks, so asking for this scan's profile throws
        // NoProfileSpectrumException in the test.
        w.Write(3); w.Write(200.5f); w.Write(1000f); w.Write(300.25f); w.Write(2500f); w.Write(450.75f); w.Write(800f);

        // Run header (7408 bytes for versions 49 to 63).
        long runHeaderAddress = ms.Position;
        // A zero-filled header of the size given above; only the fields set through Put are
        // non-zero.
        var header = new byte[7408];
        void Put(int offset, byte[] bytes) => Array.Copy(bytes, 0, header, offset, bytes.Length);
        Put(8, BitConverter.GetBytes(1u));
        Put(12, BitConverter.GetBytes(2u));
        Put(16, BitConverter.GetBytes(1u));
        Put(20, BitConverter.GetBytes(1u));
        // The data address again, this time inside the run header.
        Put(32, BitConverter.GetBytes(dataAddress));
        Put(56, BitConverter.GetBytes(400.0));
        Put(64, BitConverter.GetBytes(2000.0));
        Put(72, BitConverter.GetBytes(0.5));
        Put(80, BitConverter.GetBytes(0.6));
        Put(3712, BitConverter.GetBytes(60000.0));
        // Remembered so the scan-index address can be patched at header offset 28 once the index
        // has been written.
        long headerAt = ms.Position;
        w.Write(header);

        // Instrument details and log (one entry: retention time, temperature).
        Zeros(12);
        foreach (var s in new[] { "Orbitrap Fusion", "Fusion", "FSN001", "3.0", "1.0", "", "m/z", "Relative Abundance" }) Str(s);
        // One log field described by two uints and its label, then one entry of a float time and a
        // float value; the test reads 25.5 back under time 0.5.
        w.Write(1u); w.Write(10u); w.Write(4u); Str("Temperature");
        w.Write(0.5f); w.Write(25.5f);

        // Error log, scan-event templates, scan header (headers only), tune log.
        Zeros(4);
        // One error entry, a time and a message, read back through GetErrorLog.
        w.Write(0.55f); Str("Spray unstable");
        w.Write(1);
        w.Write(2);
        // Writes one scan-event template: an 80-byte preamble whose bytes 5 and 6 carry the peak
        // type and MS level, the precursor block, a count of 1 with the low and high bounds, then
        // trailing empty fields. Scan index entries pick a template by number, which is how scan 1
        // becomes profile MS1 and scan 2 centroid MS2.
        void Template(int peakType, int level, Action precursors, double low, double high)
        {
            var preamble = new byte[80];
            preamble[5] = (byte)peakType;
            preamble[6] = (byte)level;
            w.Write(preamble);
            precursors();
            w.Write(1u); w.Write(low); w.Write(high);
            w.Write(0u);
            w.Write(0u);
            Str("");
        }
        Template(0, 1, () => w.Write(0u), 400, 2000);
        // One precursor: m/z 800.4, isolation width 3.0 (expected back as 1.5 on each side) and
        // collision energy 30.
        Template(1, 2, () => { w.Write(1u); w.Write(800.4); w.Write(3.0); w.Write(30.0); w.Write(11u); w.Write(0u); }, 100, 1600);
        w.Write(0u);
        // Tune log with one field and one double value; the test reads 3.5 back under key 1.
        w.Write(1u); w.Write(11u); w.Write(8u); Str("Spray Voltage");
        w.Write(3.5);

        // Scan index: offset, template, scan number, time, TIC, base peak.
        long scanIndexAddress = ms.Position;
        // Scan 1 uses template 0 at offset 0 and scan 2 uses template 1 at its packet offset; the
        // TIC and base-peak numbers here are what the chromatograms return, not sums over the
        // packet data.
        foreach (var (offset, template, number, time, tic, baseIntensity, baseMz) in new[] { (0u, 0, 1u, 0.5, 1000.0, 300.0, 500.11), (scan2Offset, 1, 2u, 0.6, 4300.0, 2500.0, 300.25) })
        {
            // Each entry: offset, a zero, template, scan number and two zeros, then six doubles of
            // which the last two are zero.
            w.Write(offset); w.Write(0u); w.Write(template); w.Write(number); w.Write(0u); w.Write(0u);
            w.Write(time); w.Write(tic); w.Write(baseIntensity); w.Write(baseMz); w.Write(0.0); w.Write(0.0);
        }

        // Patch the addresses.
        w.Flush();
        // Patching is done on the array after Flush because each address points at a record
        // written after its field.
        var bytes = ms.ToArray();
        BitConverter.GetBytes((uint)runHeaderAddress).CopyTo(bytes, runHeaderAddressAt);
        BitConverter.GetBytes(dataAddress).CopyTo(bytes, dataAddressAt);
        // The scan-index address lives at offset 28 of the run header.
        BitConverter.GetBytes((uint)scanIndexAddress).CopyTo(bytes, headerAt + 28);
        return bytes;
    }

    private static byte[] WriteMethodFile(string text)
    {
        var ms = new MemoryStream();
        // The root is disposed before ToArray, so the array includes whatever the compound file
        // writes when it closes.
        using (var root = RootStorage.Create(ms))
        {
            // The storage name matches the second instrument string written in WriteRawFile; its
            // Text stream carries the UTF-16 text the test expects back.
            var storage = root.CreateStorage("LTQ");
            using var stream = storage.CreateStream("Text");
            stream.Write(Encoding.Unicode.GetBytes(text));
        }
        return ms.ToArray();
    }

    [Fact]
    public async Task RawFile_GivesScanInfosSpectraChromatogramLogsAndMethodText()
    {
        byte[] method = WriteMethodFile("Top-down method: 120k MS1, HCD MS2");
        using var reader = await BinaryRawReader.Create(new StreamSubStreamFactory(new MemoryStream(WriteRawFile(method))));

        Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), reader.DateAcquired);
        Assert.Equal("sample.raw", reader.FilePath);
        Assert.Equal((1, 2), (reader.FirstScanNumber, reader.LastScanNumber));
        Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), reader.DateAcquired);

        var ms1 = await reader.GetScanInfo(1);
        Assert.Equal((1, PeakDataType.Profile, 0.5, 400.0, 2000.0), (ms1.Level, ms1.PeakDataType, ms1.RetentionTime, ms1.StartMz, ms1.EndMz));
        var ms2 = await reader.GetScanInfo(2);
        Assert.Equal((2, PeakDataType.Centroid), (ms2.Level, ms2.PeakDataType));
        var precursor = ms2.Precursors.Single();
        // Both offsets are half of the isolation width 3.0 written in the template.
        Assert.Equal((800.4, "HCD", 1.5, 1.5, 30.0), (precursor.TargetMz, precursor.FragmentationMethodId, precursor.IsolationWindowLowerOffset, precursor.IsolationWindowUpperOffset, precursor.CollisionEnergy));

        var centroids = await reader.GetCentroidScanData(2);
        Assert.Equal(new[] { 200.5, 300.25, 450.75 }, centroids.GetMz());
        Assert.Equal(new[] { 1000.0, 2500.0, 800.0 }, centroids.GetIntensity());
        Assert.Equal(new[] { 500.11f, 501.01f }, (await reader.GetCentroidScanData(1)).GetMz().Select(x => (float)x));

        // Each profile chunk gets a zero point on either side; bins become 500 + 0.01 * bin.
        var profile = await reader.GetProfileScanData(1);
        // Rounded to two places to absorb the floating-point error in 500 + 0.01 * bin; the
        // zero-intensity points sit one step outside the chunk bins.
        Assert.Equal(new[] { 500.09, 500.10, 500.11, 500.12, 500.13, 500.99, 501.00, 501.01, 501.02 }, profile.GetMz().Select(x => Math.Round(x, 2)));
        Assert.Equal(new[] { 0.0, 100, 300, 100, 0, 0, 50, 150, 50 }, profile.GetIntensity());
        // Scan 2 has no profile chunks, so its profile data is refused.
        await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(2));

        var tic = await reader.GetTotalIonChromatogram();
        // Both chromatograms take their values from the scan index entries.
        Assert.Equal(new[] { 1000.0, 4300.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 0.5, 0.6 }, tic.GetTimes());
        Assert.Equal(new[] { 300.0, 2500.0 }, (await reader.GetBasePeakChromatogram()).GetIntensities());

        Assert.Equal("Spray unstable", reader.GetErrorLog().Single().Message);
        // The instrument log is keyed by the float time written with each entry.
        Assert.Equal(25.5f, reader.GetInstrumentLog().Data[0.5f].Single().Value);
        Assert.Equal(3.5, reader.GetTuneLog().Data[1].Single().Value);

        Assert.True(reader.HasMethodFile);
        var text = await reader.GetTextFromMethodFile();
        Assert.Equal("Top-down method: 120k MS1, HCD MS2", text["Orbitrap MS"]);

        using var files = new TestFiles();
        await reader.ExportMethodFile(files.PathOf("exported.meth"));
        // The export must reproduce the embedded compound file byte for byte.
        Assert.Equal(method, File.ReadAllBytes(files.PathOf("exported.meth")));
    }

    [Fact]
    public async Task FileOfUnsupportedVersion_IsRefused()
    {
        var bytes = WriteRawFile(WriteMethodFile("x"));
        // Only the version int at byte 36 changes and everything else is the valid file from
        // above, so the refusal comes from the version alone.
        BitConverter.GetBytes(50).CopyTo(bytes, 36);

        await Assert.ThrowsAsync<TopDownException>(() => BinaryRawReader.Create(new StreamSubStreamFactory(new MemoryStream(bytes))));
    }
}
