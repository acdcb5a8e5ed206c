/*
 * Parses a binary instrument run file read through byte-range streams from an ISubStreamFactory.
 * It serves scan metadata, profile and centroid spectra, averaged profiles, chromatograms, logs
 * and an embedded method file. Create reads the fixed-layout file start. It then walks the run
 * header region with one sequential BinaryReader, in this order: run header, instrument log, error
 * log, scan event templates, scan parameter headers, tune log, scan index table, per-scan events,
 * and finally the deferred scan parameter data; each step depends on the reader position the
 * previous one leaves. The resulting ScanIndexEvent array holds, for each scan, its data offset,
 * chromatogram values, decoded event fields and m/z calibration coefficients. Spectrum methods
 * then fetch each scan's packet by its offset, decode its header, profile bins, peak list,
 * descriptors and noise triplets, and convert frequency bins to m/z through GetMzFromKhz.
 */
using System.Collections.Concurrent;
using OpenMcdf;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using TopDown.IO.Raw;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;
using TopDown.Tools;

namespace TopDown.IO.Raw;

/// <summary>
/// Instances come only from Create, since the constructor is private. Scan numbers are 1-based
/// throughout and map to _scanIndices[scanNumber - 1].
/// </summary>
public class BinaryRawReader : IInstrumentDataFileReader, IInstrumentSpectralAverager
{
    /// <summary>
    /// Format version taken from the file header during Create.
    /// </summary>
    private readonly int _version;
    /// <summary>
    /// Supplies the byte-range streams for every read after Create, including spectra and the
    /// method file; Dispose disposes it.
    /// </summary>
    private ISubStreamFactory _subStreamFactory;
    private readonly RunHeader _runHeader;
    /// <summary>
    /// One entry per scan, in file order; scan n lives at index n - 1. An entry's offset, together
    /// with the next entry's offset, bounds that scan's packet.
    /// </summary>
    private readonly ScanIndexEvent[] _scanIndices;
    private readonly GenericDataLog _instrumentLog;
    private readonly IList<ErrorLogEntry> _errorLog;
    /// <summary>
    /// Scan parameter log. Its header table is read during the run header walk, but its records are
    /// read only after the scan index and events, at the end of Create.
    /// </summary>
    private readonly GenericDataLog _scanHeader;
    private readonly GenericDataLog _tuneLog;
    /// <summary>
    /// Null when the file's method flag is not set; HasMethodFile and the method-file exports test
    /// it.
    /// </summary>
    private readonly RawMethodInfo? _methodInfo;

    /// <summary>
    /// Only copies the parsed pieces; all reading happens in Create. FilePath comes from the sample
    /// file name stored inside the file, not from the path the stream was opened with.
    /// </summary>
    private BinaryRawReader(RawFileInfo fileInfo, ISubStreamFactory subStreamFactory, RunHeader runHeader,
        ScanIndexEvent[] scanIndices, int firstScanNumber, int lastScanNumber, GenericDataLog instrumentLog,
        IList<ErrorLogEntry> errorLog, GenericDataLog scanHeader, GenericDataLog tuneLog)
    {
        _version = fileInfo.Version;
        _subStreamFactory = subStreamFactory;
        _runHeader = runHeader;
        _scanIndices = scanIndices;
        _instrumentLog = instrumentLog;
        _errorLog = errorLog;
        _scanHeader = scanHeader;
        _tuneLog = tuneLog;
        _methodInfo = fileInfo.MethodInfo;
        FirstScanNumber = firstScanNumber;
        LastScanNumber = lastScanNumber;
        FilePath = fileInfo.FileName;
        DateAcquired = fileInfo.DateTime;
    }

    /// <summary>
    /// Parses the whole metadata region up front; spectra are read lazily later. The steps below
    /// share one BinaryReader over a stream that runs from the run header address to the end of the
    /// file, so their order must not change: each step leaves the position where the next section
    /// begins. Throws TopDownException for versions below 57 or when no data device entry exists.
    /// </summary>
    public static async Task<BinaryRawReader> Create(ISubStreamFactory factory,
        CancellationToken cancellationToken = default)
    {
        var fileInfo = await ReadFileStart(factory);
        // GetTotalLength returns a nullable, so .Value throws InvalidOperationException when the
        // factory cannot report a length.
        var totalLength = (await factory.GetTotalLength(cancellationToken)).Value;
        // For example, a total length of 10,000,000 with the header at 9,000,000 gives a
        // 1,000,000-byte stream covering the run header and everything after it.
        var runHeaderLength = totalLength - (long)fileInfo.RunHeaderAddress;

        await using var runHeaderStream =
            await factory.GetStream((long)fileInfo.RunHeaderAddress, runHeaderLength, cancellationToken);

        using var reader = new BinaryReader(runHeaderStream);

        var runHeader = ReadRunHeader(reader, fileInfo);

        // The instrument identity strings are discarded here; only the instrument log is kept.
        var (_, instrumentLog) = ReadInstrumentDetails(reader, runHeader);
        var (errorLog, scanParam, tuneLog, scanEventTemplates) =
            ReadScanAndTuneLogHeaders(reader, runHeader, fileInfo.Version);
        var scanIndices = ReadIndexesAndEvents(reader, runHeader, fileInfo.Version, scanEventTemplates,
            cancellationToken);

        // Scan parameter records follow the scan events, so their data is filled here from
        // wherever ReadIndexesAndEvents left the reader.
        scanParam.PopulateData(reader);

        // The first scan is fixed at 1 and the last at the run header's scan count, whatever its
        // FirstScan field holds.
        return new BinaryRawReader(fileInfo, factory, runHeader, scanIndices, 1, (int)runHeader.ScanCount,
            instrumentLog, errorLog, scanParam, tuneLog);
    }

    /// <summary>
    /// Divides by 1024 twice and formats with two decimals in the current culture. A null size
    /// prints 0.00 MB, and 1,572,864 bytes prints 1.50 MB.
    /// </summary>
    internal static string FormatMegabytes(long? bytes)
    {
        return $"{(bytes / 1024.0 / 1024.0).GetValueOrDefault():n2} MB";
    }

    /// <summary>
    /// Same format for an unsigned size, converted to long before dividing.
    /// </summary>
    internal static string FormatMegabytes(ulong bytes)
    {
        return $"{((long)bytes / 1024.0 / 1024.0):n2} MB";
    }

    /// <summary>
    /// Prints to the console each section's size, taken as the difference between consecutive
    /// section addresses, and its share of the total length. For example, a 2 MB scan index in a
    /// 100 MB file shows about 2.00 %.
    /// </summary>
    private static async Task ReportSizePercentages(ISubStreamFactory factory, RawFileInfo rawFileInfo,
        RunHeader runHeader)
    {
        var totalLength = (await factory.GetTotalLength()).Value;

        Console.WriteLine("Total Size:\t" + FormatMegabytes(totalLength));
        Console.WriteLine(
            $"File Start:\t{FormatMegabytes(rawFileInfo.MethodInfo?.StartLocation)}\t\t{(double?)rawFileInfo.MethodInfo?.StartLocation / totalLength:p2}");
        Console.WriteLine(
            $"Method File:\t{FormatMegabytes(rawFileInfo.MethodInfo?.Size)}\t\t{(double?)rawFileInfo.MethodInfo?.Size / totalLength:p2}");
        Console.WriteLine($"Data Payload:\t{FormatMegabytes(runHeader.OwnAddress - runHeader.DataAddress)}\t{(double)(long)(runHeader.OwnAddress - runHeader.DataAddress) / totalLength:p2}");
        Console.WriteLine($"Run Header:\t{FormatMegabytes(runHeader.InstrumentLogHeaderAddress - runHeader.OwnAddress)}\t\t{(double)(runHeader.InstrumentLogHeaderAddress - runHeader.OwnAddress) / totalLength:p2}");
        Console.WriteLine($"Status Log:\t{FormatMegabytes(runHeader.ErrorLogAddress - runHeader.InstrumentLogHeaderAddress)}\t\t{(double)(runHeader.ErrorLogAddress - runHeader.InstrumentLogHeaderAddress) / totalLength:p2}");
        Console.WriteLine($"Err+Tune:\t{FormatMegabytes(runHeader.ScanIndexAddress - runHeader.ErrorLogAddress)}\t\t{(double)(runHeader.ScanIndexAddress - runHeader.ErrorLogAddress) / totalLength:p2}");
        Console.WriteLine(
            $"Scan Index:\t{FormatMegabytes(totalLength - (long)runHeader.ScanIndexAddress)}\t\t{(double?)(totalLength - (long)runHeader.ScanIndexAddress) / totalLength:p2}");
    }

    /// <summary>
    /// Reads the file preamble from the first 8 KiB: the header, the sequence row, the block
    /// SkipASInfo passes over, the address table and the optional method table. Every helper
    /// advances the same reader, so they must run in this order, and all of their reads have to fit
    /// inside that 8 KiB window.
    /// </summary>
    private static async Task<RawFileInfo> ReadFileStart(ISubStreamFactory chunkProvider)
    {
        var stream = await chunkProvider.GetStream(0, 8 * 1024);
        using var reader = new BinaryReader(stream);

        var version = ReadFileHeader(reader);
        var nameOfSampleFile = SkipSeqRow(reader, version);
        SkipASInfo(reader);
        var (dateTime, dataStreamAddress, runHeaderAddress, hasMethod) = ReadRawFileInfo(reader, version);
        // The method table, when the flag is set, starts exactly where ReadRawFileInfo leaves the
        // reader.
        var methodInfo = hasMethod ? ReadMethodInfo(reader) : null;

        return new RawFileInfo(version, nameOfSampleFile, dateTime, runHeaderAddress, dataStreamAddress, methodInfo);
    }

