/*
 * Extension methods on an instrument data file reader that pair scan metadata with profile or
 * centroid spectra and reduce scans to chromatograms. GetScanInfos walks scan numbers from first
 * to last, dropping scans an optional filter rejects. GetCentroidScans and GetProfileScans load a
 * spectrum for each scan that stream yields. GetChromatogram consumes the centroid stream and
 * turns each scan into one intensity through a caller-supplied function. The TIC, base-peak and
 * selected-ion chromatograms differ only in that function and their trace type, and every result
 * is held in a private array-backed class.
 */
using System.Runtime.CompilerServices;
using TopDown.MassSpectrometry;
using System.Linq;
using TopDown.SpectralProcessing.Scans.Filters;

namespace TopDown.SpectralProcessing;

public static class InstrumentDataFileReaderUtility
{
    public static async Task<ProfileScanInfo> GetProfileScanInfo(this IInstrumentDataFileReader reader, int scanNumber, CancellationToken cancellationToken = default)
    {
        // Metadata is awaited before the spectrum is requested, so the two reads run one after the
        // other, not concurrently.
        var scanInfo = await reader.GetScanInfo(scanNumber, cancellationToken: cancellationToken);
        return new ProfileScanInfo(await reader.GetProfileScanData(scanNumber, cancellationToken: cancellationToken), scanInfo);
    }
    
    public static async Task<CentroidScanInfo> GetCentroidScanInfo(this IInstrumentDataFileReader reader, int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanInfo = await reader.GetScanInfo(scanNumber, cancellationToken: cancellationToken);
        return new CentroidScanInfo(await reader.GetCentroidScanData(scanNumber, cancellationToken: cancellationToken), scanInfo);
    }
    
    public static async IAsyncEnumerable<IScanInfo> GetScanInfos(this IInstrumentDataFileReader reader, IScanFilterRules? scanFilter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        // Both ends of the range are inclusive. Every scan's metadata is read, even for scans the
        // filter then rejects, because the filter needs that metadata to decide.
        for (int scanNumber = reader.FirstScanNumber; scanNumber <= reader.LastScanNumber; scanNumber++)
        {
            // Cancellation is checked once per scan, before its read, not inside the read itself.
            cancellationToken.ThrowIfCancellationRequested();
            var scanInfo = await reader.GetScanInfo(scanNumber);

            if (scanFilter != null && !scanFilter.PassesFilter(scanInfo))
            {
                continue;
            }

            yield return scanInfo;
        }
    }
    
    public static async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(this IInstrumentDataFileReader reader, IScanFilterRules? scanFilter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        await foreach (var scanInfo in reader.GetScanInfos(scanFilter, cancellationToken: cancellationToken).WithCancellation(cancellationToken))
        {
            // Spectrum data is fetched only for scans that passed the filter.
            var centroidSpectrum = await reader.GetCentroidScanData(scanInfo.ScanNumber);

            yield return new CentroidScanInfo(centroidSpectrum, scanInfo);
        }
    }
    
    public static async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(this IInstrumentDataFileReader reader, IScanFilterRules? scanFilter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        await foreach (var scanInfo in reader.GetScanInfos(scanFilter, cancellationToken: cancellationToken).WithCancellation(cancellationToken))
        {
            // Same as the centroid path, but loads profile data; the local name is reused from
            // that method.
            var centroidSpectrum = await reader.GetProfileScanData(scanInfo.ScanNumber);

            yield return new ProfileScanInfo(centroidSpectrum, scanInfo);
        }
    }
    
