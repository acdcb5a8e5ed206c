using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

using ThermoFisher.CommonCore.RawFileReader;
using Range = ThermoFisher.CommonCore.Data.Business.Range; // the vendor range, not System.Range (net10.0 build)

namespace ThermoFisher.CommonCore.RawFileWriter
{
	/// <summary>
	/// Extensions that extend the existing classes to export data to Raw Files
	/// </summary>
	public static class ExportRawFileExtension
	{
		#region ExportToRawFile methods

		/// <summary>
		/// Writes the <paramref name="srcRawFile"/> scans to a .raw file
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="scansToWrite">An <see cref="IEnumerable{int}"/> of scan numbers to export, each is a one-based value</param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportToRawFile(this IRawDataPlus srcRawFile, string exportFileName, IEnumerable<int> scansToWrite,
			IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null, KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			bool result = false;
			ValidateImportRawFile(srcRawFile);
			ValidateStatusLogAdditionalItems(additionalStatusEntries);

			bool saved;

			// The file will exist after the instruments device is opened
			using (var writer = RawFileWriterFactory.GetRawFileWriter(exportFileName, true))
			{
				// Only write the data if the raw file write passes
				if (!writer.IsError)
				{
					IHeaderItem[] statusLogHeaders = additionalStatusEntries.Key;
					object[] additionalData = additionalStatusEntries.Value;

					if (massSpecRunHeaderInfo is null)
					{
						massSpecRunHeaderInfo = CreateDefaultMassSpecRunHeaderInfo(srcRawFile);
					}

					using (var instrumentWriter = ExportRawFileInitializer(writer, srcRawFile, massSpecRunHeaderInfo, statusLogHeaders))
					{
						// The order is status logs, tune data, error logs, then scans, and the &&
						// chain stops at the first step that fails. The file is still saved below
						// in that case, so a partly written file can remain on disk.
						if (instrumentWriter != null
							&& !instrumentWriter.HasError
							&& ExportAllStatusLogEntries(instrumentWriter, srcRawFile, additionalData)
							&& ExportTuneData(instrumentWriter, srcRawFile)
							&& ExportErrorLogs(instrumentWriter, srcRawFile)
							&& ExportMassSpecData(instrumentWriter, srcRawFile, scansToWrite))
						{
							result = true;
						}
					}
				}

				// Saving runs even when the writer reported an error or a step failed, so the file
				// handle is always completed before the writer is disposed.
				saved = writer.SaveRawFile(false);
			}

			// The non-short-circuit & is used, so the result is true only when both the export and
			// the save succeeded; the save has already run by this point either way.
			return result & saved;
		}
		#endregion

		#region ExportScanSliceToRawFile method

		/// <summary>
		/// Writes the <paramref name="srcRawFile"/> scans to a .raw file, including scan statistics and instrument status log values.
		/// This method applies the specified <paramref name="massRanges"/> as if they are data dependent MS2+ scans produced by the instrument.
		/// The precursor mass in the ScanEvent will change to match the new data, so the trailer extra for "Monoisotopic M/Z:" is not copied
		/// from the source raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="scansToWrite">An <see cref="IEnumerable{int}"/> of scan numbers to export, each is a one-based value</param>
		/// <param name="massRanges"><see cref="Array"/> of mass ranges to keep in the written scans</param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">
		/// An optional pair representing additional status log items to add to the raw file.
		/// The keys are the human-readable log headers, and the values are the data values.
		/// This method assumes that the data is non-variable data.
		/// </param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportScanSliceToRawFile(this IRawDataPlus srcRawFile, string exportFileName, IEnumerable<int> scansToWrite,
			IRangeAccess[] massRanges, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			bool result = false;
			ValidateImportRawFile(srcRawFile);
			ValidateStatusLogAdditionalItems(additionalStatusEntries);

			bool saved;

			// The file will exist after the instruments device is opened
			using (var writer = RawFileWriterFactory.GetRawFileWriter(exportFileName, true))
			{
				// Only write the data if the raw file write passes
				if (!writer.IsError)
				{
					IHeaderItem[] statusLogHeaders = additionalStatusEntries.Key;
					object[] additionalData = additionalStatusEntries.Value;

					if (massSpecRunHeaderInfo is null)
					{
						massSpecRunHeaderInfo = CreateDefaultMassSpecRunHeaderInfo(srcRawFile);
					}

					using (var instrumentWriter = ExportRawFileInitializer(writer, srcRawFile, massSpecRunHeaderInfo, statusLogHeaders))
					{
						// The same ordered chain as the plain export; only the scan step differs
						// because it applies the mass ranges to every scan.
						if (instrumentWriter != null
							&& !instrumentWriter.HasError
							&& ExportAllStatusLogEntries(instrumentWriter, srcRawFile, additionalData)
							&& ExportTuneData(instrumentWriter, srcRawFile)
							&& ExportErrorLogs(instrumentWriter, srcRawFile)
							&& ExportMassSpecData(instrumentWriter, srcRawFile, scansToWrite, massRanges))
						{
							result = true;
						}
					}
				}

				// Saving runs even when the writer reported an error or a step failed.
				saved = writer.SaveRawFile(false);
			}

			// Both the export result and the save result must be true.
			return result & saved;
		}
		#endregion

		#region ExportAveragedScansToRawFile & related methods

