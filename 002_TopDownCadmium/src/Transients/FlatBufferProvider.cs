/*
 * Supplies STORI payloads from three kinds of input: a folder of .stori files, a zip archive
 * holding such files, or a RAW file whose scans embed CDMS data. The static factories return a
 * private provider, and the archive and RAW factories first check that the file exists. Every
 * provider offers a validity check, a file count, enumeration with an optional name filter,
 * scan-filter ranges, and disposal. Each returned IStoriBytesInfo produces its bytes on demand.
 * Folder entries read their file on every GetBytes call, archive entries are read into memory
 * while enumerating, and RAW entries pull a scan's CDMS subsection from the provider's shared
 * reader. Only RAW-backed entries can also return centroid peaks, injection time and calibration
 * coefficients through the GetRawAdditionalData extension. RAW and archive entries need the
 * provider to stay undisposed while they are used.
 */
using Google.FlatBuffers;
using MathNet.Numerics.LinearAlgebra;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Thermo;
using TopDownProteomics.MassSpectrometry;
using Vector = System.Numerics.Vector<float>;

namespace TopDown.Cadmium.Transients;

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

public static class FlatBufferProvider
{
    /// <summary>
    /// The directory's existence is not checked here, but the constructor's GetFiles call throws
    /// for a missing directory and lists the files only once, so .stori files added later are not
    /// seen.
    /// </summary>
    public static IStoriBytesProvider CreateFromDirectory(DirectoryInfo inputDirectory)
    {
        return new FlatBufferDirectory(inputDirectory);
    }

    public static IStoriBytesProvider CreateFromArchive(FileInfo archive)
    {
        // Missing files fail here with the full path, before any stream or reader is opened.
        if (!archive.Exists)
        {
            throw new FileNotFoundException("Can't find archive file.", archive.FullName);
        }

        return new FlatBufferZip(archive);
    }

    public static IStoriBytesProvider CreateFromRawFile(FileInfo rawFile)
    {
        if (!rawFile.Exists)
        {
            throw new FileNotFoundException("Can't find RAW file.", rawFile.FullName);
        }

        return new FlatBufferRaw(rawFile);
    }



    public async static Task<IStoriRawAdditionalData> GetRawAdditionalData(this RawFileReader reader, int scanNumber)
    {
        // The centroid arrays are read in parallel by index, so Mz, Intensity, Baseline and Noise
        // at index i describe the same peak.
        var data = (await reader.GetCentroidScanData(scanNumber)).GetFullCentroidData();

        var peaks = new List<(double, float)>(data.Length);

        for (int i = 0; i < data.Length; i++)
        {
            // Signal-to-noise is measured above the baseline. For example, intensity 110, baseline
            // 10 and noise 30 give (110 − 10) / (30 − 10) = 5.
            double signalToNoise = (data.Intensity[i] - data.Baseline[i]) / (data.Noise[i] - data.Baseline[i]);
            peaks.Add((data.Mz[i], (float)signalToNoise));
        }

        var injectionTime = await reader.FindInLog<double>(scanNumber, "Ion Injection Time (ms)");

        // A zero from the log lookup is replaced by 1000 ms, so that scan reports an injection
        // time of exactly 1 second.
        if (injectionTime == 0)
        {
            injectionTime = 1000;
        }

        // ReSharper disable once InconsistentNaming
        double B, C;

        (B, C) = await reader
            .GetCalibrationCoeffients(scanNumber);

        // Milliseconds become seconds here, so 50 ms is stored as 0.05. B and C are passed through
        // unchanged from GetCalibrationCoeffients.
        return new StoriRawAdditionalData
        {
            ScanNumber = scanNumber,
            InjectionTimeSeconds = injectionTime / 1000.0,
            B = B,
            C = C,
            CentroidPeaks = peaks
        };
    }


    /// <summary>
    /// Immutable carrier for one scan's extra RAW data; CentroidPeaks holds (m/z, signal-to-noise)
    /// pairs in centroid order.
    /// </summary>
    private class StoriRawAdditionalData : IStoriRawAdditionalData
    {
        public int ScanNumber { get; init; }
        public double InjectionTimeSeconds { get; init; }
        public double B { get; init; }
        public double C { get; init; }
        public IList<(double, float)>? CentroidPeaks { get; init; }
    }