    /// <summary>
    /// Skips 1356 bytes, then reads the embedded method's byte length, its path and a count of
    /// display-name/storage-name pairs. The method bytes are taken to start right after this table,
    /// so StartLocation is the reader position on return. Because the preamble stream starts at
    /// file offset 0, that position is an absolute file offset. A repeated display name keeps the
    /// last storage name.
    /// </summary>
    private static RawMethodInfo ReadMethodInfo(BinaryReader reader)
    {
        reader.Skip<byte>(1356);
        var fileLength = reader.ReadInt32();
        var filePath = reader.ReadUnicodeString();
        var nameCount = reader.ReadInt32();

        var storageNames = new Dictionary<string, string>();

        for (var i = 0; i < nameCount; i++)
        {
            var displayName = reader.ReadUnicodeString();
            var name = reader.ReadUnicodeString();
            storageNames[displayName] = name;
        }

        return new RawMethodInfo(reader.BaseStream.Position, fileLength, filePath, storageNames);
    }

    /// <summary>
    /// Reads one ushort, skips 34 bytes and takes the version from the int at offset 36. It then
    /// jumps to absolute offset 1356, where the sequence row starts, so the rest of the header is
    /// never parsed.
    /// </summary>
    private static int ReadFileHeader(BinaryReader reader)
    {
        reader.ReadUInt16();
        reader.BaseStream.Seek(34, SeekOrigin.Current);
        var version = reader.ReadInt32();
        reader.BaseStream.Seek(1356, SeekOrigin.Begin);
        return version;
    }

    /// <summary>
    /// Passes over 64 bytes and 11 strings, keeps the 12th string as the sample file name, then
    /// skips 4 more strings and 8 bytes. Versions 60 and up add 14 strings and an int. The kept
    /// name is later exposed as FilePath.
    /// </summary>
    private static string SkipSeqRow(BinaryReader reader, int version)
    {
        reader.SkipBytes(64);
        reader.SkipStrings(11);
        var nameOfSampleFile = reader.ReadUnicodeString();
        reader.SkipStrings(4);
        reader.Skip<ulong>();
        if (version >= 60)
        {
            reader.SkipStrings(14);
            reader.Skip<int>();
        }

        return nameOfSampleFile;
    }

    /// <summary>
    /// Passes over five uints and one string.
    /// </summary>
    private static void SkipASInfo(BinaryReader reader)
    {
        reader.Skip<uint>(5);
        reader.SkipStrings(1);
    }

    /// <summary>
    /// Reads the method flag and the acquisition time, then the address table, whose layout depends
    /// on the version. Version 64 and up uses 64-bit addresses; 57 to 63 uses 32-bit ones; anything
    /// older throws. In both layouts the data address is the first of 64 device entries whose type
    /// is 0; later type-0 entries are ignored, and finding none throws.
    /// </summary>
    private static Tuple<DateTime?, ulong, ulong, bool> ReadRawFileInfo(BinaryReader reader, int version)
    {
        // Only a stored value of exactly 1 counts as having a method file.
        var hasMethodFile = reader.ReadInt32() == 1;
        // Eight ushorts in the order year, month, day of week, day, hour, minute, second,
        // millisecond; the day of week is read and dropped.
        var year = reader.ReadUInt16();
        var monthInYeard = reader.ReadUInt16();
        reader.ReadUInt16(); //dayOfWeek
        var day = reader.ReadUInt16();
        var hour = reader.ReadUInt16();
        var minute = reader.ReadUInt16();
        var second = reader.ReadUInt16();
        var millisecond = reader.ReadUInt16();
        DateTime? dateTime = null;
        // A zero year means no time was recorded and leaves DateAcquired null; any other
        // out-of-range field makes the DateTime constructor throw.
        if (year > 0) dateTime = new DateTime(year, monthInYeard, day, hour, minute, second, millisecond);

        if (version >= 64)
        {
            reader.Skip<uint>(7);
            reader.SeekFromCurrent(760);

            var runHeaderAddress = reader.ReadUInt64();

            ulong? dataAddress = null;
            // Each entry here is 16 bytes: the type, an ignored int and a 64-bit address.
            for (var i = 0; i < 64; i++)
            {
                var virtualDeviceType = reader.ReadInt32();
                reader.ReadInt32();
                var address = reader.ReadUInt64();
                if (virtualDeviceType == 0 && dataAddress == null) dataAddress = address;
            }

            if (dataAddress == null) throw new TopDownException("Couldn't find MS data.");

            // Version 65 and up carries 16 extra bytes. Six strings follow in both cases and leave
            // the reader at the method table.
            if (version >= 65) reader.SkipBytes(16);
            reader.SkipStrings(6);

            return Tuple.Create(dateTime, runHeaderAddress, dataAddress.Value, hasMethodFile);
        }

        if (version >= 57)
        {
            reader.Skip<uint>();
            var runHeaderAddress = reader.ReadUInt32();
            reader.Skip<uint>(2);
            ulong? dataAddress = null;
            // Entries here are 12 bytes, because the address is 32-bit.
            for (var i = 0; i < 64; i++)
            {
                var virtualDeviceType = reader.ReadInt32();
                reader.ReadInt32();
                var address = reader.ReadUInt32();
                if (virtualDeviceType == 0 && dataAddress == null) dataAddress = address;
            }

            if (dataAddress == null) throw new TopDownException("Couldn't find MS data.");

            return Tuple.Create(dateTime, (ulong)runHeaderAddress, dataAddress.Value, hasMethodFile);
        }

        throw new TopDownException("Unsupported version.");
    }

    /// <summary>
    /// The 32-bit address fields read first are overwritten by the 64-bit copies that version 64
    /// and up appends. The fixed struct length per version (7576 or 7408 bytes) is used only to
    /// compute the address just past the header; the reader's position afterwards is whatever these
    /// reads consumed. Versions below 49 throw a plain Exception.
    /// </summary>
    private static RunHeader ReadRunHeader(BinaryReader reader, RawFileInfo fileInfo)
    {
        long structLength;
        switch (fileInfo.Version)
        {
            case >= 64:
                structLength = 7576;
                break;
            case >= 49:
                structLength = 7408;
                break;
            default:
                throw new Exception("Version Not Supported");
        }

        reader.Skip<int>(2);
        var firstScan = reader.ReadUInt32();
        var scanCount = reader.ReadUInt32();
        var numberInstrumentLogEntries = reader.ReadUInt32();
        var numberOfErrors = reader.ReadUInt32();
        reader.Skip<int>();
        ulong scanIndexAddress = reader.ReadUInt32();
        ulong dataAddress = reader.ReadUInt32();
        ulong instrumentLogAddress = reader.ReadUInt32();
        ulong errorLogAddress = reader.ReadUInt32();
        reader.Skip<int>();
        var nl = reader.ReadDouble();
        var lowMass = reader.ReadDouble();
        var highMass = reader.ReadDouble();
        var startTime = reader.ReadDouble();
        var endTime = reader.ReadDouble();
        reader.Skip<int>(5);
        reader.Skip<double>(3);
        reader.Skip<byte>(456);
        reader.ReadInt32();
        reader.Skip<byte>(2 * 1560);
        var resolution = reader.ReadDouble();
        reader.ReadDouble();
        reader.Skip<byte>(910 * 4);
        ulong scanTrailerAddress = reader.ReadUInt32();
        ulong scanParamsAddress = reader.ReadUInt32();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.Skip<int>(5);

        // From version 64 on, these 64-bit addresses replace the 32-bit ones read above.
        if (fileInfo.Version >= 64)
        {
            scanIndexAddress = reader.ReadUInt64();
            dataAddress = reader.ReadUInt64();
            instrumentLogAddress = reader.ReadUInt64();
            errorLogAddress = reader.ReadUInt64();
            reader.ReadUInt64();
            scanTrailerAddress = reader.ReadUInt64();
            scanParamsAddress = reader.ReadUInt64();
            reader.ReadUInt64();
            reader.ReadUInt64();
            reader.Skip<int>(8);
            reader.Skip<long>(7);

            // Versions above 66 carry one more int before the final two.
            if (fileInfo.Version > 66)
                reader.Skip<int>();

            reader.Skip<int>(2);
        }

        // For example, a header at 5,000,000 in version 66 gives 5,007,576.
        var unknownAddress = fileInfo.RunHeaderAddress + (ulong)structLength;

        var runHeader = new RunHeader(firstScan, scanCount, numberInstrumentLogEntries, nl, lowMass, highMass,
            startTime, endTime, resolution, numberOfErrors, scanIndexAddress, dataAddress, scanTrailerAddress,
            instrumentLogAddress, errorLogAddress, scanParamsAddress, fileInfo.RunHeaderAddress, unknownAddress);
        return runHeader;
    }

    /// <summary>
    /// Skips three uints and reads eight identity strings. It then reads the instrument log: its
    /// header table and its NumberInstrumentLogEntries records, each keyed by a leading float
    /// retention time. The records are read immediately, so the reader ends just after the last
    /// one.
    /// </summary>
    private static Tuple<InstrumentInfo, GenericDataLog> ReadInstrumentDetails(BinaryReader reader, RunHeader runHeader)
    {
        reader.Skip<uint>(3);
        var name = reader.ReadUnicodeString();
        var model = reader.ReadUnicodeString();
        var serialNumber = reader.ReadUnicodeString();
        var softwareVersion = reader.ReadUnicodeString();
        var hardwareVersion = reader.ReadUnicodeString();
        var unknownNODP = reader.ReadUnicodeString();
        var mz = reader.ReadUnicodeString();
        var relativeAbundance = reader.ReadUnicodeString();

        var instrumentInfo = new InstrumentInfo(name, model, serialNumber, softwareVersion, hardwareVersion,
            unknownNODP, mz, relativeAbundance);

        var instrumentLog = GenericDataLog.ReadHeadersAndData(reader, "InstrumentLog",
            (int)runHeader.NumberInstrumentLogEntries, (long)runHeader.InstrumentLogAddress, false, true);

        return new Tuple<InstrumentInfo, GenericDataLog>(instrumentInfo, instrumentLog);
    }

