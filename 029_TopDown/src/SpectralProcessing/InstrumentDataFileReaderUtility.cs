/*
 * Extension methods that add scan enumeration, chromatogram building, retention-time lookup and
 * spectrum averaging on top of a basic instrument data file reader. GetScanInfos walks the scan
 * number range and applies an optional filter. GetCentroidScans and GetProfileScans attach spectra
 * to each passing scan, and GetChromatogram reduces each centroid spectrum to one intensity per
 * scan. The averaging overloads turn a filter or a retention-time window into scan numbers, stream
 * those spectra lazily and hand them to an averager. ExtendedReaderWrapper routes its calls back
 * through these methods so that a plain reader can be used as an extended one.
 */
using System.Runtime.CompilerServices;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.SpectralProcessing;

public static class InstrumentDataFileReaderUtility
{
	/// <summary>
	/// Returns the same object when the reader already implements the extended interface, so no
	/// wrapper is stacked on it. Otherwise the wrapper takes the reader and disposes it when the
	/// wrapper itself is disposed.
	/// </summary>
	public static IInstrumentDataFileReaderExtended GetReaderExtended(this IInstrumentDataFileReader reader, IAverager averager)
	{
		if (reader is IInstrumentDataFileReaderExtended extended)
		{
			return extended;
		}

		return new ExtendedReaderWrapper(reader, averager);
	}

	public static async Task<ProfileScanInfo> GetProfileScanInfo(this IInstrumentDataFileReader reader,
		int scanNumber, CancellationToken cancellationToken = default)
	{
		// The two awaits run one after the other: the scan metadata is read first, then the
		// spectrum for the same scan number.
		var info = await reader.GetScanInfo(scanNumber, cancellationToken);
		var scan = await reader.GetProfileScanData(scanNumber, cancellationToken);

		return new ProfileScanInfo(scan, info);
	}

	public static async Task<CentroidScanInfo> GetCentroidScanInfo(this IInstrumentDataFileReader reader,
		int scanNumber, CancellationToken cancellationToken = default)
	{
		var info = await reader.GetScanInfo(scanNumber, cancellationToken);

		var scanData = await reader.GetCentroidScanData(scanNumber, cancellationToken);

		return new CentroidScanInfo(scanData, info);
	}