    public static Task<ITimeScanIntensityData> GetTotalIonChromatogram(this IInstrumentDataFileReader reader, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
    {
        // Sum of an empty sequence is already 0, so the length guard changes nothing for the TIC.
        return GetChromatogram(reader, (x) => x.Intensity.Length > 0 ? x.Intensity.Sum() : 0, ChromatogramTraceType.TIC, scanFilter: scanFilter, cancellationToken: cancellationToken);
    }
    
    public static Task<ITimeScanIntensityData> GetBasePeakChromatogram(this IInstrumentDataFileReader reader, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
    {
        // The guard is needed here because Max on an empty sequence throws, while an empty scan
        // should give 0.
        return GetChromatogram(reader, (x) => x.Intensity.Length > 0 ? x.Intensity.Max() : 0, ChromatogramTraceType.BasePeak, scanFilter: scanFilter, cancellationToken: cancellationToken);
    }
    
    public static Task<ITimeScanIntensityData> GetSelectedIonChromatogram(this IInstrumentDataFileReader reader, Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
    {
        // Adds the intensity of every peak whose m/z lies inside the inclusive range. For example,
        // with range 500–501 and peaks at 499.9, 500.0, 500.5 and 501.2 with intensities 10, 20,
        // 30 and 40, the result is 20 + 30 = 50.
        double getIntensityValue(ICentroidSpectrumFullData data)
        {
            var intensityValue = 0.0;

            for (int i = 0; i < data.Length; i++)
            {
                if (data.Mz[i] >= mzRange.Minimum && data.Mz[i] <= mzRange.Maximum)
                {
                    intensityValue += data.Intensity[i];
                }
            }

            return intensityValue;
        }

        return GetChromatogram(reader, getIntensityValue, ChromatogramTraceType.MzRange, scanFilter: scanFilter, cancellationToken: cancellationToken);
    }
    
    private static async Task<ITimeScanIntensityData> GetChromatogram(IInstrumentDataFileReader reader, Func<ICentroidSpectrumFullData, double> getIntensityValue, ChromatogramTraceType traceType, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
    {
        // LastScanNumber is only a capacity hint; the lists still grow if more scans arrive.
        var scans = new List<int>(reader.LastScanNumber);
        var intensities = new List<double>(reader.LastScanNumber);
        var times = new List<double>(reader.LastScanNumber);

        await foreach (var scanInfo in reader.GetCentroidScans(scanFilter, cancellationToken: cancellationToken))
        {
            var centroidedSpectrum = scanInfo.Spectrum.GetFullCentroidData();
            var intensity = getIntensityValue(centroidedSpectrum);

            scans.Add(scanInfo.ScanInfo.ScanNumber);
            intensities.Add(intensity);

            // Any scan lacking a retention time aborts the whole chromatogram, so no partial
            // result is returned even though this scan was already added.
            if (!scanInfo.ScanInfo.RetentionTime.HasValue)
            {
                throw new Exception("Scan is missing retention time.");
            }

            times.Add(scanInfo.ScanInfo.RetentionTime.Value);
        }

        // The three arrays are parallel, so index i gives the time, scan number and intensity of
        // the same scan.
        return new TimeScanIntensityFullData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
    }

    private class TimeScanIntensityFullData : ITimeScanIntensityFullData
    {
        public TimeScanIntensityFullData(double[] times, int[] scans, double[] intensities, ChromatogramTraceType traceType)
        {
            Times = times;
            Scans = scans;
            Intensities = intensities;
            TraceType = traceType;
        }

        public double[] Times { get; }

        public int[] Scans { get; }

        public double[] Intensities { get; }

        /// <summary>
        /// These accessors index directly, so they throw when no scan passed the filter and the
        /// arrays are empty.
        /// </summary>
        public double FirstTime => Times[0];

        public double LastTime => Times[^1];

        public int? FirstScanNumber => Scans[0];

        public int? LastScanNumber => Scans[^1];

        public int Length => Times.Length;

        public ChromatogramTraceType TraceType { get; }

        /// <summary>
        /// Returns this same instance, because the object already holds the full data.
        /// </summary>
        public ITimeScanIntensityFullData GetFullData()
        {
            return this;
        }

        /// <summary>
        /// These getters return the stored arrays themselves, so a caller that changes an element
        /// changes this chromatogram.
        /// </summary>
        public double[] GetIntensities()
        {
            return Intensities;
        }

        public int[] GetScanNumbers()
        {
            return Scans;
        }

        public double[] GetTimes()
        {
            return Times;
        }
    }
}