    /// <summary>
    /// Continues from the instrument log with four skipped bytes, NumberOfErrors error entries (a
    /// float retention time and a string each), the scan event templates, the scan parameter log
    /// headers and the tune log. The scan parameter log is built with skipData set, so only its
    /// header table is consumed here; its records are read at the end of Create.
    /// </summary>
    private static Tuple<IList<ErrorLogEntry>, GenericDataLog, GenericDataLog, List<ScanEvent>> ReadScanAndTuneLogHeaders(
        BinaryReader reader, RunHeader runHeader, int version)
    {
        reader.SkipBytes(4);

        var errorLog = new List<ErrorLogEntry>();
        // A count of zero reads no entries and leaves the list empty.
        for (var i = 0; i < (long)runHeader.NumberOfErrors; i++)
        {
            var retentionTime = reader.ReadSingle();
            var message = reader.ReadUnicodeString();
            errorLog.Add(new ErrorLogEntry(retentionTime, message));
        }

        var scanEventTemplates = ReadScanEventTemplateSection(reader, version);

        var scanParams = GenericDataLog.ReadHeadersAndData(reader, "scanHeader",
            (int)runHeader.ScanCount, (long)runHeader.ScanParamsAddress, true);

        // The tune log reads its header table followed by a single record.
        var tuneLog = GenericDataLog.ReadHeadersAndData(reader, "TuneLog", 1, reader.BaseStream.Position + (long)runHeader.ErrorLogAddress);
        
        return new Tuple<IList<ErrorLogEntry>, GenericDataLog, GenericDataLog, List<ScanEvent>>(errorLog, scanParams,
            tuneLog, scanEventTemplates);
    }

    /// <summary>
    /// The section holds a block count, then for each block a template count followed by that many
    /// template events. All templates are appended to one flat list, which ScanEventTemplateIndex
    /// indexes. A count of zero or less reads nothing.
    /// </summary>
    private static List<ScanEvent> ReadScanEventTemplateSection(BinaryReader reader, int version)
    {
        var scanEventTemplates = new List<ScanEvent>();
        var scanEventPreambleCount = GetScanEventPreambleCount(version);
        var fragmentSize = reader.ReadInt32();
        for (var j = 0; j < fragmentSize; j++)
        {
            var numTemplates = reader.ReadInt32();
            for (var seIndex = 0; seIndex < numTemplates; seIndex++)
                scanEventTemplates.Add(ReadScanEvent(reader, version, true));
        }

        return scanEventTemplates;
    }

    private static ScanIndexEvent[] ReadIndexesAndEvents(BinaryReader reader, RunHeader runHeader, int version,
        List<ScanEvent> scanEventTemplates, CancellationToken cancellationToken = default)
    {
        // Adding the run header's own address converts the reader position into a file offset,
        // because the stream starts at the header. The difference is the gap to the scan index.
        // For example, an index at 5,200,000, the header at 5,000,000 and position 150,000 give a
        // 50,000-byte forward skip. A zero or negative gap leaves the position as it is.
        var fudge = (long)runHeader.ScanIndexAddress - (reader.BaseStream.Position + (long)runHeader.OwnAddress);
        if (fudge > 0)
            reader.BaseStream.Seek(fudge, SeekOrigin.Current);

        var scanIndexes = ReadScanIndexes(reader, runHeader.ScanCount, version, cancellationToken);

        // Per-scan events are read only when the scan trailer and scan parameter addresses are
        // more than 4 bytes apart; otherwise each scan takes its fields from the template it
        // names. The subtraction is unsigned, so a parameter address below the trailer address
        // wraps to a large value and takes the per-scan branch.
        if (runHeader.ScanParamsAddress - runHeader.ScanTrailerAddress > 4)
        {
            // One int ahead of the events is skipped.
            reader.ReadInt32();
            PopulateScanEvents(reader, version, scanIndexes, cancellationToken);
        }
        else
        {
            PopulateScanEventsFromTemplate(ref scanIndexes, scanEventTemplates);
        }

        return scanIndexes;
    }

    /// <summary>
    /// Before allocating, checks that at least 72 bytes per scan remain, which is the entry size
    /// before version 64. A count that cannot fit throws TopDownException. Cancellation is checked
    /// before each entry.
    /// </summary>
    private static ScanIndexEvent[] ReadScanIndexes(BinaryReader reader, uint numberOfScans, int version,
        CancellationToken cancellationToken = default)
    {
        EnsureAvailable(reader, numberOfScans, 72);
        var rawFileScanIndices = new ScanIndexEvent[(int)numberOfScans];
        for (var i = 0; i < numberOfScans; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            rawFileScanIndices[i] = ReadScanIndex(reader, version);
        }

        return rawFileScanIndices;
    }

    /// <summary>
    /// Versions below 64 take the packet offset from the first uint. From 64 on, a 64-bit offset
    /// after the six doubles replaces it, and version 66 adds one more double, so entries are 72,
    /// 80 or 88 bytes. The offset is relative to the run header's DataAddress.
    /// </summary>
    private static ScanIndexEvent ReadScanIndex(BinaryReader reader, int version)
    {
        var scanIndex = new ScanIndexEvent();
        var dataOffset32 = reader.ReadUInt32();
        reader.ReadUInt32();
        scanIndex.ScanEventTemplateIndex = reader.ReadInt32();
        scanIndex.ScanNumber = reader.ReadUInt32();
        reader.ReadUInt32();
        reader.ReadUInt32();
        scanIndex.startTime = reader.ReadDouble();
        scanIndex.totalCurrent = reader.ReadDouble();
        scanIndex.baseIntensity = reader.ReadDouble();
        scanIndex.baseMz = reader.ReadDouble();
        reader.ReadDouble();
        reader.ReadDouble();
        scanIndex.offset = version < 64 ? dataOffset32 : reader.ReadUInt64();
        if (version == 66)
            reader.Skip<double>();
        return scanIndex;
    }

    /// <summary>
    /// Fills each entry from the template its ScanEventTemplateIndex names; an index outside the
    /// flat template list throws ArgumentOutOfRangeException. Scans that share a template share the
    /// same Precursors and MassRanges list instances.
    /// </summary>
    private static void PopulateScanEventsFromTemplate(ref ScanIndexEvent[] scanIndexes,
        IList<ScanEvent> scanEventTemplates)
    {
        foreach (var scanIndex in scanIndexes)
        {
            var scanEventTemplate = scanEventTemplates[scanIndex.ScanEventTemplateIndex];

            // Preamble bytes 40, 5, 6 and 7 give the detection type, peak data type, level and
            // scan mode. Unknown codes throw from the Get* mappers, and parameter counts other
            // than 0, 4, 5 or 7 throw from GetCalibrationCoeffients.
            scanIndex.DetectionType = GetDetectionType(scanEventTemplate.Preamble[40]);
            scanIndex.PeakDataType = GetPeakDataType(scanEventTemplate.Preamble[5]);
            scanIndex.Level = scanEventTemplate.Preamble[6];
            scanIndex.ScanMode = GetScanMode(scanEventTemplate.Preamble[7]);
            scanIndex.Precursors = scanEventTemplate.Precursors;
            scanIndex.MassRanges = scanEventTemplate.MassRanges;
            var (massCalibrationB, massCalibrationC) = scanEventTemplate.GetCalibrationCoeffients();

            scanIndex.ParametersCount = scanEventTemplate.Parameters.Count;
            scanIndex.CalibrationB = massCalibrationB;
            scanIndex.CalibrationC = massCalibrationC;
        }
    }

    /// <summary>
    /// Reads one full event per scan, in scan-index order, directly after the scan index table; the
    /// number of events is taken to equal the scan count. It uses the same field mapping as the
    /// template path.
    /// </summary>
    private static void PopulateScanEvents(BinaryReader reader, int version, ScanIndexEvent[] scanIndexes,
        CancellationToken cancellationToken = default)
    {
        for (var i = 0; i < scanIndexes.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var scanEvent = ReadScanEvent(reader, version);
            var scanIndex = scanIndexes[i];
            scanIndex.DetectionType = GetDetectionType(scanEvent.Preamble[40]);
            scanIndex.PeakDataType = GetPeakDataType(scanEvent.Preamble[5]);
            scanIndex.Level = scanEvent.Preamble[6];
            scanIndex.ScanMode = GetScanMode(scanEvent.Preamble[7]);
            scanIndex.Precursors = scanEvent.Precursors;
            scanIndex.MassRanges = scanEvent.MassRanges;
            var (massCalibrationB, massCalibrationC) = scanEvent.GetCalibrationCoeffients();

            scanIndex.ParametersCount = scanEvent.Parameters.Count;
            scanIndex.CalibrationB = massCalibrationB;
            scanIndex.CalibrationC = massCalibrationC;
        }
    }