		/// <summary>
		/// Averages the specified <paramref name="avgScans"/> in the <paramref name="srcRawFile"/> and writes the
		/// averaged scan to a .raw file
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="avgScans">Range of scans to average, each is a one-based value</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <param name="alwaysMergeSegments">
		/// If true, when data is read from instrument in different MSX segments, the scan is not read in a way that
		/// would allow the segments to be preserved as separate segments
		/// </param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, List<int> avgScans,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default,
			bool alwaysMergeSegments = false)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageScans(avgScans, massOptions, new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			}, alwaysMergeSegments);

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages the specified <paramref name="avgScans"/> in the <paramref name="srcRawFile"/>, applies the specified
		/// <paramref name="sliceRanges"/>, and writes the sliced and averaged scan to a .raw file.
		/// This method applies the specified <paramref name="sliceRanges"/> as if they are data dependent MS2+ scans produced by the instrument.
		/// The precursor mass in the ScanEvent will change to match the new data, so the trailer extra for "Monoisotopic M/Z:" is not copied
		/// from the source raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="avgScans">Range of scans to average, each is a one-based value</param>
		/// <param name="sliceRanges"><see cref="Array"/> of mass ranges to keep in the written scan</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <param name="alwaysMergeSegments">
		/// If true, when data is read from instrument in different MSX segments, the scan is not read in a way that
		/// would allow the segments to be preserved as separate segments
		/// </param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedSlicedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, List<int> avgScans,
			IRangeAccess[] sliceRanges, MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default,
			bool alwaysMergeSegments = false)
		{
			if (sliceRanges is null)
			{
				throw new ArgumentNullException(nameof(sliceRanges));
			}
			if (sliceRanges.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(sliceRanges), "Must have at least 1 mass range to slice");
			}

			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageScans(avgScans, massOptions, new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			}, alwaysMergeSegments);
			// Slicing happens after averaging, so the averaged scan's statistics are replaced by
			// those of the sliced data.
			averaged = averaged.Slice(sliceRanges, false, true);

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		
		/// <summary>
		/// Uses the specified <see cref="List"/> of <see cref="List{int}"/>s in <paramref name="avgScans"/>
		/// and averages the scan range in the <paramref name="srcRawFile"/> with each selected
		/// <see cref="List{int}"/> in <paramref name="avgScans"/>. All of the averaged scans are summed together,
		/// and then the averaged and summed scan is divided by the number of scans in the <paramref name="avgScans"/>
		/// list. Then the data is exported to the new raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="avgScans">
		/// A <see cref="List{List{int}}"/> that will be used by the selected <paramref name="adder"/> <see cref="IScanAdd"/>
		/// </param>
		/// <param name="adder">The <see cref="IScanAdd"/> method to call to execute the averaging. 
		/// This must take the <see cref="List{int}"/> parameter for those scans.</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <param name="alwaysMergeSegments">
		/// If true, when data is read from instrument in different MSX segments, the scan is not read in a way that
		/// would allow the segments to be preserved as separate segments
		/// </param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportCombinedAveragedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, List<List<int>> avgScans,
			IScanAdd adder, MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default,
			bool alwaysMergeSegments = false)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			if (avgScans is null)
			{
				throw new ArgumentNullException(nameof(avgScans));
			}
			if (avgScans.Count == 0)
			{
				// An empty list would leave no first scan to accumulate into.
				throw new ArgumentException("List of scans cannot be emt");
			}
			var inputFtAvgOptions = new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			};

			var averagedScans = new List<Scan>();
			foreach (var avgScan in avgScans)
			{
				var averaged = srcRawFile.AverageScans(avgScan, massOptions, inputFtAvgOptions, alwaysMergeSegments);

				averagedScans.Add(averaged);
			}

			// The first averaged scan is mutated in place and becomes the accumulator, so the
			// adder set here governs every addition below.
			var avg = averagedScans[0];
			avg.ScanAdder = adder;
			for (int i = 1; i < averagedScans.Count; i++)
			{
				avg += averagedScans[i];
			}
			// The sum is divided by the number of groups, not the number of source scans. For
			// example, three groups summed are divided by 3, however many scans each group holds.
			avg /= averagedScans.Count;

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, avg);
		}
		/// <summary>
		/// Uses the specified <see cref="List"/> of <see cref="List{int}"/>s in <paramref name="avgScans"/>
		/// and averages the scan range in the <paramref name="srcRawFile"/> with each selected
		/// <see cref="List{int}"/> in <paramref name="avgScans"/>. All of the averaged scans are summed together,
		/// and then the averaged and summed scan is divided by the number of scans in the <paramref name="avgScans"/>
		/// list. Then the data is exported to the new raw file.
		/// This method applies the specified <paramref name="sliceRanges"/> as if they are data dependent MS2+ scans produced by the instrument.
		/// The precursor mass in the ScanEvent will change to match the new data, so the trailer extra for "Monoisotopic M/Z:" is not copied
		/// from the source raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="avgScans">
		/// A <see cref="List{List{int}}"/> that will be used by the selected <paramref name="adder"/> <see cref="IScanAdd"/>
		/// </param>
		/// <param name="adder">The <see cref="IScanAdd"/> method to call to execute the averaging.
		/// This must take the <see cref="List{int}"/> parameter for those scans.</param>
		/// <param name="sliceRanges"><see cref="Array"/> of mass ranges to keep in the written scan</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <param name="alwaysMergeSegments">
		/// If true, when data is read from instrument in different MSX segments, the scan is not read in a way that
		/// would allow the segments to be preserved as separate segments
		/// </param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportCombinedSlicedAveragedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, List<List<int>> avgScans,
			IScanAdd adder, IRangeAccess[] sliceRanges, MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default,
			bool alwaysMergeSegments = false)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			if (avgScans is null)
			{
				throw new ArgumentNullException(nameof(avgScans));
			}
			if (sliceRanges is null)
			{
				throw new ArgumentNullException(nameof(sliceRanges));
			}
			if (sliceRanges.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(sliceRanges), "Must have at least 1 mass range to slice");
			}
			// An empty list would leave no first scan to accumulate into.
			if (avgScans.Count == 0)
			{
				throw new ArgumentException("List of scans cannot be emt");
			}
			var inputFtAvgOptions = new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			};

			var averagedScans = new List<Scan>();
			foreach (var avgScan in avgScans)
			{
				var averaged = srcRawFile.AverageScans(avgScan, massOptions, inputFtAvgOptions, alwaysMergeSegments);
				// Each group is sliced before the groups are summed, so only the kept mass ranges
				// take part in the combination.
				averaged = averaged.Slice(sliceRanges, false, true);
				averagedScans.Add(averaged);
			}

			var avg = averagedScans[0];
			avg.ScanAdder = adder;
			for (int i = 1; i < averagedScans.Count; i++)
			{
				avg += averagedScans[i];
			}
			avg /= averagedScans.Count;

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, avg);
		}

		/// <summary>
		/// Averages the <see cref="IScanAccess"/> filtered scans in the specified time range in the <paramref name="srcRawFile"/>
		/// and writes the averaged scan to a .raw file
		/// </summary>
		/// <param name="srcRawFile">An open <see cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="startTime">Start time in minutes</param>
		/// <param name="endTime">End time in minutes</param>
		/// <param name="filter">Scan filter to indicate the type of scans to include in the averaged spectrum</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, double startTime, double endTime, IScanFilter filter,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			var averaged = srcRawFile.AverageScansInTimeRange(startTime, endTime, filter, massOptions, new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			});

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages the <see cref="IScanAccess"/> filtered scans in the specified time range in the <paramref name="srcRawFile"/>,
		/// applies the specified <paramref name="sliceRanges"/>, and writes the sliced and averaged scan to a .raw file.
		/// This method applies the specified <paramref name="sliceRanges"/> as if they are data dependent MS2+ scans
		/// produced by the instrument.
		/// The precursor mass in the ScanEvent will change to match the new data, so the trailer extra for "Monoisotopic M/Z:" is not copied
		/// from the source raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="startTime">Start time in minutes</param>
		/// <param name="endTime">End time in minutes</param>
		/// <param name="filter">Scan filter to indicate the type of scans to include in the averaged spectrum</param>
		/// <param name="sliceRanges"><see cref="Array"/> of mass ranges to keep in the written scan</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedSlicedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName, double startTime, double endTime,
			IScanFilter filter, IRangeAccess[] sliceRanges, MassOptions massOptions = null,
			IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			if (sliceRanges is null)
			{
				throw new ArgumentNullException(nameof(sliceRanges));
			}
			if (sliceRanges.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(sliceRanges), "Must have at least 1 mass range to slice");
			}
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageScansInTimeRange(startTime, endTime, filter, massOptions, new FtAverageOptions
			{
				UseNoiseTableWhenAvailable = true
			});
			averaged = averaged.Slice(sliceRanges, false, true);

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		#endregion

		#region Background Subtraction methods

		/// <summary>
		/// Averages and subtracts the specified background scans in the <paramref name="srcRawFile"/> from the
		/// specified foreground scans and writes the subtracted scan to a .raw file
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="scansToAverage"><see cref="List"/> of scans to average to create the foreground, each is a One-based value</param>
		/// <param name="backgroundScans"><see cref="List"/> of scans to average to create the background to be subtracted.</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedAndSubtractedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName,
			List<int> scansToAverage, List<int> backgroundScans,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			var averaged = srcRawFile.AverageAndSubtractScans(scansToAverage, backgroundScans, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages and subtracts the specified <paramref name="backgroundTimeRanges"/> in the <paramref name="srcRawFile"/>
		/// with the specified <paramref name="foregroundTimeRange"/> and writes the subtracted scan to a .raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="foregroundTimeRange">The foreground time range to obtain all relevant scans</param>
		/// <param name="backgroundTimeRanges">List of background time ranges to obtain all relevant scans</param>
		/// <param name="filter">A scan filter to restrict the scans in the time ranges</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedAndSubtractedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName,
			IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, IScanFilter filter,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			var averaged = srcRawFile.AverageAndSubtractScans(foregroundTimeRange, backgroundTimeRanges, filter, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages and subtracts the specified <paramref name="backgroundTimeRanges"/> in the <paramref name="srcRawFile"/>
		/// with the specified <paramref name="foregroundTimeRange"/> and writes the subtracted scan to a .raw file.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="foregroundTimeRange">The foreground time range to obtain all relevant scans</param>
		/// <param name="backgroundTimeRanges">List of background time ranges to obtain all relevant scans</param>
		/// <param name="filter">A filter string to restrict the scans in the time ranges</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedAndSubtractedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName,
			IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string filter,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}
			var averaged = srcRawFile.AverageAndSubtractScans(foregroundTimeRange, backgroundTimeRanges, filter, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}

		/// <summary>
		/// Averages and subtracts the specified <paramref name="backgroundTimeRanges"/> in the <paramref name="srcRawFile"/>
		/// with the specified <paramref name="foregroundTimeRange"/>, applies the specified
		/// <paramref name="sliceRanges"/>, and writes the sliced and subtracted scan to a .raw file
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="foregroundTimeRange">The foreground time range to obtain all relevant scans</param>
		/// <param name="backgroundTimeRanges">List of background time ranges to obtain all relevant scans</param>
		/// <param name="filter">A filter string to restrict the scans in the time ranges</param>
		/// <param name="sliceRanges"><see cref="Array"/> of mass ranges to keep in the written scan</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportSlicedAveragedAndSubtractedScansToRawFile(this IRawDataPlus srcRawFile, string exportFileName,
			IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string filter, IRangeAccess[] sliceRanges,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			if (sliceRanges is null)
			{
				throw new ArgumentNullException(nameof(sliceRanges));
			}
			if (sliceRanges.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(sliceRanges), "Must have at least 1 mass range to slice");
			}
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageAndSubtractScans(foregroundTimeRange, backgroundTimeRanges, filter, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});
			averaged = averaged.Slice(sliceRanges, false, true);

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages and subtracts the specified <paramref name="backgroundTimeRanges"/> in the <paramref name="srcRawFile"/>
		/// with the specified <paramref name="foregroundTimeRange"/>, filtering for the specified <paramref name="compound"/> and writes the subtracted
		/// scan to a .raw file and the results will be filtered for the <paramref name="compound"/> data.
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="foregroundTimeRange">The foreground time range to obtain all relevant scans</param>
		/// <param name="backgroundTimeRanges">List of background time ranges to obtain all relevant scans</param>
		/// <param name="compound">Compound name. For example: SIM ms [202.99-203.01]</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedAndSubtractedScansForCompoundToRawFile(this IRawDataPlus srcRawFile, string exportFileName,
			IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string compound, MassOptions massOptions = null,
			IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageAndSubtractScansForCompound(foregroundTimeRange, backgroundTimeRanges, compound, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		/// <summary>
		/// Averages and subtracts the specified <paramref name="backgroundTimeRanges"/> in the <paramref name="srcRawFile"/>
		/// with the specified <paramref name="foregroundTimeRange"/>, filtering for the specified <paramref name="compound"/>,
		/// applies the specified <paramref name="sliceRanges"/>, and writes the sliced and subtracted
		/// scan to a .raw file and the results will be filtered for the <paramref name="compound"/> data
		/// </summary>
		/// <param name="srcRawFile">An open <seealso cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="foregroundTimeRange">The foreground time range to obtain all relevant scans</param>
		/// <param name="backgroundTimeRanges">List of background time ranges to obtain all relevant scans</param>
		/// <param name="compound">Compound name. For example: SIM ms [202.99-203.01]</param>
		/// <param name="sliceRanges"><see cref="Array"/> of mass ranges to keep in the written scan</param>
		/// <param name="massOptions">
		/// Mass options controlling how the scans in the <paramref name="srcRawFile"/> should be averaged.
		/// If not specified, uses the raw file's <see cref="IRunHeader"/> to build some of these options
		/// </param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <returns>
		/// True if successful, False if not
		/// </returns>
		public static bool ExportAveragedAndSubtractedSlicedScansForCompoundToRawFile(this IRawDataPlus srcRawFile,
			string exportFileName, IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string compound,
			IRangeAccess[] sliceRanges,
			MassOptions massOptions = null, IMassSpecRunHeaderInfo massSpecRunHeaderInfo = null,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries = default)
		{
			if (sliceRanges is null)
			{
				throw new ArgumentNullException(nameof(sliceRanges));
			}
			if (sliceRanges.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(sliceRanges), "Must have at least 1 mass range to slice");
			}
			ValidateImportRawFile(srcRawFile);
			if (massOptions is null)
			{
				massOptions = srcRawFile.DefaultMassOptions();
			}

			var averaged = srcRawFile.AverageAndSubtractScansForCompound(foregroundTimeRange, backgroundTimeRanges, compound, massOptions,
				new FtAverageOptions
				{
					UseNoiseTableWhenAvailable = true
				});
			averaged = averaged.Slice(sliceRanges, false, true);

			return ExportAveragedScanResult(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, averaged);
		}
		#endregion

		/// <summary>
		/// Exports the <paramref name="averaged"/> <see cref="Scan"/> to the <paramref name="exportFileName"/> new raw file
		/// </summary>
		/// <param name="srcRawFile">An open <see cref="IRawDataPlus"/> instance representing the source file</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">A key/value pair of <see cref="IStatusLogEntry"/>s to be added to the status logs</param>
		/// <param name="averaged"><see cref="Scan"/> that was created by averaging or averaging and subtracting <see cref="Scan"/>s</param>
		/// <returns>True if the Export succeeds, false if it does not</returns>
		private static bool ExportAveragedScanResult(IRawDataPlus srcRawFile, string exportFileName, IMassSpecRunHeaderInfo massSpecRunHeaderInfo,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries, Scan averaged)
		{
			// A null result from averaging or subtraction makes the export return false without
			// creating a file.
			if (!(averaged is null))
			{
				// The averaged scan's own scan number selects the scan event and the source logs,
				// so it must be a valid scan in the source file.
				int scanNum = averaged.ScanStatistics.ScanNumber;
				var scanData = CreateMsScanData(srcRawFile, averaged, scanNum);

				return ExportMsScanData(srcRawFile, exportFileName, massSpecRunHeaderInfo, additionalStatusEntries, scanNum, scanData);
			}

			return false;
		}

		/// <summary>
		/// Takes the input <paramref name="sourceRawFile"/> and writes a new raw file named <paramref name="exportFileName"/>
		/// with a single scan in it. The resulting new raw file will have all the status log and import raw file information in it,
		/// but the scan data will be replaced with the <paramref name="scanDataToWrite"/> parameter and the scan number will be
		/// the <see cref="int"/> <paramref name="scanNumber"/> parameter.
		/// </summary>
		/// <param name="sourceRawFile">An open instance of <seealso cref="IRawDataPlus"/> that will export part of its log items</param>
		/// <param name="exportFileName">The file name of the new .raw file</param>
		/// <param name="massSpecRunHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="additionalStatusEntries">An optional pair representing additional status log items to add to the raw file</param>
		/// <param name="scanNumber">New data scan number, it will be scan number 1 in the exported raw file</param>
		/// <param name="scanDataToWrite"><see cref="IMsInstrumentData"/> that will replace the scan data from the <paramref name="sourceRawFile"/></param>
		/// <returns>True if the export is executed with no error, false and a possibly corrupt or non-existent raw file if an exception is encountered.</returns>
		public static bool ExportMsScanData(this IRawDataPlus sourceRawFile, string exportFileName, IMassSpecRunHeaderInfo massSpecRunHeaderInfo,
			KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries, int scanNumber, IMsInstrumentData scanDataToWrite)
		{
			// This check runs before the writer is created, so a null argument creates no file.
			if (scanDataToWrite is null)
			{
				throw new ArgumentNullException(nameof(scanDataToWrite));
			}
			ValidateStatusLogAdditionalItems(additionalStatusEntries);

			bool result = false;
			bool saved;
			using (var writer = RawFileWriterFactory.GetRawFileWriter(exportFileName, true))
			{
				if (!writer.IsError)
				{
					IHeaderItem[] statusLogHeaders = additionalStatusEntries.Key;
					object[] additionalData = additionalStatusEntries.Value;

					if (massSpecRunHeaderInfo is null)
					{
						massSpecRunHeaderInfo = CreateDefaultMassSpecRunHeaderInfo(sourceRawFile);
					}

					using (var instrumentWriter = ExportRawFileInitializer(writer, sourceRawFile, massSpecRunHeaderInfo, statusLogHeaders))
					{
						if (instrumentWriter != null
							&& !instrumentWriter.HasError
							&& ExportMsLogs(sourceRawFile, instrumentWriter, additionalData, scanNumber)
							&& instrumentWriter.WriteInstData(scanDataToWrite))
						{
							result = true;
						}
					}
				}

				// Saving runs even when the writer reported an error or a step failed.
				saved = writer.SaveRawFile(false);
			}

			// Both the export result and the save result must be true.
			return result & saved;
		}

		/// <summary>
		/// Creates a new <see cref="MsInstrumentData"/> object that is initialized with the properties from an existing
		/// <see cref="Scan"/> and <see cref="IScanEvent"/>, so that it can be written to a new raw file.
		/// </summary>
		/// <param name="srcRawFile">The input <see cref="IRawDataPlus"/> object for the existing raw file</param>
		/// <param name="averaged"><see cref="Scan"/> that was created by averaging or averaging and subtracting <see cref="Scan"/>s</param>
		/// <param name="scanNum">
		/// <see cref="int"/> scan number from the <see cref="Scan"/> that was the average of multiple scans of determine if the
		/// <paramref name="averaged"/> <see cref="Scan"/> is valid for using the <see cref="IScanEvent"/> for this particular averaged
		/// and subtracted <see cref="Scan"/>
		/// </param>
		/// <returns>
		/// An <see cref="MsInstrumentData"/> object that will be initialized from the corresponding <see cref="MsScanEvent"/> and
		/// the averaged <see cref="Scan"/> that were formed from the source Raw File
		/// </returns>
		private static MsInstrumentData CreateMsScanData(IRawDataPlus srcRawFile, Scan averaged, int scanNum)
		{
			var scanEvent = srcRawFile.GetScanEventForScanNumber(scanNum);
			return MsInstrumentData.FromScanAndEvent(averaged, scanEvent);
		}

		/// <summary>
		/// Export the <see cref="IStatusLogEntry"/> and trailer scan data to an open Raw File
		/// </summary>
		/// <param name="srcRawFile">The input <see cref="IRawDataPlus"/> object for the existing raw file.</param>
		/// <param name="massSpecWriter">The input open <see cref="IMassSpecDeviceWriter"/> object for the new raw file</param>
		/// <param name="extraStatusLogHeaderData"><see cref="object"/> array for additional status log header data</param>
		/// <param name="scanNum">
		/// <see cref="int"/> scan number from the single scan that defines the <see cref="IStatusLogEntry"/>.
		/// This method will export the trailer data for the scan number and all previous scan numbers in the raw file.
		/// </param>
		/// <returns>True if successful</returns>
		public static bool ExportMsLogs(IRawDataPlus srcRawFile, IMassSpecDeviceWriter massSpecWriter, object[] extraStatusLogHeaderData,
			int scanNum)
		{
			IRunHeader header = srcRawFile.RunHeaderEx;
			// The scan number must lie inside the source file because it is used to find the
			// status log entry and the trailer row copied into the new file.
			if (scanNum < header.FirstSpectrum || scanNum > header.LastSpectrum)
			{
				throw new ArgumentOutOfRangeException(nameof(scanNum));
			}

			// Status logs are written before tune data, error logs and the trailer, and the first
			// failure stops the rest from being attempted.
			return massSpecWriter.ExportStatusLogEntries(srcRawFile, extraStatusLogHeaderData, new[] { scanNum })
				&& massSpecWriter.ExportTuneData(srcRawFile)
				&& massSpecWriter.ExportErrorLogs(srcRawFile)
				&& (scanNum - header.FirstSpectrum >= header.TrailerExtraCount || massSpecWriter.WriteTrailerExtraData(srcRawFile.GetTrailerExtraValues(scanNum)));
		}

		/// <summary>
		/// Initializes the open (saved to disk, but not closed) Raw file and returns an open <see cref="IMassSpecDeviceWriter"/>
		/// pointer. This method does not export the Data to the Raw file. The caller must explicitly call the methods to export
		/// various types of data, including the scan data. The caller must dispose of the <see cref="IMassSpecDeviceWriter"/> object
		/// so the raw file can be released.
		/// </summary>
		/// <param name="rawFileWriter">The open raw file to write the new data in</param>
		/// <param name="importRawFile">
		/// Raw data file from which data will be exported for various writing methods like:
		/// ExportAllStatusLogEntries
		/// ExportTuneData
		/// ExportErrorLogs
		/// ExportMassSpecData
		/// </param>
		/// <param name="runHeaderInfo">
		/// An optional run header of information to be used to write the raw file,
		/// If this is null, the <seealso cref="IRunHeader"/> values will be used from the source raw file
		/// </param>
		/// <param name="extraStatusLogHeaderItems">
		/// An optional pair representing additional status log items to add to the raw file
		/// </param>
		/// <param name="isAveragingSubtraction">
		/// True if the new raw file is a foreground file, subtracted by a background file.  In this case
		/// the noise packet information is not considered.
		/// False if the new raw file uses the noise packet information from the 
		/// <paramref name="importRawFile"/> parameter
		/// </param>
		/// <returns>
		/// <c>null</c> if unsuccessful, an open <seealso cref="IMassSpecDeviceWriter"/>
		/// ready for exporting various data to the raw file
		/// </returns>
		public static IMassSpecDeviceWriter ExportRawFileInitializer(this IRawFileWriter rawFileWriter, IRawDataPlus importRawFile,
			IMassSpecRunHeaderInfo runHeaderInfo, IHeaderItem[] extraStatusLogHeaderItems, bool isAveragingSubtraction = false)
		{
			ValidateImportRawFile(importRawFile);
			if (runHeaderInfo is null)
			{
				throw new ArgumentNullException(nameof(runHeaderInfo));
			}

			// The sequence row, the user labels and the file refresh must all succeed before a
			// device writer is opened on the file; otherwise null is returned.
			if (rawFileWriter.UpdateSequenceRow(new SampleInformation() { RawFileName = rawFileWriter.RawFileName, RowNumber = 1 })
				&& rawFileWriter.UpdateUserLabels(importRawFile.UserLabel)
				&& rawFileWriter.RefreshViewOfFile())
			{
				IMassSpecDeviceWriter writer = DeviceWriterFactory.CreateMassSpecWriter(rawFileWriter.RawFileName);
				if (!writer.HasError)
				{
					// Extra header items are placed ahead of the source status log headers, so
					// every value row written later must carry the extra values first.
					var statusLog = AddAdditionalHeaderItems(extraStatusLogHeaderItems, importRawFile.GetStatusLogHeaderInformation(),
						importRawFile.RunHeaderEx.StatusLogCount);
					var generic = new MassSpecGenericHeaders
					{
						StatusLogHeader = statusLog,
						TrailerExtraHeader = importRawFile.RunHeaderEx.TrailerExtraCount == 0
							? null
							: importRawFile.GetTrailerExtraHeaderInformation().ToArray(),
						TuneHeader = importRawFile.RunHeaderEx.TuneDataCount == 0 ? null : importRawFile.GetTuneDataHeaderInformation().ToArray()
					};

					// The expected run time is overwritten on the caller's run header object too,
					// not on a copy.
					runHeaderInfo.ExpectedRunTime = -1;

					// The default data is used if the file is doing averaging.  This prevents it from being read twice per average.
					var info = isAveragingSubtraction ? new InstrumentData() : importRawFile.GetInstrumentData();

					// The source scan events are passed on so that event data written later can
					// refer to them.
					if (writer.PrepareForRun(info, generic, runHeaderInfo, importRawFile.ScanEvents))
					{
						return writer;
					}
				}
				// Reached when the writer has an error or PrepareForRun fails; the writer is
				// disposed here so that only a ready writer ever reaches the caller.
				writer.Dispose();
			}

			return null;
		}

		/// <summary>
		/// After the raw file has been opened with <seealso cref="ExportRawFileInitializer"/> you use this method to export only
		/// the status log items for scans represented by <paramref name="scansToWrite"/>.  It will not export entries for 
		/// all log times.  Use <seealso cref="ExportAllStatusLogEntries"/> to export the entire status log.
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object that contains the status log values to export</param>
		/// <param name="additionalData">Extra status log items to be exported</param>
		/// <param name="scansToWrite">The scan numbers to export the status log values.</param>
		/// <returns>True if successful</returns>
		public static bool ExportStatusLogEntries(this IMassSpecDeviceWriter writer, IRawDataPlus importRawFile,
			object[] additionalData, IEnumerable<int> scansToWrite)
		{
			ValidateImportRawFileAndScansList(importRawFile, scansToWrite);

			int statusLogCount = importRawFile.RunHeaderEx.StatusLogCount;

			bool itemsWritten = true;
			// With no source status log, only the extra values are written, as a single entry at
			// time 0.
			if (statusLogCount == 0)
			{
				itemsWritten = WriteAdditionalStatusLogItemsOnly(writer, additionalData);
			}
			else
			{
				// Save the unique status log times as we write status log entries
				var uniqueStatusLogTimes = new HashSet<double>();

				// Write out the status logs
				int firstScanNum = importRawFile.RunHeaderEx.FirstSpectrum;
				int lastScanNum = importRawFile.RunHeaderEx.LastSpectrum;
				foreach (var num in scansToWrite)
				{
					// Every scan number is checked before use, and an out-of-range number throws
					// partway through, after earlier entries have already been written.
					ValidateScanNumber(num, firstScanNum, lastScanNum);
					var stats = importRawFile.GetScanStatsForScanNumber(num);
					var statusLogEntry = importRawFile.GetStatusLogEntry(stats.StartTime);

					// HashSet.Add returns false for a time already seen, so a repeated entry is
					// skipped.
					if (uniqueStatusLogTimes.Add(statusLogEntry.Time))
					{
						// Merge the writer's existing generic data headers with the current headers
						var genericData = AddExtraGenericData(additionalData, statusLogEntry.Values);
						// The value order must match the header order built in
						// AddAdditionalHeaderItems: extra values first, then the source values.
						itemsWritten = writer.WriteStatusLog(statusLogEntry.Time, genericData);
					}

					// A failed write stops the loop; itemsWritten keeps its last value while
					// entries are being skipped.
					if (!itemsWritten)
					{
						break;
					}
				}
			}

			return itemsWritten;
		}

		/// <summary>
		/// After the raw file has been opened with <seealso cref="ExportRawFileInitializer"/> you use this method to export
		/// the status log entries for all scans in the <paramref name="importRawFile"/>. It will exports all log entries.  Use
		/// <seealso cref="ExportStatusLogEntries"/> to export the status log only for specific scans.
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object that contains the status log values to export</param>
		/// <param name="additionalData">Extra status log items to be exported</param>
		/// <returns>True if successful</returns>
		public static bool ExportAllStatusLogEntries(this IMassSpecDeviceWriter writer, IRawDataPlus importRawFile, object[] additionalData)
		{
			ValidateImportRawFile(importRawFile);

			int statusLogCount = importRawFile.RunHeaderEx.StatusLogCount;

			bool itemsWritten = true;
			// With no source status log, only the extra values are written, as a single entry at
			// time 0.
			if (statusLogCount == 0)
			{
				itemsWritten = WriteAdditionalStatusLogItemsOnly(writer, additionalData);
			}
			else
			{
				// Write out all of the status log entries
				for (int i = 0; itemsWritten && i < statusLogCount; i++)
				{
					var statusLogEntry = importRawFile.GetStatusLogEntry(i);
					var genericData = AddExtraGenericData(additionalData, statusLogEntry.Values);
					itemsWritten = writer.WriteStatusLog(statusLogEntry.Time, genericData);
				}
			}

			return itemsWritten;
		}

		/// <summary>
		/// After the raw file has been opened with <seealso cref="ExportRawFileInitializer"/> you use this method to export
		/// Tune Data values
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object that contains the tune data values to export</param>
		/// <returns>True if successful</returns>
		public static bool ExportTuneData(this IMassSpecDeviceWriter writer, IRawDataPlus importRawFile)
		{
			ValidateImportRawFile(importRawFile);

			int tunesCount = importRawFile.RunHeaderEx.TuneDataCount;

			bool itemsWritten = true;
			// The loop stops at the first failed tune write, and none is attempted when the count
			// is zero.
			for (int i = 0; itemsWritten && i < tunesCount; i++)
			{
				itemsWritten = writer.WriteTuneData(importRawFile.GetTuneDataValues(i));
			}

			return itemsWritten;
		}

		/// <summary>
		/// After the raw file has been opened with <seealso cref="ExportRawFileInitializer"/> you use this method to export
		/// Error log values
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object that contains the error log values to export</param>
		/// <returns>True if successful</returns>
		public static bool ExportErrorLogs(this IMassSpecDeviceWriter writer, IRawDataPlus importRawFile)
		{
			ValidateImportRawFile(importRawFile);

			int errCount = importRawFile.RunHeaderEx.ErrorLogCount;

			bool itemsWritten = true;
			for (int i = 0; itemsWritten && i < errCount; i++)
			{
				var err = importRawFile.GetErrorLogItem(i);
				// Retention time is narrowed to float because that is what the writer takes.
				itemsWritten = writer.WriteErrorLog((float)err.RetentionTime, err.Message);
			}

			return itemsWritten;
		}

		/// <summary>
		/// Loop through the scan numbers in the <paramref name="scansToWrite"/> parameter to export <seealso cref="MsInstrumentData"/>
		/// from the File.  This function will apply the slices in the <paramref name="slices"/> <see cref="Array"/> prior to exporting
		/// the data to the <paramref name="writer"/> parameter of the <see cref="IMassSpecDeviceWriter"/> file.
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object that contains the mass spec scan values to export</param>
		/// <param name="scansToWrite">An <see cref="IEnumerable{int}"/> of scan numbers to export from the <paramref name="importRawFile"/></param>
		/// <param name="slices"><see cref="Array"/> of <see cref="IRangeAccess"/> slice ranges, can be null for no slice ranges</param>
		/// <returns>True if all valid scans are written without exception</returns>
		public static bool ExportMassSpecData(this IMassSpecDeviceWriter writer, IRawDataPlus importRawFile,
			IEnumerable<int> scansToWrite, IRangeAccess[] slices = null)
		{
			bool itemsWritten = true;

			ValidateImportRawFileAndScansList(importRawFile, scansToWrite);

			// Get master scan number column
			int masterScanValueIdx = importRawFile.MasterScanValueIndex();

			bool masterScanValueExists = (masterScanValueIdx >= 0);

			var stats = new ScanStatistics();
			var runHeader = importRawFile.RunHeaderEx;
			int firstScanNum = runHeader.FirstSpectrum;
			int lastScanNum = runHeader.LastSpectrum;
			// For a file whose scans run from 5 to 104 this gives 100 slots, where slot 0 stands
			// for scan 5. A zero in a slot means that source scan has not been written yet.
			int numOfScans = lastScanNum - firstScanNum + 1;

			// newScanNumbers will be used to adjust the Master Scan references in the trailer extra
			// data scan data when any scans are not exported to the new raw file
			int[] newScanNumbers = new int[Math.Max(0, numOfScans)];
			int trailerExtraCount = runHeader.TrailerExtraCount;
			bool masterScanNumberHdrExists = trailerExtraCount > 0;

			int writtenScanNum = 0;
			foreach (int scanNum in scansToWrite)
			{
				// An out-of-range number throws partway through, after earlier scans have already
				// been written.
				ValidateScanNumber(scanNum, firstScanNum, lastScanNum);

				// Get scan event for the scanNum
				var scanEvent = importRawFile.GetScanEventForScanNumber(scanNum);

				MsInstrumentData msInstrumentData;
				// With no slices the segmented scan and the centroid data come straight from the
				// source packets. With slices both come from the sliced Scan, so centroid data is
				// trimmed to the same ranges.
				if ((!(slices is null)) && slices.Any())
				{
					// Get scan statistics and values for the scanNum and apply the Slice(s)
					var scan = Scan.FromFile(importRawFile, scanNum).Slice(slices, false, true);

					// Get extra scan data for the scanNum
					var advancedPacket = importRawFile.GetAdvancedPacketData(scanNum);
					msInstrumentData = new MsInstrumentData()
					{
						EventData = scanEvent,
						StatisticsData = scan.ScanStatistics,
						ScanData = scan.SegmentedScan,
						CentroidData = scan.CentroidScan,
						NoiseData = advancedPacket.NoiseData,
						Frequencies = advancedPacket.Frequencies
					};
				}
				else
				{
					// Get scan statistics and values for the scanNum - No Slice(s) applied
					var segScan = importRawFile.GetSegmentedScanFromScanNumber(scanNum, stats);

					// Get extra scan data for the scanNum
					var advancedPacket = importRawFile.GetAdvancedPacketData(scanNum);
					msInstrumentData = new MsInstrumentData()
					{
						EventData = scanEvent,
						StatisticsData = stats,
						ScanData = segScan,
						CentroidData = advancedPacket.CentroidData,
						NoiseData = advancedPacket.NoiseData,
						Frequencies = advancedPacket.Frequencies
					};
				}

				// Update trailer extra data
				if (masterScanNumberHdrExists && scanNum - runHeader.FirstSpectrum < trailerExtraCount)
				{
					object[] trailerValues = importRawFile.GetTrailerExtraValues(scanNum);

					if (masterScanValueExists)
					{
						// Get the master scan number
						var srcMasterScanNumber = (int)trailerValues[masterScanValueIdx];

						// A master scan number outside the source scan range is written unchanged.
						if (srcMasterScanNumber >= firstScanNum && srcMasterScanNumber <= lastScanNum)
						{
							// Adjust reference to renumbered scan
							int adjustedMasterScanNumber = newScanNumbers[srcMasterScanNumber - firstScanNum];
							if (adjustedMasterScanNumber > 0)
							{
								trailerValues[masterScanValueIdx] = adjustedMasterScanNumber;
							}
						}
					}

					itemsWritten = writer.WriteTrailerExtraData(trailerValues);
				}

				// A failed trailer write stops the loop before the scan data is written, so the
				// trailer and scan data stay paired for every scan that was written.
				if (!itemsWritten || !writer.WriteInstData(msInstrumentData))
				{
					itemsWritten = false;
					break;
				}

				// Renumber scans in order exported
				writtenScanNum++;

				// Track mapping between source and renumbered scans
				newScanNumbers[scanNum - firstScanNum] = writtenScanNum;
			}

			return itemsWritten;
		}

		/// <summary>
		/// Return the index of the scan trailer extra header column so that multiple export commands will only
		/// get the index once and then reuse the index
		/// </summary>
		/// <param name="file">
		/// An open <see cref="IRawDataPlus"/> object wehre you want to obtain the Master Scan Value Index
		/// </param>
		/// <returns>zero-based trailer extra index number if successful, -1 if the value could not be determined</returns>
		public static int MasterScanValueIndex(this IRawDataPlus file)
		{
			// MS data must be selected before RunHeaderEx and the trailer headers are read for the
			// MS device.
			file.SelectMsData();
			if (file.RunHeaderEx.TrailerExtraCount <= 0)
			{
				return -1;
			}

			try
			{
				var trailerExtraHdr = file.GetTrailerExtraHeaderInformation();
				int trailerCount = trailerExtraHdr.Length;
				if (trailerCount <= 0)
				{
					return -1;
				}

				for (int trailerIdx = 0; trailerIdx < trailerCount; trailerIdx++)
				{
					var header = trailerExtraHdr[trailerIdx];
					// Both label forms are accepted, with and without the trailing colon. The
					// comparison is exact and case-sensitive.
					if (!header.Label.Equals("Master Scan Number:") && !header.Label.Equals("Master Scan Number"))
					{
						continue;
					}

					// This value must be an integer value
					if (header.DataType != GenericDataTypes.LONG)
					{
						continue;
					}

					// This should be the master scan number column
					return trailerIdx;
				}

				// Master Column Not Found
				return -1;
			}
			catch
			{
				return -1;
			}
		}
		#region internal private methods

		/// <summary>
		/// Add additional status log entries to the status log header and status log values, if applicable
		/// </summary>
		/// <param name="writer">An open <seealso cref="IMassSpecDeviceWriter"/> object perhaps created by <seealso cref="ExportRawFileInitializer"/></param>
		/// <param name="additionalData">An object array of additional status log values</param>
		/// <returns>True if successful</returns>
		private static bool WriteAdditionalStatusLogItemsOnly(IMassSpecDeviceWriter writer, object[] additionalData)
		{
			// Write out just the additional generic data, if we have any
			return (additionalData is null || additionalData.Length == 0) || writer.WriteStatusLog(0, additionalData);
		}

		/// <summary>
		/// Merge together the array of status log header items <paramref name="additionalHeaderItems"/> with those from the <paramref name="orgHeaderItems"/>
		/// </summary>
		/// <param name="additionalHeaderItems"><see cref="IHeaderItem"/> array of header items to be prefixed</param>
		/// <param name="orgHeaderItems"><see cref="HeaderItem"/> array of headers to header will be appended to the <paramref name="additionalHeaderItems"/></param>
		/// <param name="numOfLoggedData">The number of Status log entries in the file</param>
		/// <returns>An array that contains the additional headers and those in the <paramref name="orgHeaderItems"/> array in order</returns>
		private static IHeaderItem[] AddAdditionalHeaderItems(IHeaderItem[] additionalHeaderItems, HeaderItem[] orgHeaderItems, int numOfLoggedData)
		{
			if (additionalHeaderItems is null || additionalHeaderItems.Length == 0)
			{
				// If the source has no logged entries, no header is returned unless extras exist.
				return numOfLoggedData == 0 ? null : orgHeaderItems.ToArray();
			}

			// When the source contributes no headers or entries, only the extra headers are used.
			if (orgHeaderItems is null || orgHeaderItems.Length == 0 || numOfLoggedData == 0)
			{
				return additionalHeaderItems;
			}

			int numOfAdditional = additionalHeaderItems.Length;
			// For example, 2 extra headers followed by 30 source headers give 32 columns, with the
			// extras at indices 0 and 1.
			var newHeaderItems = new IHeaderItem[numOfAdditional + orgHeaderItems.Length];

			// Copy the additional items
			additionalHeaderItems.CopyTo(newHeaderItems, 0);

			// Copy the original items
			orgHeaderItems.CopyTo(newHeaderItems, numOfAdditional);
			return newHeaderItems;
		}

		/// <summary>
		/// Appends the <paramref name="orgData"/> status log values to those in the <paramref name="extraData"/>
		/// </summary>
		/// <param name="extraData"><see cref="object"/> array that contains additional status log data values</param>
		/// <param name="orgData"><see cref="object"/> array that contains status log data values that will be appended to the <paramref name="extraData"/></param>
		/// <returns>An array that contains the extra values followed by the original values</returns>
		private static object[] AddExtraGenericData(object[] extraData, object[] orgData)
		{
			// The source values are returned as they are when there is nothing to prefix.
			if (extraData is null || extraData.Length == 0)
			{
				return orgData;
			}

			// Return merged additional and current generic data
			int numOfExtraData = extraData.Length;
			// Assumes orgData is not null; a null source row would throw here.
			var newGenericData = new object[numOfExtraData + orgData.Length];

			// Copy the additional Data
			extraData.CopyTo(newGenericData, 0);

			// Copy the original data
			orgData.CopyTo(newGenericData, numOfExtraData);
			return newGenericData;
		}

		/// <summary>
		/// Validate the source raw file from which to copy the raw file data
		/// </summary>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object</param>
		private static void ValidateImportRawFile(IRawDataPlus importRawFile)
		{
			if (importRawFile is null)
			{
				throw new ArgumentNullException(nameof(importRawFile));
			}
			if (!importRawFile.IsOpen || importRawFile.IsError)
			{
				throw new InvalidDataException("The import file cannot be read.");
			}

			// Ensure the import device is a MS device
			try
			{
				// The MS device is selected here as a side effect, and later RunHeaderEx reads
				// depend on that selection.
				importRawFile.SelectInstrument(Device.MS, 1);
			}
			catch (ArgumentOutOfRangeException)
			{
				// Raw file has no MS device
				throw new InvalidDataException("Unable to select a MS instrument.");
			}
			// SelectInstrument may succeed without leaving an MS device selected, so the device
			// type is checked separately.
			if (importRawFile.SelectedInstrument.DeviceType != Device.MS)
			{
				throw new InvalidDataException("Unable to select a MS instrument.");
			}
		}

		/// <summary>
		/// Validate the <paramref name="additionalStatusEntries"/> parameter
		/// </summary>
		/// <param name="additionalStatusEntries">A <see cref="KeyValuePair{IHeaderItem[], Object[]}"/> that contains the extra status log values</param>
		private static void ValidateStatusLogAdditionalItems(KeyValuePair<IHeaderItem[], object[]> additionalStatusEntries)
		{
			var keyHeaders = additionalStatusEntries.Key;
			object[] keyValues = additionalStatusEntries.Value;
			// Headers and values must be supplied together. A null array and an empty array are
			// treated the same on either side.
			if (!(keyHeaders is null || keyHeaders.Length == 0))
			{
				if (keyValues is null || keyValues.Length == 0)
				{
					throw new ArgumentNullException(nameof(additionalStatusEntries));
				}
			}
			if (keyHeaders is null || keyHeaders.Length == 0)
			{
				if (!(keyValues is null || keyValues.Length == 0))
				{
					throw new ArgumentNullException(nameof(additionalStatusEntries));
				}
			}
			// When both arrays are present their lengths must match, so each value lines up with
			// its header.
			if (!(keyHeaders is null || keyValues is null))
			{
				if (keyHeaders.Length != keyValues.Length)
				{
					throw new ArgumentOutOfRangeException(nameof(additionalStatusEntries));
				}
			}
		}

		/// <summary>
		/// Runs both the <see cref="ValidateImportRawFile(IRawDataPlus)"/> and ensures that the
		/// <paramref name="scansToWrite"/> is not null
		/// </summary>
		/// <param name="importRawFile">An open <seealso cref="IRawDataPlus"/> object</param>
		/// <param name="scansToWrite">An <see cref="IEnumerable{int}"/> that represents the scan numbers to process</param>
		private static void ValidateImportRawFileAndScansList(IRawDataPlus importRawFile, IEnumerable<int> scansToWrite)
		{
			ValidateImportRawFile(importRawFile);

			if (scansToWrite is null)
			{
				throw new ArgumentNullException(nameof(scansToWrite));
			}
		}

		/// <summary>
		/// Validate the scan number provided is within range
		/// </summary>
		/// <param name="scanNum">Scan number to check</param>
		/// <param name="firstSpec">First Scan number in the raw data file</param>
		/// <param name="lastSpec">Last Scan number in the raw data file</param>
		private static void ValidateScanNumber(int scanNum, int firstSpec, int lastSpec)
		{
			if (scanNum < firstSpec || scanNum > lastSpec)
			{
				throw new ArgumentOutOfRangeException(nameof(scanNum), "The scan number is out of range: " + scanNum);
			}
		}

		/// <summary>
		/// Creates the <see cref="MassSpecRunHeaderInfo"/> interface from an existing interface
		/// </summary>
		/// <param name="srcRawFile">The input <see cref="IRawDataPlus"/> object for the existing raw file.</param>
		/// <returns>A run header built from the source raw file's run header</returns>
		private static IMassSpecRunHeaderInfo CreateDefaultMassSpecRunHeaderInfo(IRawDataPlus srcRawFile)
		{
			// The comments are set to empty strings rather than copied from the source, and only
			// resolution and precision are carried over.
			var massSpecRunHeaderInfo = new MassSpecRunHeaderInfo
			{
				MassResolution = srcRawFile.RunHeaderEx.MassResolution,
				Precision = srcRawFile.RunHeaderEx.FilterMassPrecision,
				Comment1 = string.Empty,
				Comment2 = string.Empty
			};

			return massSpecRunHeaderInfo;
		}

		#endregion
	}
}