	public static async Task<ICollection<IScanFilterRules>> GetScanFilters(this IInstrumentDataFileReader reader,
		ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
	{
		// The set uses the filter comparer, so scans that yield equivalent filter rules collapse
		// into one entry, and the result holds each distinct filter once.
		var scanFilters = new HashSet<IScanFilterRules>(new ScanFilterEqualityComparer());

		// An extended reader's own GetScanInfos is used when available. For the wrapper, that call
		// forwards to the wrapped reader.
		var scanInfos = reader is IInstrumentDataFileReaderExtended ext ? ext.GetScanInfos(cancellationToken: cancellationToken) : GetScanInfos(reader, cancellationToken: cancellationToken);
		await foreach(var scanInfo in scanInfos)
		{
			// A new filter is built from every scan, including filtered-out duplicates; Add just
			// returns false for those already in the set.
			var filter = new ScanFilterRules(scanInfo, true, precursorTolerance, otherTolerances);
			scanFilters.Add(filter);
		}

		// Sorting uses the default ordering of the filter type, so the returned list has a stable
		// order regardless of scan order in the file.
		return scanFilters.OrderBy(x => x).ToList();
	}

	public static async IAsyncEnumerable<IScanInfo> GetScanInfos(this IInstrumentDataFileReader reader,
		IScanFilterRules? scanFilter = null,
		[EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		// Both ends are inclusive, so a file with scans 1 to 3 yields three scan infos, one per
		// scan number in the range.
		for (var scanNumber = reader.FirstScanNumber; scanNumber <= reader.LastScanNumber; scanNumber++)
		{
			// Cancellation is checked once per scan before its metadata is read, so a long file
			// can be stopped between scans.
			cancellationToken.ThrowIfCancellationRequested();

			var info = await reader.GetScanInfo(scanNumber);
			// With no filter every scan is yielded; with one, scans failing PassesFilter are
			// skipped without reading their spectra.
			if (scanFilter is not null && !scanFilter.PassesFilter(info))
			{
				continue;
			}

			yield return info;
		}
	}

	public static async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(this IInstrumentDataFileReader reader,
		IScanFilterRules? scanFilter = null,
		[EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		// Scan metadata is filtered first, and the centroid spectrum is read only for scans that
		// pass. Results are produced lazily, one scan at a time, as the caller enumerates.
		await foreach(var info in reader.GetScanInfos(scanFilter, cancellationToken).WithCancellation(cancellationToken))
		{
			var data = await reader.GetCentroidScanData(info.ScanNumber, cancellationToken);

			yield return new CentroidScanInfo(data, info);
		}
	}

	public static async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(this IInstrumentDataFileReader reader,
		IScanFilterRules? scanFilter = null,
		[EnumeratorCancellation]  CancellationToken cancellationToken = default)
	{
		await foreach(var info in reader.GetScanInfos(scanFilter, cancellationToken).WithCancellation(cancellationToken))
		{
			var data = await reader.GetProfileScanData(info.ScanNumber, cancellationToken);

			yield return new ProfileScanInfo(data, info);
		}
	}

	/// <summary>
	/// Returns the total ion chromatogram for the MS file.
	/// </summary>
	public static Task<ITimeScanIntensityData> GetTotalIonChromatogram(this IInstrumentDataFileReader reader,
		IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
	{
		return reader.GetChromatogram(x =>
		{
			// Sum of the centroid intensities gives each scan's total ion value; a scan with no
			// peaks contributes 0.
			return x.Intensity.Length == 0 ? 0 : x.Intensity.Sum();
		}, ChromatogramTraceType.TIC, scanFilter, cancellationToken);
	}

	/// <summary>
	/// Returns the base peak chromatogram for the MS file.
	/// </summary>
	public static Task<ITimeScanIntensityData> GetBasePeakChromatogram(this IInstrumentDataFileReader reader,
		IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
	{
		return reader.GetChromatogram(x =>
		{
			// The length check is required because Max on an empty sequence throws. An empty scan
			// therefore reports a base peak of 0.
			return x.Intensity.Length == 0 ? 0 : x.Intensity.Max();
		}, ChromatogramTraceType.BasePeak, scanFilter, cancellationToken);
	}

	public static Task<ITimeScanIntensityData> GetSelectedIonChromatogram(this IInstrumentDataFileReader reader,
		Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
	{
		return reader.GetChromatogram(data =>
		{
			var sum = 0.0;

			// Both bounds are inclusive. For a range of 500 to 501, peaks at 500.0 and 501.0 are
			// summed, while 499.9 is left out; a scan with no peak in range gives 0.
			for (var i = 0; i < data.Length; i++)
			{
				if (data.Mz[i] >= mzRange.Minimum && data.Mz[i] <= mzRange.Maximum)
				{
					sum += data.Intensity[i];
				}
			}

			return sum;
		}, ChromatogramTraceType.MzRange, scanFilter, cancellationToken);
	}

	/// <summary>
	/// Holds a chromatogram as three parallel arrays, where index i of Times, Scans and Intensities
	/// describes the same scan. Length is taken from Times, so the arrays must match in length.
	/// </summary>
	class TimeScanIntensityFullData : ITimeScanIntensityFullData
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
		/// On an empty chromatogram, indexing element 0 or Length - 1 throws. The First and Last
		/// properties therefore need at least one point.
		/// </summary>
		public double FirstTime => Times[0];
		public double LastTime => Times[Length - 1];

		public int? FirstScanNumber => Scans[0];
		public int? LastScanNumber => Scans[Length - 1];
		public int Length => Times.Length;

		/// <summary>
		/// The object is already the full-data form, so it returns itself and no copy is made.
		/// </summary>
		public ITimeScanIntensityFullData GetFullData()
		{
			return this;
		}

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

		public ChromatogramTraceType TraceType { get; }
	}

	static async Task<ITimeScanIntensityData> GetChromatogram(this IInstrumentDataFileReader reader,
		Func<ICentroidSpectrumFullData, double> getIntensityValue, ChromatogramTraceType traceType, IScanFilterRules? scanFilter = null,
		CancellationToken cancellationToken = default)
	{
		// Capacity is sized from the last scan number as an upper bound on how many scans can pass
		// the filter. This only avoids list regrowth and has no effect on the result.
		var scans = new List<int>(reader.LastScanNumber);
		var intensities = new List<double>(reader.LastScanNumber);
		var times = new List<double>(reader.LastScanNumber);
		await foreach(var centroidScan in reader.GetCentroidScans(scanFilter, cancellationToken))
		{
			// The full centroid form exposes the Mz and Intensity arrays the reducer reads, for
			// example Intensity.Sum() for the TIC.
			var scan = centroidScan.Spectrum.GetFullCentroidData();

			var intensity = getIntensityValue(scan);

			scans.Add(centroidScan.ScanInfo.ScanNumber);
			intensities.Add(intensity);

			// A single scan without a retention time aborts the whole chromatogram with an
			// exception, so no partial trace with mismatched arrays is returned.
			if (!centroidScan.ScanInfo.RetentionTime.HasValue)
			{
				throw new TopDownException("Scan is missing retention time.");
			}

			times.Add(centroidScan.ScanInfo.RetentionTime.Value);
		}

		// The three lists are appended in the same loop iteration, so their order and lengths
		// match when copied to arrays.
		return new TimeScanIntensityFullData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
	}

	/// <summary>
	/// The given values are treated as scan numbers and read one at a time as the averager pulls
	/// them, so the spectra are never all loaded up front.
	/// </summary>
	static async IAsyncEnumerable<IProfileSpectrum> GetProfileSpectra(this IInstrumentDataFileReader reader,
		IEnumerable<int> scanIndexes)
	{
		foreach(var scanIndex in scanIndexes)
		{
			yield return await reader.GetProfileScanData(scanIndex);
		}
	}

	static async IAsyncEnumerable<ICentroidSpectrum> GetCentroidSpectra(this IInstrumentDataFileReader reader,
		IEnumerable<int> scanIndexes)
	{
		foreach(var scanIndex in scanIndexes)
		{
			yield return await reader.GetCentroidScanData(scanIndex);
		}
	}

	public static async Task<int> GetScanNumberFromRetentionTime(this IInstrumentDataFileReader reader, double retentionTime)
	{
		// Every scan's metadata is loaded on each call, and scans without a retention time are
		// dropped. Sorting by retention time gives the binary search the ascending array it needs.
		var allScans = (await reader.GetScanInfos().ToListAsync()).Where(s => s.RetentionTime.HasValue).OrderBy(s => s.RetentionTime).ToList();

		var closestIndex = allScans.Select(s => s.RetentionTime!.Value).ToArray().BinarySearchClosestOrEqualValue(retentionTime);

		// The search result indexes the sorted list, not the scan range, so it is mapped back to
		// that scan's number.
		return allScans[closestIndex].ScanNumber;
	}

	public static async Task<IProfileSpectrum> AverageProfile(this IInstrumentDataFileReader reader, IProfileAverager averager, IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
	{
		var profileSpectra = reader.GetProfileSpectra(scanIndexes);
		return await averager.Average(profileSpectra, cancellationToken);
	}

	public static async Task<ICentroidSpectrum> AverageCentroid(this IInstrumentDataFileReader reader, ICentroidAverager averager, IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
	{
		var centroidSpectra = reader.GetCentroidSpectra(scanIndexes);
		return await averager.Average(centroidSpectra, cancellationToken);
	}

	public static async Task<IProfileSpectrum> AverageProfile(this IInstrumentDataFileReader reader, IAverager averager, IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
	{
		// The filtered scan infos are collected into a list first, and only their scan numbers are
		// passed on to the scan-number overload.
		var scans = await reader.GetScanInfos(scanFilter).ToListAsync();
		return await reader.AverageProfile(averager, scans.Select(s => s.ScanNumber), cancellationToken);
	}

	public static async Task<ICentroidSpectrum> AverageCentroid(this IInstrumentDataFileReader reader, IAverager averager, IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
	{
		var scans = await reader.GetScanInfos(scanFilter).ToListAsync();
		return await reader.AverageCentroid(averager, scans.Select(s => s.ScanNumber), cancellationToken);
	}

	public static async Task<IProfileSpectrum> AverageProfile(this IInstrumentDataFileReader reader, IProfileAverager averager, double rtStart, double rtEnd, CancellationToken cancellationToken = default)
	{
		// Each boundary lookup loads all scan metadata again, so one call reads the file's scan
		// infos twice.
		var start = await reader.GetScanNumberFromRetentionTime(rtStart);
		var end = await reader.GetScanNumberFromRetentionTime(rtEnd);
		// The range is inclusive of both scans, and every scan number between them is averaged
		// with no filter applied. For example, start 100 and end 104 give scans 100 to 104. If the
		// end scan comes before the start scan, the count is negative and Enumerable.Range throws.
		return await reader.AverageProfile(averager, Enumerable.Range(start, (end - start) + 1), cancellationToken);
	}

	public static async Task<ICentroidSpectrum> AverageCentroid(this IInstrumentDataFileReader reader, ICentroidAverager averager, double rtStart, double rtEnd, CancellationToken cancellationToken = default)
	{
		var start = await reader.GetScanNumberFromRetentionTime(rtStart);
		var end = await reader.GetScanNumberFromRetentionTime(rtEnd);
		// Same inclusive scan range as the profile overload, with a start of 100 and end of 104
		// averaging five centroid spectra.
		return await reader.AverageCentroid(averager, Enumerable.Range(start, end - start + 1), cancellationToken);
	}

	// Add averaging to an existing reader

	class ExtendedReaderWrapper : IInstrumentDataFileReaderExtended
	{
		readonly IInstrumentDataFileReader reader;
		/// <summary>
		/// Used for all of the wrapper's averaging overloads, whether they select scans by scan
		/// numbers, by filter or by retention-time window.
		/// </summary>
		readonly IAverager averager;

		public ExtendedReaderWrapper(IInstrumentDataFileReader reader, IAverager averager)
		{
			this.reader = reader;
			this.averager = averager;
		}

		public int FirstScanNumber => reader.FirstScanNumber;
		public int LastScanNumber => reader.LastScanNumber;
		public string FilePath => reader.FilePath;

		public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
		{
			// Passing the wrapper rather than the inner reader keeps the averaging path going
			// through the wrapper's own forwarding reads.
			return await InstrumentDataFileReaderUtility.AverageProfile(this, averager, scanIndexes, cancellationToken);
		}

		public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
		{
			return await InstrumentDataFileReaderUtility.AverageCentroid(this, averager, scanIndexes, cancellationToken);
		}

		public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
		{
			return await InstrumentDataFileReaderUtility.AverageProfile(this, averager, scanFilter, cancellationToken);
		}

		public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
		{
			return await InstrumentDataFileReaderUtility.AverageCentroid(this, averager, scanFilter, cancellationToken);
		}

		public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
		{
			return await InstrumentDataFileReaderUtility.AverageProfile(this, averager, rtStart, rtEnd, cancellationToken);
		}

		public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
		{
			return await InstrumentDataFileReaderUtility.AverageCentroid(this, averager, rtStart, rtEnd, cancellationToken);
		}

		public void Dispose()
		{
			// The wrapper owns the wrapped reader, so disposing the wrapper closes the underlying
			// file reader as well.
			this.reader?.Dispose();
		}

		public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
		{
			return await reader.GetBasePeakChromatogram(scanFilter, cancellationToken);
		}
		
		public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
		{
			return await reader.GetCentroidScanData(scanNumber, cancellationToken);
		}
		
		public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
		{
			return await reader.GetCentroidScanInfo(scanNumber, cancellationToken);
		}
		
		public async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null,
			[EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			// The inner sequence is re-yielded so that this method has its own async iterator,
			// with a cancellation token attached through WithCancellation.
			await foreach(var info in reader.GetCentroidScans(scanFilter, cancellationToken).WithCancellation(cancellationToken))
			{
				yield return info;
			}
		}
		
		public Task<DateTime?> GetDateAcquired(CancellationToken token = default)
		{
			// The acquisition date comes from the inner reader only when it implements the
			// extended interface; otherwise the result is null. Readers wrapped by
			// GetReaderExtended never implement it, so they always get null here.
			return (reader as IInstrumentDataFileReaderExtended)?.GetDateAcquired(token) ?? Task.FromResult<DateTime?>(null);
		}

		public async Task<double> GetIsolationWindowWidth(int scanNumber)
		{
			return await reader.GetIsolationWindowWidth(scanNumber);
		}

		public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber,
			CancellationToken cancellationToken = default)
		{
			return await reader.GetProfileScanData(scanNumber, cancellationToken);
		}
		
		public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber,
			CancellationToken cancellationToken = default)
		{
			return await reader.GetProfileScanInfo(scanNumber, cancellationToken);
		}
		
		public async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null,
			[EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			await foreach(var info in reader.GetProfileScans(scanFilter, cancellationToken).WithCancellation(cancellationToken))
			{
				yield return info;
			}
		}
		
		public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
		{
			return await reader.GetScanInfo(scanNumber, cancellationToken);
		}
		
		public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null,
			[EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			await foreach(var info in reader.GetScanInfos(scanFilter, cancellationToken).WithCancellation(cancellationToken))
			{
				yield return info;
			}
		}
		
		public async Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules? scanFilter = null,
			CancellationToken cancellationToken = default)
		{
			return await reader.GetSelectedIonChromatogram(mzRange, scanFilter, cancellationToken);
		}
		
		public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? scanFilter = null,
			CancellationToken cancellationToken = default)
		{
			return await reader.GetTotalIonChromatogram(scanFilter, cancellationToken);
		}

		public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null,
			ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
		{
			// Passing the wrapper makes the helper take its extended branch, which calls back into
			// this class's GetScanInfos.
			return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
		}
	}
}