    /// <summary>
    /// Per-scan record that combines the scan index entry (time, total current, base peak, packet
    /// offset) with the fields decoded from its scan event. This is everything needed to build an
    /// IScanInfo and to locate and calibrate the scan's packet.
    /// </summary>
    private class ScanIndexEvent
    {
        /// <summary>
        /// Builds a new ScanInfo on each call; resolution, compensation voltage and source
        /// fragmentation energy are always 0. StartMz and EndMz span the lowest minimum and the
        /// highest maximum over all mass ranges, and stay unset when there are no ranges. Each
        /// isolation width is split evenly, so width 2.0 gives offsets of 1.0 on each side of the
        /// target. The single energy value goes to ReactionTime, CollisionEnergy or both, as
        /// FragmentationMethod classifies the method name.
        /// </summary>
        public IScanInfo CreateScanInfo(int scanNumber, CancellationToken cancellationToken)
        {
            var scanInfo = new ScanInfo(scanNumber, startTime)
            {
                DetectionType = DetectionType,
                PeakDataType = PeakDataType,
                Level = Level,
                Resolution = 0,
                ScanMode = ScanMode,
                CompensationVoltage = 0,
                SourceFragmentationEnergy = 0,
            };

            if (MassRanges?.Count > 0)
            {
                scanInfo.StartMz = MassRanges.Min(x => x.Min);
                scanInfo.EndMz = MassRanges.Max(x => x.Max);
                scanInfo.MzRanges = MassRanges;
            }

            if (Precursors?.Count > 0)
            {
                var precursors = new List<IScanPrecursor>(Precursors.Count);

                for (var i = 0; i < Precursors.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var precursor = Precursors[i];

                    var method = precursor.FragmentationMethodId;


                    var scanPrecursor = new ScanPrecursor(method)
                    {
                        TargetMz = precursor.Mz,
                        IsolationWindowLowerOffset = precursor.IsolationWidth / 2,
                        IsolationWindowUpperOffset = precursor.IsolationWidth / 2
                    };

                    if (FragmentationMethod.IsReactionBasedFragmentation(method))
                        scanPrecursor.ReactionTime = precursor.Energy;

                    if (FragmentationMethod.IsCollisionBasedFragmentation(method))
                        scanPrecursor.CollisionEnergy = precursor.Energy;

                    precursors.Add(scanPrecursor);
                }

                scanInfo.Precursors = precursors;
            }

            return scanInfo;
        }

        /// <summary>
        /// Retention time from the scan index; it is also the time axis of the chromatograms.
        /// </summary>
        public double startTime { get; set; }
        /// <summary>
        /// Value returned for TIC chromatograms.
        /// </summary>
        public double totalCurrent { get; set; }
        /// <summary>
        /// Value returned for base-peak chromatograms.
        /// </summary>
        public double baseIntensity { get; set; }
        public double baseMz { get; set; }
        /// <summary>
        /// Byte offset of the scan packet relative to the run header's DataAddress.
        /// </summary>
        public ulong offset { get; set; }

        public DetectionType DetectionType { get; set; }
        public PeakDataType PeakDataType { get; set; }
        public short Level { get; set; }
        public ScanMode ScanMode { get; set; }
        public List<ScanEventPrecursor>? Precursors { get; set; }
        public List<TopDown.Range>? MassRanges { get; set; }
        /// <summary>
        /// Number of calibration parameters; selects the conversion formula in GetMzFromKhz.
        /// </summary>
        public int ParametersCount { get; set; }
        public double CalibrationB { get; set; }
        public double CalibrationC { get; set; }
        /// <summary>
        /// Position in the flat template list; used only when per-scan events are absent.
        /// </summary>
        public int ScanEventTemplateIndex { get; set; }
        public uint ScanNumber { get; set; }
    }

    private class ScanIndex
    {
        public long EventAddress { get; set; }

        public uint index { get; init; }
        public ushort scanEvent { get; init; }
        public ushort scanSegment { get; init; }
        public uint next { get; init; }
        public uint unknownLong { get; init; }
        public uint dataSize { get; init; }
        public double startTime { get; init; }
        public double totalCurrent { get; init; }
        public double baseIntensity { get; init; }
        public double baseMz { get; init; }
        public double lowMz { get; init; }
        public double highMz { get; init; }
        public ulong offset { get; init; }
    }

    private class ScanEvent
    {
        public ScanEvent()
        {
            // A capacity of 128 only preallocates; 136-byte preambles simply grow the list.
            Preamble = new List<short>(128);
            Parameters = new List<double>();
        }

        public List<short> Preamble { get; set; }
        public List<ScanEventPrecursor>? Precursors { get; set; }
        public List<TopDown.Range>? MassRanges { get; set; }
        public List<double> Parameters { get; set; }

        /// <summary>
        /// Picks B and C by parameter count. No parameters gives (0, 0), and GetMzFromKhz then
        /// returns the raw frequency. Four parameters use entries 2 and 3; five or seven use
        /// entries 3 and 4; any other count throws. For example, parameters [a, b, c, d] give (c,
        /// d).
        /// </summary>
        public (double massCalibrationB, double massCalibrationC) GetCalibrationCoeffients()
        {
            if (Parameters == null)
                throw new TopDownException("Could not access coeffients for m/z conversion.");
            if (Parameters.Count == 0)
                return (0, 0);
            if (Parameters.Count == 4)
                return (Parameters[2], Parameters[3]);
            if (Parameters.Count is 5 or 7)
                return (Parameters[3], Parameters[4]);

            throw new TopDownException("Unknown number of coeffients for m/z conversion.");
        }
    }

    /// <summary>
    /// One precursor as stored in a scan event; how Energy is interpreted is decided later from
    /// FragmentationMethodId.
    /// </summary>
    private class ScanEventPrecursor
    {
        public ScanEventPrecursor(string fragmentationMethodId)
        {
            FragmentationMethodId = fragmentationMethodId;
        }

        public double Mz { get; set; }
        public double Energy { get; set; }
        public double IsolationWidth { get; set; }
        public string FragmentationMethodId { get; set; }
    }

    /// <summary>
    /// Location and storage-name table of the method file embedded in the raw file.
    /// </summary>
    private class RawMethodInfo
    {
        public RawMethodInfo(long start, int size, string filePath, Dictionary<string, string> storageNames)
        {
            StartLocation = start;
            Size = size;
            FilePath = filePath;
            StorageNames = storageNames;
        }

        public long StartLocation { get; }
        public int Size { get; }
        public string FilePath { get; }
        /// <summary>
        /// Maps each display name to a storage name inside the compound file; GetTextFromMethodFile
        /// searches under both names.
        /// </summary>
        public Dictionary<string, string> StorageNames { get; set; }

        /// <summary>
        /// Fetches Size bytes starting at StartLocation through the factory, into a new array on
        /// each call.
        /// </summary>
        public async Task<byte[]> GetData(ISubStreamFactory subStreamFactory)
        {
            await using var fileStream = await subStreamFactory.GetStream(StartLocation, Size);

            var data = new byte[Size];
            fileStream.Read(data, 0, Size);

            return data;
        }
    }

    /// <summary>
    /// One error log entry: the retention time it was logged at and its text.
    /// </summary>
    public record ErrorLogEntry(float RetentionTime, string Message);

    /// <summary>
    /// Identity strings, in the order ReadInstrumentDetails reads them.
    /// </summary>
    public record InstrumentInfo(
        string Name,
        string Model,
        string SerialNumber,
        string SoftwareVersion,
        string HardwareVersion,
        string UnknownNODP,
        string Mz,
        string RelativeAbundance);

    /// <summary>
    /// Result of ReadFileStart; FileName is the sample file name stored in the file.
    /// </summary>
    private record RawFileInfo(
        int Version,
        string FileName,
        System.DateTime? DateTime,
        ulong RunHeaderAddress,
        ulong DataAddress,
        RawMethodInfo? MethodInfo);

    /// <summary>
    /// Scan count, mass and time span, and section addresses from the run header. OwnAddress is
    /// where the header starts: it is the stream base for turning positions into file offsets, and
    /// it is the end of the last scan's packet. InstrumentLogHeaderAddress is the first byte after
    /// the header struct.
    /// </summary>
    private record RunHeader(
        uint FirstScan,
        uint ScanCount,
        uint NumberInstrumentLogEntries,
        double NL,
        double LowMass,
        double HighMass,
        double StartTime,
        double EndTime,
        double Resolution,
        uint NumberOfErrors,
        ulong ScanIndexAddress,
        ulong DataAddress,
        ulong ScanTrailerAddress,
        ulong InstrumentLogAddress,
        ulong ErrorLogAddress,
        ulong ScanParamsAddress,
        ulong OwnAddress,
        ulong InstrumentLogHeaderAddress);

    public int FirstScanNumber { get; private set; }
    public int LastScanNumber { get; private set; }
    public string FilePath { get; private set; }
    public DateTime? DateAcquired { get; private set; }