    private class FlatBufferDirectory : IStoriBytesProvider
    {
        private FileInfo[] _files;

        /// <summary>
        /// Uses the creation time of whichever file GetFiles listed first.
        /// </summary>
        public DateTime? DateAcquired => _files?.First().CreationTime;

        public FlatBufferDirectory(DirectoryInfo directory)
        {
            _files = directory.GetFiles("*.stori");
        }

        public void ConfirmValidData()
        {
            // An empty folder is the only condition rejected; file contents are not inspected.
            if (_files?.Length == 0)
            {
                throw new StoriBytesProviderException($"Directory doesn't contain any STORI files.");
            }
        }

        public int GetFileCount()
        {
            return _files.Length;
        }

        /// <summary>
        /// Both branches are deferred LINQ, and the filter receives the bare file name without its
        /// directory. Each FlatBufferInfo rereads the file from disk on every GetBytes call.
        /// </summary>
        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            if (shouldInclude != null)
            {
                return _files.Where(x => shouldInclude(x.Name))
                    .Select(x => new FlatBufferInfo(x.Name, () => File.ReadAllBytes(x.FullName)));
            }
            
            return _files.Select(x => new FlatBufferInfo(x.Name, () => File.ReadAllBytes(x.FullName)));
        }

        /// <summary>
        /// A folder carries no scan filter information, so no ranges are reported.
        /// </summary>
        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            return null;
        }

        /// <summary>
        /// Nothing is held open, because files are read only inside the per-entry delegates.
        /// </summary>
        public void Dispose()
        {

        }
    }

    private class FlatBufferZip : IStoriBytesProvider
    {
        private FileStream _fileStream;
        private ZipArchive _archive;
        /// <summary>
        /// Materialized once, so Count, DateAcquired and the range end all refer to the same set of
        /// entries.
        /// </summary>
        private IReadOnlyCollection<ZipArchiveEntry> _storiEntries;

        /// <summary>
        /// Uses the last-write timestamp stored in the first matching archive entry.
        /// </summary>
        public DateTime? DateAcquired => _storiEntries?.First().LastWriteTime.DateTime;

        public FlatBufferZip(FileInfo archive)
        {
            // The stream and archive stay open for the provider's lifetime because entries are
            // opened lazily during enumeration.
            _fileStream = new FileStream(archive.FullName, FileMode.Open, FileAccess.Read);
            _archive = new(_fileStream, ZipArchiveMode.Read);
            // The suffix match on the entry name is case-sensitive, so an entry ending in ".STORI"
            // is skipped.
            _storiEntries = _archive.Entries.Where(x => x.Name.EndsWith(".stori")).ToList();
        }

        public void ConfirmValidData()
        {
            if (_storiEntries?.Count == 0)
            {
                throw new StoriBytesProviderException($"Archive doesn't contain any STORI files.");
            }
        }

        public int GetFileCount()
        {
            return _storiEntries.Count;
        }

        /// <summary>
        /// This iterator runs only while it is enumerated, so it must finish before Dispose. The
        /// filter sees the entry's path inside the archive, while the resulting info is named with
        /// the bare entry name.
        /// </summary>
        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            foreach (var entry in _storiEntries)
            {
                if (shouldInclude == null || shouldInclude(entry.FullName))
                {
                    byte[] bytes;
                    using (var stream = entry.Open())
                    {
                        bytes = GetAllBytes(stream);
                    }
                    // The bytes are already decompressed, so the delegate returns the same array
                    // instance on every GetBytes call.
                    yield return new FlatBufferInfo(entry.Name, () => bytes);
                }
            }
        }

        /// <summary>
        /// Copies the whole decompressed entry, because an entry stream has to be read through from
        /// its start.
        /// </summary>
        private static byte[] GetAllBytes(Stream sourceStream)
        {
            using var memoryStream = new MemoryStream();
            sourceStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            // The fragmentation method is inferred from the archive's path, since the archive
            // holds no scan headers.
            var file = _fileStream.Name;
            
            // Matches are case-sensitive and tried top to bottom, so a path containing both "HCD"
            // and "ETD" is treated as HCD. A path with none of the tokens yields no ranges.
            var method = file switch
            {
                string x when x.Contains("HCD") => "HCD",
                string x when x.Contains("ETD") => "ETD",
                string x when x.Contains("ETciD") => "ETciD",
                string x when x.Contains("EThcD") => "EThcD",
                _ => null
            };

            // One range spans entries 1 through Count. "EThcD" becomes "FTMS Full ms2 0.0@etd0
            // 0.0@hcd0 [0.0-0.0]", and "HCD" becomes "FTMS Full ms2 0.0@HCD0 [0.0-0.0]". The inner
            // switch throws for any other method that FragmentationMethod reports as both
            // collision- and electron-based.
            return 
                method == null ? null :
                FragmentationMethod.IsCollisionBasedFragmentation(method) && FragmentationMethod.IsElectronBasedFragmentation(method) ?
                 [
                    new ScanInfoRange($"FTMS Full ms2 0.0@etd0 0.0@{(method switch
                    {
                        "ETciD" => "cid",
                        "EThcD" => "hcd",
                        _ => throw new NotSupportedException(method)
                    })}0 [0.0-0.0]", 1, _storiEntries.Count)
                 ] : 
                 [
                    new ScanInfoRange($"FTMS Full ms2 0.0@{method}0 [0.0-0.0]", 1, _storiEntries.Count)
                 ];
        }

        public void Dispose()
        {
            // After this, entries can no longer be opened, so a pending GetStoriBytes enumeration
            // would fail.
            _fileStream?.Dispose();
            _archive?.Dispose();
        }
    }

    private class FlatBufferRaw : IStoriBytesProvider
    {
        /// <summary>
        /// Stays null when opening failed, and every member below then falls back to an empty or
        /// null result.
        /// </summary>
        private RawFileReader? _rawFileReader;

        public DateTime? DateAcquired => _rawFileReader?.DateAcquired;

        public FlatBufferRaw(FileInfo rawFile)
        {
            // Any failure to open the RAW file is swallowed, so the problem surfaces later when
            // ConfirmValidData throws.
            try
            {
                _rawFileReader = new RawFileReader(rawFile.FullName);
            }
            catch
            {
                _rawFileReader?.Dispose();
                _rawFileReader = null;
            }
        }

        public void ConfirmValidData()
        {
            if (_rawFileReader == null)
            {
                throw new StoriBytesProviderException($"RAW file does not contain MS data.");
            }

            // Scan number 1 is probed, and a null subsection means the file has no CDMS data at
            // all.
            var firstCdmsSubsection = _rawFileReader.GetCdmsSubsection(1) ??
                                      throw new StoriBytesProviderException(
                                          "RAW file does not contain CDMS data.");

            // The subsection exists but holds zero bytes, meaning no ions were recorded.
            if (firstCdmsSubsection.Length == 0)
            {
                throw new StoriBytesProviderException(
                    "RAW file contains no CDMS ions in additional data packet.");
            }
        }

        public int GetFileCount()
        {
            if (_rawFileReader == null)
                return 0;
            
            // The scan range is inclusive, so first scan 1 and last scan 500 give 500.
            return _rawFileReader.LastScanNumber - _rawFileReader.FirstScanNumber + 1;
        }

        public IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null)
        {
            if (_rawFileReader == null)
                yield break;
            
            // An info is created for every scan without checking for CDMS data, which is only
            // fetched when GetBytes is called.
            for (int scanNumber = _rawFileReader.FirstScanNumber; scanNumber <= _rawFileReader.LastScanNumber; scanNumber++)
            {
                var info = new AdditionalRawInfo(scanNumber, _rawFileReader);
                // The filter sees the synthesized name "Raw Scan N", not a file on disk.
                if (shouldInclude == null || shouldInclude(info.FileName))
                {
                    yield return info;
                }
            }
        }

        public ICollection<IScanInfoRange>? GetScanInfoRanges()
        {
            if (_rawFileReader == null)
                return null;

            // Consecutive scans with identical filter strings are merged into runs. For example,
            // scans 1–3 with filter A and 4–5 with filter B give (A, 1, 3) and (B, 4, 5).
            var result = new List<IScanInfoRange>();

            string? previous = null;
            
            int start = _rawFileReader.FirstScanNumber;

            for (int scanNumber = _rawFileReader.FirstScanNumber;
                 scanNumber <= _rawFileReader.LastScanNumber;
                 scanNumber++)
            {
                // The lambda captures the loop variable, but GetResult blocks before the
                // increment, so the intended scan is read. Scans are fetched one at a time.
                var scanInfo = Task.Run(() => _rawFileReader.GetScanInfo(scanNumber)).GetAwaiter().GetResult();
                var rules = new ScanFilterRules(scanInfo);
                
                var current = ScanFilterUtility.WriteString(rules);
                
                if (previous == null)
                {
                    previous = current;
                }
                else if (previous != current)
                {
                    // A change of filter closes the previous run at the preceding scan and starts
                    // a new run here.
                    result.Add(new ScanInfoRange(previous, start, scanNumber - 1));
                    start = scanNumber;
                    previous = current;
                }
            }
            
            // Closes the last open run. When the file has no scans the loop never runs, this test
            // fails, and the list stays empty.
            if (start <= _rawFileReader.LastScanNumber)
            {
                result.Add(new ScanInfoRange(previous ?? string.Empty, start, _rawFileReader.LastScanNumber));
            }

            return result;
        }

        public void Dispose()
        {
            // Every AdditionalRawInfo created by this provider shares this reader and cannot be
            // used after disposal.
            _rawFileReader?.Dispose();
        }
    }

    private class FlatBufferInfo : IStoriBytesInfo
    {
        private Func<byte[]> _func;

        public FlatBufferInfo(string fileName, Func<byte[]> func)
        {
            FileName = fileName;
            this._func = func;
        }

        public string FileName { get; set; }
        public StoriBytesFormat Format => StoriBytesFormat.FlatBuffer;

        /// <summary>
        /// Calls the delegate on every request, so folder entries reread their file each time and
        /// archive entries return their cached array.
        /// </summary>
        public byte[] GetBytes()
        {
            return _func();
        }


        /// <summary>
        /// Only RAW-backed entries carry extra scan data; STORI file entries have none.
        /// </summary>
        public IStoriRawAdditionalData GetRawAdditionalData()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Wraps one scan of a shared RAW reader. The reader is not owned here, so its lifetime belongs
    /// to the provider.
    /// </summary>
    private class AdditionalRawInfo : IStoriBytesInfo
    {
        private readonly int _scanNumber;
        private readonly RawFileReader _rawFile;

        public AdditionalRawInfo(int scanNumber, RawFileReader rawFile)
        {
            _scanNumber = scanNumber;
            _rawFile = rawFile;
        }

        public string FileName => $"Raw Scan {_scanNumber}";
        public StoriBytesFormat Format => StoriBytesFormat.EmbeddedRaw;

        public byte[] GetBytes()
        {
            // The subsection is fetched on every call, and a scan without one throws instead of
            // returning null.
            return _rawFile.GetCdmsSubsection(_scanNumber) 
                   ?? throw new StoriBytesProviderException($"Scan {_scanNumber} does not contain valid CDMS data.");
        }

        public IStoriRawAdditionalData GetRawAdditionalData()
        {
            // Blocks the caller until the async RAW queries for this scan have completed.
            return Task
                .Run(async () => await _rawFile
                    .GetRawAdditionalData(_scanNumber))
                .GetAwaiter().GetResult();
        }
    }
}

// The `ScanInfoRange` class represents a range of STORI files with the same scan filter.
// The `ScanFilter` property gives the scan filter string for the range,
// and the `Start` and `End` properties give the start and end scan number of the range.
public class ScanInfoRange : IScanInfoRange
{
    /// <summary>
    /// Start and End are both inclusive scan numbers, as the RAW and archive providers produce
    /// them.
    /// </summary>
    public ScanInfoRange(string scanFilter, int start, int end)
    {
        ScanFilter = scanFilter;
        Start = start;
        End = end;
    }

    public string ScanFilter { get; }

    public int Start { get; }

    public int End { get; }
}