    /// <summary>
    /// Builds the info on a thread-pool thread with Task.Run. scanNumber is 1-based, so 0 or a
    /// number past the last scan throws IndexOutOfRangeException.
    /// </summary>
    public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        return await Task.Run<IScanInfo>(() => _scanIndices[scanNumber - 1].CreateScanInfo(scanNumber, cancellationToken));
    }

    /// <summary>
    /// Maps the preamble's detector code; any code other than the five listed throws
    /// TopDownException, which also aborts Create while events are being populated.
    /// </summary>
    private static DetectionType GetDetectionType(short value)
    {
        switch (value)
        {
            case 0:
                return DetectionType.PhotoMultiplier;
            case 3:
                return DetectionType.MSID_FC;
            case 4:
                return DetectionType.Foil_FC;
            case 6:
                return DetectionType.MCP;
            case 7:
                return DetectionType.HyperDynode;
            default:
                throw new TopDownException($"Unknown detection type: {value}");
        }
    }

    /// <summary>
    /// Codes 0, 1 and 2 map to profile, centroid and unknown; anything else throws.
    /// </summary>
    private static PeakDataType GetPeakDataType(short value)
    {
        switch (value)
        {
            case 0:
                return PeakDataType.Profile;
            case 1:
                return PeakDataType.Centroid;
            case 2:
                return PeakDataType.Unknown;
            default:
                throw new TopDownException($"Unknown peak data type: {value}");
        }
    }

    /// <summary>
    /// Only codes 0, 2, 3 and 5 are accepted; anything else throws.
    /// </summary>
    private static ScanMode GetScanMode(short value)
    {
        switch (value)
        {
            case 0:
                return ScanMode.Full;
            case 2:
                return ScanMode.Q1MS;
            case 3:
                return ScanMode.Q3MS;
            case 5:
                return ScanMode.CRM;
            default:
                throw new TopDownException($"Unknown scan mode: {value}");
        }
    }

    /// <summary>
    /// Decodes one scan's profile into m/z and intensity arrays plus sampled noise. The descriptor
    /// list comes after the peak list and says which peaks to keep, so the code reads the
    /// descriptors first and then seeks back to decode only the included peaks' bins. Throws
    /// NoProfileSpectrumException when the packet's profile size is 0.
    /// </summary>
    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        var (reader, scanInfo) = await GetReaderAndScanEventForScanPacket(scanNumber, cancellationToken);
        var header = ReadPacketHeader(reader);

        if (header.profileSize == 0)
            throw new NoProfileSpectrumException(scanNumber);

        var massCalibrationB = scanInfo.CalibrationB;
        var massCalibrationC = scanInfo.CalibrationC;

        // These four fields take 24 bytes of the profile block: the first bin frequency, the bin
        // step, the peak count and one skipped uint. That is why the skip below subtracts 16 + 8.
        var firstValue = reader.ReadDouble();
        var step = reader.ReadDouble();
        var peakCount = reader.ReadUInt32();
        reader.ReadUInt32();
        EnsureAvailable(reader, peakCount, 8);

        var position = reader.BaseStream.Position;

        // Sizes are in 4-byte words, so a 1000-word profile skips 4000 - 24 = 3976 bytes. Skipping
        // the whole peak list after it lands on the descriptor list, which has one 4-byte
        // descriptor per peak.
        reader.SkipBytes(header.profileSize * 4 - 16 - 8);
        reader.SkipBytes(header.peakListSize * 4);

        var validCount = 0;
        var options = new PeakOptions[peakCount];
        var flags = new short[peakCount];

        for (var i = 0; i < peakCount; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each descriptor is a ushort, an option byte and a flag byte; only the option byte
            // decides inclusion.
            var data = reader.ReadUInt16();
            options[i] = (PeakOptions)reader.ReadByte();
            flags[i] = reader.ReadByte();

            if (ShouldIncludePeak(options[i]))
                validCount++;
        }

        // Saved so the resolution and noise streams can be reached after seeking back to the peak
        // data.
        var endOfDescriptors = reader.BaseStream.Position;
        reader.SeekFromBegin(position);
        
        var masses = new List<double>((int)peakCount);
        var intensities = new List<double>((int)peakCount);
        // Exclusive end bin of the last included peak, or -1 before the first one; it decides
        // which zero points are inserted between peaks.
        var oldLast = -1;
        for (var i = 0; i < peakCount; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var first = reader.ReadInt32();
            var count = reader.ReadInt32();
            // Packets with a nonzero layout carry one float per peak, which GetMzFromKhz adds to
            // every m/z in that peak.
            var fudge = header.layout > 0 ? reader.ReadSingle() : 0;

            if (ShouldIncludePeak(options[i]))
            {
                var value = reader.ReadSingle();

                var first2 = first;
                var last = first + count;

                // Leading zero bins are consumed so the first point emitted is the first nonzero
                // bin. The floats read per peak still total count, because the loop below starts
                // after first2.
                while (value == 0)
                {
                    value = reader.ReadSingle();
                    first2++;
                }

                // Each included peak is framed by zero-intensity points: one at the bin before its
                // first nonzero value, plus one at the previous peak's end when there is a gap. If
                // the previous peak ended at bin 100 (exclusive), a start at 105 adds zeros at 100
                // and 104, a start at 101 adds a single zero at 100, and a start at or before 100
                // adds none.
                if (oldLast == -1)
                {
                    masses.Add(GetMzFromKhz(first2 - 1, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                        scanInfo.ParametersCount));
                    intensities.Add(0);
                }
                else if (first2 == oldLast + 1)
                {
                    masses.Add(GetMzFromKhz(first2 - 1, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                        scanInfo.ParametersCount));
                    intensities.Add(0);
                }
                else if (first2 > oldLast + 1)
                {
                    masses.Add(GetMzFromKhz(oldLast, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                        scanInfo.ParametersCount));
                    intensities.Add(0);

                    masses.Add(GetMzFromKhz(first2 - 1, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                        scanInfo.ParametersCount));
                    intensities.Add(0);
                }


                masses.Add(GetMzFromKhz(first2, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                    scanInfo.ParametersCount));
                intensities.Add(value);

                for (var j = first2 + 1; j < last; j++)
                {
                    var value2 = reader.ReadSingle();
                    // Zero and NaN bins inside a peak are dropped, but the bin index still
                    // advances, so later m/z values stay aligned.
                    if (!(value2 > 0))
                        continue;


                    masses.Add(GetMzFromKhz(j, firstValue, step, fudge, massCalibrationB, massCalibrationC,
                        scanInfo.ParametersCount));
                    intensities.Add(value2);
                }

                // last is exclusive: first + count.
                oldLast = last;
            }
            else
            {
                // Bins of excluded peaks are skipped so the next peak header lines up.
                reader.Skip<float>(count);
            }
        }

        // Returns to just past the descriptors; the resolution stream is not used for profiles.
        reader.SeekFromBegin(endOfDescriptors);
        reader.SkipBytes(header.resolutionStreamSize * 4);

        // The noise stream size is in words and each sample is three floats, so 300 words give 100
        // samples.
        var halfCount = header.tripletStreamSize / 3;
        EnsureAvailable(reader, halfCount, 12);
        var tripletMasses = new double[halfCount];
        var tripletIntensities = new double[halfCount];
        var tripletNoise = new double[halfCount];
        for (var i = 0; i < halfCount; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            tripletMasses[i] = reader.ReadSingle();
            tripletIntensities[i] = reader.ReadSingle();
            tripletNoise[i] = reader.ReadSingle();
        }

        FixNoiseArrays(ref tripletMasses, ref tripletIntensities, ref tripletNoise);
        
        // Bounds come from the first segment's minimum and the last segment's maximum; a packet
        // with no segments makes First() throw InvalidOperationException.
        var minimumMz = header.MzRanges.First().Minimum;
        var maximumMz = header.MzRanges.Last().Maximum;

        var noise = new SampledNoise(tripletMasses, tripletIntensities, tripletNoise);

        return new ProfileSpectrum(masses.ToArray(), intensities.ToArray(), minimumMz, maximumMz, noise);
    }

    /// <summary>
    /// Bin to frequency is linear: f = firstValue + step * bin. With no parameters, f is returned
    /// unchanged. With four it returns B/f + C/f²; otherwise (B + C/f²)/f² + fudge, that is B/f² +
    /// C/f⁴ plus the per-peak offset. For example, firstValue 1000, step 2 and bin 5 give f = 1010,
    /// and four parameters with B = 1,010,000 and C = 0 give 1000.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double GetMzFromKhz(int bin, double firstValue, double step, double fudge, double B, double C,
        int paramCount)
    {
        var hertz = firstValue + step * bin;

        if (paramCount == 0)
            return hertz;
        
        var squared = hertz * hertz;

        return paramCount == 4 
            ? B / hertz + C / squared
            : (B + C / squared) / squared + fudge;
    }

    /// <summary>
    /// Puts only the first two samples in ascending m/z order, swapping the same positions in all
    /// three arrays. A null mz array or fewer than two samples leaves everything unchanged.
    /// </summary>
    private static void FixNoiseArrays(ref double[] mz, ref double[] intensity, ref double[] baseline)
    {
        if (mz is null || mz.Length < 2)
            return;
        
        if (mz[1] < mz[0])
        {
            RandomUtility.Swap(mz, 0, 1);
            RandomUtility.Swap(intensity, 0, 1);
            RandomUtility.Swap(baseline, 0, 1);
        }
    }

    /// <summary>
    /// Decodes one scan's centroid peak list after skipping the whole profile block. The peak list
    /// starts with its peak count. When descriptors exist, they are read first to count the
    /// included peaks, then the reader seeks back to the first peak. Resolutions and noise triplets
    /// follow the descriptor list, each only when its stream size is nonzero.
    /// </summary>
    public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        var reader = await GetReaderForScanPacket(scanNumber);

        var header = ReadPacketHeader(reader);

        reader.SkipBytes(header.profileSize * 4);

        // The count takes the first word of the peak list, so the rest of the list is peakListSize
        // - 1 words.
        var lastOfficialPeak = reader.ReadInt32();
        // Guards the array sizes below using 8 bytes per peak, the float-pair record size.
        EnsureAvailable(reader, lastOfficialPeak, 8);

        var jump = 0;
        var options = new PeakOptions[lastOfficialPeak];
        var flags = new short[lastOfficialPeak];
        if (header.descriptorListSize > 0)
        {
            reader.SkipBytes((header.peakListSize - 1) * 4);
            for (var i = 0; i < lastOfficialPeak; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var data = reader.ReadUInt16();
                options[i] = (PeakOptions)reader.ReadByte();
                flags[i] = reader.ReadByte();

                if (ShouldIncludePeak(options[i]))
                    jump++;
            }

            // Seeks back over the descriptors and the rest of the peak list to the first peak
            // record, just after the count; descriptor sizes are 4-byte words.
            reader.SkipBytes(-header.descriptorListSize * 4L - (header.peakListSize - 1) * 4);
        }
        else
        {
            // Without descriptors every peak is kept; options stay None, so ShouldIncludePeak
            // returns true for all of them.
            jump = lastOfficialPeak;
        }

        var i2 = 0;
        var masses = new double[jump];
        var intensities = new double[jump];
        // With bit 16 of layout clear, records are 8 bytes (float m/z, float intensity). With it
        // set, they are 12 bytes (double m/z, float intensity), so an excluded peak skips three
        // floats.
        if ((header.layout & 65536U) == 0)
            for (var j = 0; j < lastOfficialPeak; j++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (ShouldIncludePeak(options[j]))
                {
                    masses[i2] = reader.ReadSingle();
                    intensities[i2++] = reader.ReadSingle();
                }
                else
                {
                    reader.Skip<float>(2);
                }
            }
        else
            for (var i = 0; i < lastOfficialPeak; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (ShouldIncludePeak(options[i]))
                {
                    masses[i2] = reader.ReadDouble();
                    intensities[i2++] = reader.ReadSingle();
                }
                else
                {
                    reader.Skip<float>(3);
                }
            }

        // Passes over the descriptor list, which lies between the peak list and the resolution
        // stream.
        reader.SkipBytes(header.descriptorListSize * 4);
        i2 = 0;
        var resolutions = new double[jump];
        if (header.resolutionStreamSize > 0L)
        {
            // A leading int of the resolution stream is skipped. After it there is one float per
            // peak, kept only for included peaks so it stays index-aligned with masses.
            reader.ReadInt32();
            for (var k = 0; k < lastOfficialPeak; k++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (ShouldIncludePeak(options[k]))
                    resolutions[i2++] = reader.ReadSingle();
                else
                    reader.Skip<float>();
            }
        }

        // Stays null when the packet has no noise triplets.
        SampledNoise? noise = null;

        if (header.tripletStreamSize > 0L)
        {
            // Same sizing as in the profile reader: three floats per sample, sizes in words.
            var halfCount = header.tripletStreamSize / 3U;
            EnsureAvailable(reader, halfCount, 12);
            var baseline = new double[halfCount];
            var noise2 = new double[halfCount];
            var noiseMass = new double[halfCount];
            for (var m = 0; m < halfCount; m++)
            {
                noiseMass[m] = reader.ReadSingle();
                noise2[m] = reader.ReadSingle();
                baseline[m] = reader.ReadSingle();
            }

            FixNoiseArrays(ref noiseMass, ref noise2, ref baseline);
            noise = new SampledNoise(noiseMass, noise2, baseline);
        }

        var minimumMz = header.MzRanges.First().Minimum;
        var maximumMz = header.MzRanges.Last().Maximum;

        return new CentroidSpectrum(masses, intensities, resolutions, minimumMz, maximumMz, noise);
    }

    /// <summary>
    /// Reads the eight uint fields (32 bytes) at the start of each scan packet, then SegmentCount
    /// pairs of float m/z bounds. Stream sizes are counted in 4-byte words, which the skip
    /// arithmetic in the spectrum readers relies on.
    /// </summary>
    private PacketHeader ReadPacketHeader(BinaryReader reader)
    {
        var segmentCount = reader.ReadUInt32();
        var header = new PacketHeader
        {
            SegmentCount = segmentCount,
            profileSize = reader.ReadUInt32(),
            peakListSize = reader.ReadUInt32(),
            layout = reader.ReadUInt32(),
            descriptorListSize = reader.ReadUInt32(),
            resolutionStreamSize = reader.ReadUInt32(),
            tripletStreamSize = reader.ReadUInt32(),
            unknownLong2 = reader.ReadUInt32(),
            MzRanges = ParseMzRanges(reader, segmentCount)
        };

        return header;
    }

    /// <summary>
    /// Checks that 8 bytes per segment remain before allocating, so an oversized count throws
    /// TopDownException.
    /// </summary>
    private TopDown.SpectralProcessing.Range<float>[] ParseMzRanges(BinaryReader reader, uint segmentCount)
    {
        EnsureAvailable(reader, segmentCount, 8);
        var mzRanges = new TopDown.SpectralProcessing.Range<float>[segmentCount];
        for (uint i = 0; i < segmentCount; i++)
        {
            var min = reader.ReadSingle();
            var max = reader.ReadSingle();
            mzRanges[i] = new TopDown.SpectralProcessing.Range<float>(min, max);
        }

        return mzRanges;
    }

    /// <summary>
    /// Field order matches the on-disk order. Object initializer members are assigned in textual
    /// order, so MzRanges is parsed only after all eight fields are read.
    /// </summary>
    private struct PacketHeader
    {
        public uint SegmentCount;
        public uint profileSize;
        public uint peakListSize;
        /// <summary>
        /// A nonzero layout adds a per-peak float to profile peaks; bit 16 switches centroid masses
        /// to doubles.
        /// </summary>
        public uint layout;
        public uint descriptorListSize;
        public uint resolutionStreamSize;
        public uint tripletStreamSize;
        public uint unknownLong2;

        public TopDown.SpectralProcessing.Range<float>[] MzRanges;
    }

    public InstrumentDataType DetectInstrumentDataMethod()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Disposes the stream factory; the null-conditional call tolerates a null factory.
    /// </summary>
    public void Dispose()
    {
        _subStreamFactory?.Dispose();
    }

    public bool HasMethodFile => _methodInfo is not null;

    /// <summary>
    /// Writes the embedded method bytes to exportPath, creating or overwriting the file. Throws
    /// TopDownException when the raw file has no method.
    /// </summary>
    public async Task ExportMethodFile(string exportPath)
    {
        if (_methodInfo is null)
            throw new TopDownException("No method file found.");

        var data = await _methodInfo.GetData(_subStreamFactory);
        var path = new FileInfo(exportPath);

        using var writer = new BinaryWriter(path.Create());
        writer.Write(data);
    }

    /// <summary>
    /// Parses the method bytes as a compound file and collects the UTF-16 text of each matched
    /// storage's Text stream. For each name pair it first searches the whole storage tree for the
    /// display name; a match is filed under the storage name. Otherwise it tries the storage name
    /// and files the match under the display name. Pairs found under neither name are left out.
    /// </summary>
    public async Task<Dictionary<string, string>> GetTextFromMethodFile()
    {
        if (_methodInfo is null)
            throw new TopDownException("No method file found.");

        var data = await _methodInfo.GetData(_subStreamFactory);
        var textDataPairs = new Dictionary<string, string>();

        using Stream ms = new MemoryStream(data);
        using var compoundFile = RootStorage.Open(ms);
        foreach (var storageName in _methodInfo.StorageNames)
        {
            if (FindStorage(compoundFile, storageName.Key) is Storage cfs)
            {
                textDataPairs[storageName.Value] = Encoding.Unicode.GetString(ReadStreamData(cfs, "Text"));
            }
            else if (FindStorage(compoundFile, storageName.Value) is Storage cfs2)
            {
                textDataPairs[storageName.Key] = Encoding.Unicode.GetString(ReadStreamData(cfs2, "Text"));
            }
        }

        return textDataPairs;
    }

    /// <summary>
    /// The first storage of that name anywhere below the given one, searched depth first.
    /// </summary>
    private static Storage FindStorage(Storage parent, string name)
    {
        // Each child storage is opened before its name is checked, and the search descends into it
        // when the name does not match; null means no storage of that name exists at any depth.
        foreach (var entry in parent.EnumerateEntries().Where(x => x.Type == EntryType.Storage))
        {
            var child = parent.OpenStorage(entry.Name);
            if (entry.Name == name)
                return child;
            if (FindStorage(child, name) is Storage found)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Copies the named stream completely into a new byte array.
    /// </summary>
    private static byte[] ReadStreamData(Storage storage, string streamName)
    {
        using var stream = storage.OpenStream(streamName);
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    /// <summary>
    /// These getters return the instances parsed in Create rather than copies, so changes one
    /// caller makes are visible to later callers.
    /// </summary>
    public IList<ErrorLogEntry> GetErrorLog()
    {
        return _errorLog;
    }

    public GenericDataLog GetInstrumentLog()
    {
        return _instrumentLog;
    }

    public GenericDataLog GetTuneLog()
    {
        return _tuneLog;
    }

    public GenericDataLog GetScanHeader()
    {
        return _scanHeader;
    }

    public Task<ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default,
        IProgress<double>? progress = null)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// A range of one scan returns that scan's profile directly, without applying the filter; wider
    /// ranges go through GetAverageProfileScanData.
    /// </summary>
    public async Task<IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default,
        IProgress<double>? progress = null)
    {
        if (scanRange.Minimum == scanRange.Maximum)
            return await GetProfileScanData(scanRange.Minimum, cancellationToken);

        return await GetAverageProfileScanData(scanRange, filter, cancellationToken);
    }

    /// <summary>
    /// Sums the included profile bins of each scan that passes the filter into one bin-indexed
    /// array, then divides by the number of passing scans. The first passing scan fixes the array
    /// length, frequency axis and calibration for all of them. A later peak that falls outside that
    /// length throws TopDownException. If no scan passes, the array stays null and the method
    /// throws.
    /// </summary>
    private async Task<IProfileSpectrum> GetAverageProfileScanData(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default)
    {
        double[]? intensity = null;
        double[]? fudges = null;
        var hzstep = 0d;
        var firstValue2 = 0d;
        var paramCount = 0;
        var B = 0d;
        var C = 0d;
        var count = 0;
        var scanNumber = scanRange.Minimum;

        // Each item is a reader over its own copy of one packet, so skipping a filtered-out scan
        // needs no position bookkeeping.
        await foreach (var (reader, scanIndex) in GetReaderAndScanEventForMultipleScanPacket(scanRange, cancellationToken))
        {
            var scanInfo = scanIndex.CreateScanInfo(scanNumber, cancellationToken);

            if (!filter.PassesFilter(scanInfo))
                continue;

            var header = ReadPacketHeader(reader);

            // Only scans that pass the filter count toward the divisor.
            count++;

            var firstValue = reader.ReadDouble();
            var step = reader.ReadDouble();
            var peakCount = reader.ReadUInt32();
            var binCount = reader.ReadUInt32();
            EnsureAvailable(reader, peakCount, 8);

            var position = reader.BaseStream.Position;

            // Same 24-byte arithmetic as GetProfileScanData, reaching the descriptor list.
            reader.SkipBytes(header.profileSize * 4 - 16 - 8);
            reader.SkipBytes(header.peakListSize * 4);

            var validCount = 0;
            var options = new PeakOptions[peakCount];
            var flags = new short[peakCount];

            for (var i = 0; i < peakCount; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var data = reader.ReadUInt16();
                options[i] = (PeakOptions)reader.ReadByte();
                flags[i] = reader.ReadByte();

                if (ShouldIncludePeak(options[i]))
                    validCount++;
            }

            var _ = reader.BaseStream.Position;
            reader.SeekFromBegin(position);

            if (intensity is null || fudges is null)
            {
                intensity = new double[binCount];
                fudges = new double[binCount];
                B = scanIndex.CalibrationB;
                C = scanIndex.CalibrationC;
                hzstep = step;
                firstValue2 = firstValue;
                paramCount = scanIndex.ParametersCount;
            }

            for (var i = 0; i < peakCount; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var first = reader.ReadInt32();
                var count2 = reader.ReadInt32();
                var fudge = header.layout > 0 ? reader.ReadSingle() : 0;

                if (ShouldIncludePeak(options[i]))
                {
                    // Rejects a peak whose bins would lie outside the accumulator, for example
                    // first 990 and count 20 against 1000 bins.
                    if (first < 0 || count2 < 0 || (long)first + count2 > intensity.Length)
                        throw new TopDownException("Raw file data is malformed.");

                    for (var j = 0; j < count2; j++)
                    {
                        var value = reader.ReadSingle();
                        intensity[first + j] += value;

                        // The first nonzero fudge seen for a bin is kept; later scans do not
                        // change it.
                        if (fudges[first + j] == 0) 
                            fudges[first + j] = fudge;
                    }
                }
                else
                {
                    reader.Skip<float>(count2);
                }
            }
        }

        // Nonzero bins are written as averages. Zero bins are written only when next to a nonzero
        // bin, as zero points that use that neighbour's fudge. For example, sums [0, 0, 5, 3, 0,
        // 0] over 2 scans give bin 1 at 0, bin 2 at 2.5, bin 3 at 1.5 and bin 4 at 0; bins 0 and 5
        // are dropped.
        if (intensity is not null && fudges is not null)
        {
            var mz = new List<double>();
            var newIntensities = new List<double>();
            for (var i = 0; i < intensity.Length; i++)
            {
                if (intensity[i] != 0)
                {
                    mz.Add(GetMzFromKhz(i, firstValue2, hzstep, fudges[i], B, C, paramCount));
                    newIntensities.Add(intensity[i] / (double)count);
                }
                else if (i < intensity.Length - 1 && intensity[i + 1] != 0)
                {
                    mz.Add(GetMzFromKhz(i, firstValue2, hzstep, fudges[i + 1], B, C, paramCount));
                    newIntensities.Add(0);
                } 
                else if (i > 0 && intensity[i - 1] != 0)
                {
                    mz.Add(GetMzFromKhz(i, firstValue2, hzstep, fudges[i - 1], B, C, paramCount));
                    newIntensities.Add(0);
                }
            }

            // Unlike a single-scan profile, this spectrum is built without m/z bounds or noise.
            return new ProfileSpectrum(mz.ToArray(), newIntensities.ToArray());
        }
        
        throw new TopDownException("Average Spectrum could not be created");
    }

    public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? filterRules = null,
        CancellationToken cancellationToken = default)
    {
        return await GetChromatogram(ChromatogramTraceType.BasePeak, filterRules, cancellationToken);
    }

    public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? filterRules = null,
        CancellationToken cancellationToken = default)
    {
        return await GetChromatogram(ChromatogramTraceType.TIC, filterRules, cancellationToken);
    }

    /// <summary>
    /// Walks every scan in file order and builds each one's IScanInfo only to test the filter; a
    /// null filter keeps all scans. Time, scan number and intensity come straight from the scan
    /// index, so no packet is read. Trace types other than TIC and BasePeak throw
    /// NotImplementedException at the first kept scan.
    /// </summary>
    private async Task<ITimeScanIntensityData> GetChromatogram(ChromatogramTraceType traceType,
        IScanFilterRules? filterRules = null, CancellationToken cancellationToken = default)
    {
        var times = new List<double>();
        var scans = new List<int>();
        var intensities = new List<double>();

        for (var i = 0; i < _scanIndices.Length; i++)
        {
            var info = await GetScanInfo(i + 1, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (filterRules is not null && !filterRules.PassesFilter(info))
                continue;

            times.Add(_scanIndices[i].startTime);
            scans.Add(i + 1);
            intensities.Add(traceType switch
            {
                ChromatogramTraceType.TIC => _scanIndices[i].totalCurrent,
                ChromatogramTraceType.BasePeak => _scanIndices[i].baseIntensity,
                _ => throw new NotImplementedException()
            });
        }

        return new TimeScanIntensityFullData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
    }

    /// <summary>
    /// A packet runs from DataAddress plus its offset to the next scan's start, or to the run
    /// header for the last scan. For example, data at 1,000 and offsets 0 and 4,096 for scans 1 and
    /// 2 give scan 1 a 4,096-byte stream starting at 1,000. The length is cast to int.
    /// </summary>
    private async Task<BinaryReader> GetReaderForScanPacket(int scanNumber)
    {
        var scanIndex = _scanIndices[scanNumber - 1];
        var scanStart = (long)(_runHeader.DataAddress + scanIndex.offset);
        var scanStop = (long)(scanNumber == LastScanNumber
            ? _runHeader.OwnAddress
            : _runHeader.DataAddress + _scanIndices[scanNumber].offset);

        var stream = await _subStreamFactory.GetStream(scanStart, (int)(scanStop - scanStart));
        return new BinaryReader(stream);
    }
    
    /// <summary>
    /// Same byte range as GetReaderForScanPacket, and also returns the scan's index entry for its
    /// calibration and event fields.
    /// </summary>
    private async Task<Tuple<BinaryReader, ScanIndexEvent>> GetReaderAndScanEventForScanPacket(int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanIndex = _scanIndices[scanNumber - 1];
        var scanStart = (long)(_runHeader.DataAddress + scanIndex.offset);
        var scanStop = (long)(scanNumber == LastScanNumber
            ? _runHeader.OwnAddress
            : _runHeader.DataAddress + _scanIndices[scanNumber].offset);

        var stream = await _subStreamFactory.GetStream(scanStart, (int)(scanStop - scanStart), cancellationToken);
        var scanEvent = _scanIndices[scanNumber - 1];
        return Tuple.Create<BinaryReader, ScanIndexEvent>(new BinaryReader(stream), scanEvent);
    }
    
    /// <summary>
    /// Fetches the whole range in one stream, from the first scan's start to the last scan's end.
    /// It then slices that stream scan by scan into byte arrays of each packet's length, relying on
    /// packets being contiguous and in scan order.
    /// </summary>
    private async IAsyncEnumerable<Tuple<BinaryReader, ScanIndexEvent>> GetReaderAndScanEventForMultipleScanPacket(Range<int> scanRange, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var scanIndex = _scanIndices[scanRange.Minimum - 1];
        var scanStart = (long)(_runHeader.DataAddress + scanIndex.offset);
        var scanStop = (long)(scanRange.Maximum == LastScanNumber
            ? _runHeader.OwnAddress
            : _runHeader.DataAddress + _scanIndices[scanRange.Maximum].offset);

        var scanStream = await _subStreamFactory.GetStream(scanStart, (int)(scanStop - scanStart), cancellationToken);
        
        for (int i = scanRange.Minimum; i <= scanRange.Maximum; i++)
        {
            var scanIndex2 =  _scanIndices[i - 1];
            var scanStart2 = (long)(_runHeader.DataAddress + scanIndex2.offset);
            var scanStop2 = (long)(i == LastScanNumber
                ? _runHeader.OwnAddress
                : _runHeader.DataAddress + _scanIndices[i].offset);

            var data = new byte[(int)(scanStop2 - scanStart2)];

#pragma warning disable CA1835
            // Each read advances the shared stream, so the next iteration's bytes begin where this
            // packet ended.
            await scanStream.ReadAsync(data, cancellationToken);
#pragma warning restore CA1835

            yield return Tuple.Create(new BinaryReader(new MemoryStream(data)), scanIndex2);
        }
    }
    
    /// <summary>
    /// Reads one event: a preamble of bytes sized by version, precursor records, mass ranges and
    /// calibration parameters, then a tail that differs between templates and per-scan events.
    /// Templates carry an extra uint before the parameters and end with a string; per-scan events
    /// end with a count of 8-byte values that are skipped. Version 66 inserts extra uints in
    /// precursor records and in the tail.
    /// </summary>
    private static ScanEvent ReadScanEvent(BinaryReader reader, int version, bool isTemplate = false)
    {
        var scanEvent = new ScanEvent();
        var preambleCount = GetScanEventPreambleCount(version);
        for (var i = 0; i < preambleCount; i++)
            scanEvent.Preamble.Add((short)reader.ReadByte());

        var precursorHeadersCount = reader.ReadUInt32();
        // With no precursors, Precursors stays null and CreateScanInfo sets none.
        if (precursorHeadersCount > 0)
        {
            scanEvent.Precursors = new List<ScanEventPrecursor>();
            for (var i = 0; i < precursorHeadersCount; i++)
            {
                var mz = reader.ReadDouble();
                var isolationWidth = reader.ReadDouble();
                var energy = reader.ReadDouble();
                // Codes 1, 9 and 11 become CID, ETD and HCD; any other code becomes "Unknown".
                var fragmentationMethodId = reader.ReadUInt32() switch
                {
                    1 => "CID",
                    9 => "ETD",
                    11 => "HCD",
                    _ => "Unknown"
                };
                reader.ReadUInt32();
                // Version 66 precursor records are 24 bytes longer.
                if (version == 66)
                    reader.Skip<uint>(6);

                var eventGroup = new ScanEventPrecursor(fragmentationMethodId)
                {
                    Mz = mz,
                    Energy = energy,
                    IsolationWidth = isolationWidth
                };

                scanEvent.Precursors.Add(eventGroup);
            }
        }

        var massRangeCount = reader.ReadUInt32();
        // Each range is two doubles, 16 bytes, checked before the list is sized.
        EnsureAvailable(reader, massRangeCount, 16);
        scanEvent.MassRanges = new List<TopDown.Range>((int)massRangeCount);
        for (var j = 0; j < massRangeCount; j++)
            scanEvent.MassRanges.Add(new TopDown.Range(reader.ReadDouble(),
                reader.ReadDouble()));

        if (isTemplate)
            reader.ReadUInt32();
        var parameterCount2 = reader.ReadUInt32();
        for (var j = 0; j < parameterCount2; j++)
            scanEvent.Parameters.Add(reader.ReadDouble());

        if (!isTemplate)
        {
            var precursorRecordCount = reader.ReadUInt32();
            reader.ReadUInt32();
            if (version == 66)
                reader.Skip<uint>();
            for (var i = 0; i < precursorRecordCount; i++)
                reader.SkipBytes(8); //double
        }
        else
        {
            if (version == 66)
                reader.Skip<uint>();
            reader.ReadUnicodeString();
        }

        return scanEvent;
    }

    /// <summary>
    /// Preamble length by version: 41 bytes below 57, 80 for 57 to 61, 120 for 62, 128 for 63 and
    /// 64, and 136 from 65 on. Even the shortest covers byte 40, the highest one the populate
    /// methods read.
    /// </summary>
    private static int GetScanEventPreambleCount(int version)
    {
        return version switch
        {
            < 57 => 41,
            >= 57 and <= 61 => 80,
            62 => 120,
            >= 63 and <= 64 => 128,
            _ => 136
        };
    }

    /// <summary>
    /// Bits of a descriptor's option byte.
    /// </summary>
    [Flags]
    private enum PeakOptions
    {
        None = 0,
        Exception = 0x10,
        Fragmented = 0x80,
    }

    /// <summary>
    /// Only the Exception bit excludes a peak; Fragmented and other bits are ignored. For example,
    /// option 0x90 is excluded and 0x80 is kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool ShouldIncludePeak(PeakOptions peakOption)
    {
        return !peakOption.HasFlag(PeakOptions.Exception);
    }

    /// <summary>
    /// Compares against the whole elements left in the stream, using integer division. With 100
    /// bytes remaining and 8-byte elements, up to 12 are allowed and 13 throws TopDownException;
    /// negative counts also throw. It needs a stream that reports its Length.
    /// </summary>
    private static void EnsureAvailable(BinaryReader reader, long count, int elementSize)
    {
        var remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        if (count < 0 || count > remaining / elementSize)
            throw new TopDownException("Raw file data is malformed.");
    }

    /// <summary>
    /// Delegates to the shared utility, which works through this reader's public methods.
    /// </summary>
    public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.GetProfileScanInfo(this, scanNumber, cancellationToken);
    }

    public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);
    }

    Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// A log described by a header table of typed, labelled fields, followed by LogCount records
    /// that each hold one value per field in header order.
    /// </summary>
    public class GenericDataLog
    {
        public GenericDataLog(string logName, long dataOffset, int logCount, IList<GenericHeaderEntry> headers,
            bool containsRetentionTime = false)
        {
            LogName = logName;
            DataOffset = dataOffset;
            LogCount = logCount;
            Headers = headers;
            ContainsRetentionTime = containsRetentionTime;
        }

        /// <summary>
        /// Reads a field count and then, for each field, its type code, length and label. With
        /// skipData the reader stops after the headers, and PopulateData must be called later when
        /// the reader is at the records.
        /// </summary>
        public static GenericDataLog ReadHeadersAndData(BinaryReader reader, string name, int logCount,
            long dataOffset,
            bool skipData = false, bool containsRetentionTime = false)
        {
            var headers = new List<GenericHeaderEntry>();
            var length = reader.ReadUInt32();
            for (uint i = 0; i < length; i++)
            {
                var value = (GenericDataType)reader.ReadUInt32();
                var length2 = reader.ReadUInt32();
                var label = reader.ReadUnicodeString();

                headers.Add(new GenericHeaderEntry(value, length2, label));
            }

            var genericDataLog = new GenericDataLog(name, dataOffset, logCount, headers, containsRetentionTime);

            if (!skipData)
                genericDataLog.PopulateData(reader);

            return genericDataLog;
        }

        public string LogName { get; init; }
        public long DataOffset { get; set; }
        public int LogCount { get; set; }
        public IList<GenericHeaderEntry> Headers { get; set; }

        /// <summary>
        /// Sum of the declared field lengths; numeric fields are read at their natural width
        /// whatever their Length says.
        /// </summary>
        public int DataLength => Headers.Sum(header => (int)header.Length);

        public bool ContainsRetentionTime { get; set; }

        /// <summary>
        /// Null until PopulateData runs.
        /// </summary>
        public Dictionary<float, List<IGenericHeaderPair>> Data { get; set; }

        /// <summary>
        /// Reads LogCount records from the current position; a second call throws. Records are
        /// keyed by their leading float retention time when ContainsRetentionTime is set, otherwise
        /// by their 1-based record number. A zero time is replaced by the record number, so times 0
        /// and 1.5 give keys 1 and 1.5. A repeated key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void PopulateData(BinaryReader reader)
        {
            if (Data is not null)
                throw new TopDownException("Data may only be set once per log.");

            Data = new Dictionary<float, List<IGenericHeaderPair>>();
            for (var i = 1; i <= LogCount; i++)
            {
                var infoForScan = new List<IGenericHeaderPair>();
                var key = ContainsRetentionTime ? reader.ReadSingle() : i;
                if (key == 0) key = i;

                foreach (var header in Headers)
                    infoForScan.Add(header.ReadGenericData(reader));

                Data.Add(key, infoForScan);
            }
        }
    }

    /// <summary>
    /// Values are cast directly from the stored uint, so the member order fixes the on-disk codes 0
    /// to 13.
    /// </summary>
    public enum GenericDataType
    {
        Empty,
        i8,
        True_False, //true or false
        Yes_NO,
        On_Off,
        u8,
        i16,
        u16,
        i32,
        u32,
        f32,
        f64,
        String,
        UniCodeString
    }

    public interface IGenericHeaderPair
    {
        GenericHeaderEntry HeaderEntry { get; }
        object Value { get; }
    }

    public class GenericHeaderEntry
    {
        public GenericHeaderEntry(GenericDataType type, uint length, string label)
        {
            Type = type;
            Length = length;
            Label = label;
        }

        public GenericDataType Type { get; set; }
        public uint Length { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Numeric types read their natural width regardless of Length. String reads Length bytes
        /// as ASCII, and UniCodeString reads Length UTF-16 characters (Length × 2 bytes); both
        /// remove NUL characters, so a padded "Temp" field yields "Temp". Boolean kinds read one
        /// byte, and two of them are rendered as text. Empty reads nothing, and a code outside the
        /// enum throws.
        /// </summary>
        public IGenericHeaderPair ReadGenericData(BinaryReader reader)
        {
            switch (Type)
            {
                case GenericDataType.Empty:
                    return new GenericHeaderPair<string>(this, "");
                case GenericDataType.i8:
                    return new GenericHeaderPair<sbyte>(this, reader.ReadSByte());
                case GenericDataType.u8:
                    return new GenericHeaderPair<byte>(this, reader.ReadByte());
                case GenericDataType.u16:
                    return new GenericHeaderPair<ushort>(this, reader.ReadUInt16());
                case GenericDataType.i16:
                    return new GenericHeaderPair<short>(this, reader.ReadInt16());
                case GenericDataType.u32:
                    return new GenericHeaderPair<uint>(this, reader.ReadUInt32());
                case GenericDataType.i32:
                    return new GenericHeaderPair<int>(this, reader.ReadInt32());
                case GenericDataType.f32:
                    return new GenericHeaderPair<float>(this, reader.ReadSingle());
                case GenericDataType.f64:
                    return new GenericHeaderPair<double>(this, reader.ReadDouble());
                case GenericDataType.String:
                    return new GenericHeaderPair<string>(this,
                        Encoding.ASCII.GetString(reader.ReadBytes((int)Length)).Replace("\0", ""));
                case GenericDataType.UniCodeString:
                    return new GenericHeaderPair<string>(this,
                        Encoding.Unicode.GetString(reader.ReadBytes((int)(Length * 2))).Replace("\0", ""));
                case GenericDataType.On_Off:
                    return new GenericHeaderPair<string>(this, reader.ReadBoolean() ? "On" : "Off");
                case GenericDataType.Yes_NO:
                    return new GenericHeaderPair<string>(this, reader.ReadBoolean() ? "Yes" : "No");
                case GenericDataType.True_False:
                    return new GenericHeaderPair<bool>(this, reader.ReadBoolean());
                default:
                    throw new NotImplementedException();
            }
        }
    }


    /// <summary>
    /// Holds a typed value; through the non-generic interface, Value is returned boxed.
    /// </summary>
    public class GenericHeaderPair<T> : IGenericHeaderPair where T : IComparable<T>
    {
        public GenericHeaderPair(GenericHeaderEntry headerEntry, T value)
        {
            HeaderEntry = headerEntry;
            Value = value;
        }

        public T Value { get; private set; }

        public GenericHeaderEntry HeaderEntry { get; }

        object IGenericHeaderPair.Value => Value;
    }
}
