/*
 * Turns a range of scans in an instrument data file into deconvolved targets. CreateTargets writes
 * the file reader and scan bounds into the shared CrawlerParameters and then starts GetItems.
 * GetSourceEnumerable produces, through Average, one precursor group at a time with its spectra
 * averaged. DoLoopWork infers neutral masses from each averaged group, applies the data reduction
 * filters, writes a summary comment and yields one or more targets. Average and DoLoopWork are
 * iterators, so file reading, averaging and progress reporting happen only as their sequences are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    using DetectionType = TopDown.InstrumentData.DetectionType;
    using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;

	public class SimpleCrawler: BlockingParallelProducerBase<Target, TargetAveragedDataPair>, ITargetCreator, INotifyProgressUpdated
	{
		public SimpleCrawler(CrawlerParameters crawlerParameters, DataReductionParameters dataReductionParameters, ParallelOptions po)
			: base(po)
		{
			CrawlerParameters = crawlerParameters;
			DataReductionParameters = dataReductionParameters;
		}

		public CrawlerParameters CrawlerParameters { get; }
		public DataReductionParameters DataReductionParameters { get; }
		/// <summary>
		/// Set by CreateTargets and later handed to the precursor grouper in Average; it stays null
		/// until the first CreateTargets call.
		/// </summary>
		public DataFile DataFile { get; private set; }

		// scan bounds last filled in from a file
		private int? _filledStartScan;
		private int? _filledEndScan;

		#region PUBLIC BOUNDARY

		/// <summary>
		/// Must run before the returned sequence is enumerated, because GetSourceEnumerable reads
		/// FileReader, StartScan and EndScan from CrawlerParameters. Example: a first file spanning
		/// scans 1–5000 with both bounds at 0 fills them to 1 and 5000. For a second file spanning
		/// 1–3000, EndScan still equals the filled 5000 and becomes 3000, while a bound set by hand
		/// to, say, 200 is kept.
		/// </summary>
		public IEnumerable<Target> CreateTargets(IInstrumentDataFileReader dataFileReader, DataFile dataFile, CancellationToken cancellationToken)
		{
			CrawlerParameters.FileReader = dataFileReader;
			// Zero means "not set": the range then covers the whole file. This writes into the
			// shared CrawlerParameters; a bound still holding the value filled in for the last file
			// is filled in again from this one.
			if(CrawlerParameters.StartScan == 0 || CrawlerParameters.StartScan == _filledStartScan) _filledStartScan = CrawlerParameters.StartScan = dataFileReader.FirstScanNumber;
			if(CrawlerParameters.EndScan == 0 || CrawlerParameters.EndScan == _filledEndScan) _filledEndScan = CrawlerParameters.EndScan = dataFileReader.LastScanNumber;

			DataFile = dataFile;
			return GetItems(cancellationToken);
		}

		protected override IEnumerable<TargetAveragedDataPair> GetSourceEnumerable()
		{
			try
			{
				var cp = CrawlerParameters;
				// Average is an iterator, so this call only builds the sequence; grouping,
				// averaging and any exception they throw happen later, as the sequence is
				// enumerated.
				return Average(cp.FileReader, cp.StartScan, cp.EndScan, cp.Averager, cp.PrecursorGroupTolerance, cp.RetentionTimeToleranceInMin, cp.NozzleSkimmerTimeWindowInMin, cp.NozzleSkimmerWindowOverlapRatio, cp.FragmentationMethodIdOverride);
			}
			catch (Exception e)
			{
				Console.WriteLine("ERROR (GetSourceEnumerable): {0}", e.Message);
				throw;
			}
		}

		/// <summary>
		/// A C# iterator cannot yield return inside a try that has a catch, so the target is
		/// prepared inside the try and yielded after it.
		/// </summary>
		protected override IEnumerable<Target> DoLoopWork(TargetAveragedDataPair source)
		{
			Target target;
			try
			{
				// A new reducer is made for every pair, so no reducer instance is shared between
				// calls.
				var instrumentDataReduction = new InstrumentDataReduction(DataReductionParameters);
				CrawlAveragedData(instrumentDataReduction, CrawlerParameters, source);

				target = source.Target;

				// A target that fails the filters yields nothing; yield break is allowed inside
				// this try because only yield return is restricted there.
				if (!instrumentDataReduction.TargetPassesFilters(target))
					yield break;
				target.Comment = GetTargetComment(target);
				// Reached only after the filters pass and the comment has read the target's
				// spectrum headers; a rejected pair returns before this line.
				source.RemoveAllData();
			}
			catch(Exception e)
			{
				Console.WriteLine("ERROR2: {0}",e);
				throw;
			}

			// With partitioning on, a target with precursors becomes one clone per precursor and
			// the original itself is not yielded. With partitioning off, or when there is no
			// precursor, the single target is yielded.
			if (CrawlerParameters.ShouldPartitionPrecursors)
			{
				// split out multiple targets if necessary
				if (!target.HasPrecursor())
				{
					yield return target;
				}
				else
				{
					foreach (var prec in target.Precursors)
					{
						yield return target.CloneWithDifferentPrecursor(prec);
					}
				}
			}
			else
			{
				yield return target;
			}
		}

		#endregion

		/// <summary>
		/// Builds one line such as "HCD fragmentation for precursor at m/z 812.45 from retention
		/// time (min) 10.20-10.85 [ms1 scans: 101,105; ms2 scans: 102,106] with Low detection."
		/// SingleOrDefault throws if the target has more than one MS1 spectrum.
		/// </summary>
		string GetTargetComment(Target target)
		{
			double precursorMz = target.Mz;
			IEnumerable<int> scanDataMs1 = new int[0], scanDataMs2 = new int[0];
			double startTime;
      double endTime;
      DetectionType detection = DetectionType.Low;

      var ms1Spec = target.GetSpectraByLevel(1).SingleOrDefault();
			var ms2Specs = target.GetSpectraByLevel(2).ToList();
			// First throws when the target has no MS2 spectrum; only the first MS2 spectrum's
			// fragmentation method is reported.
			var fragmentationMethod = ms2Specs.First().FragmentationMethodId;

			// With an MS1 spectrum, the time span, MS1 scan list and detection type all come from
			// it. Without one, the span is taken over all MS2 scan headers, the MS1 list stays
			// empty and detection stays Low.
			if (ms1Spec != null)
			{
				startTime = ms1Spec.ScanHeaders.Min(s => s.RetentionTime);
				endTime = ms1Spec.ScanHeaders.Max(s => s.RetentionTime);
				scanDataMs1 = ms1Spec.ScanHeaders.Select(h => h.ScanIndex);
				detection = ms1Spec.DetectionType;
			}

			else
			{
				startTime = ms2Specs.SelectMany(x => x.ScanHeaders).Min(s => s.RetentionTime);
				endTime = ms2Specs.SelectMany(x => x.ScanHeaders).Max(s => s.RetentionTime);
			}

			scanDataMs2 = ms2Specs.SelectMany(s => s.ScanHeaders).Select(h => h.ScanIndex);

			return string.Format("{0} fragmentation for precursor at m/z {1:F2} from retention time (min) {2:F2}-{3:F2} [ms1 scans: {4}; ms2 scans: {5}] with {6} detection.",
					fragmentationMethod,
          precursorMz,
          startTime,
          endTime,
          String.Join(",", scanDataMs1),
          String.Join(",", scanDataMs2),
          detection);
		}

		/// <summary>
		/// Because this is an iterator, the console message and the grouping run on the first
		/// MoveNext, not at the call.
		/// </summary>
		IEnumerable<TargetAveragedDataPair> Average(IInstrumentDataFileReader fileReader,
			int startScan,
			int endScan,
			IAverager averager,
			double precursorGroupTolerance,
			double retentionTimeToleranceInMin,
			double nozzleSkimmerTimeWindowInMin,
			double nozzleSkimmerWindowOverlapRatio,
			string fragmentationMethodIdOverride = null)
		{
			Console.Write("Getting precursor groups ... ");
			List<Target> precursorGroups;

			// Nozzle-skimmer data is grouped by time windows over the scan range and never
			// consults CrawlerParameters.PrecursorGrouper.
			if (fileReader.DetectInstrumentDataMethod() == InstrumentDataType.SiriusSquaredNozzleSkimmer)
			{
				var grouper = new PrecursorGrouperNozzleSkimmer();
				precursorGroups = grouper.GetPrecursorGroups(startScan, endScan, nozzleSkimmerTimeWindowInMin, nozzleSkimmerWindowOverlapRatio).ToList();
			}

			else
			{
				var grouper = CrawlerParameters.PrecursorGrouper ?? new PrecursorGrouperOriginal();
        // The grouper drops scans of the type it is given, so the analyzer not in use is passed:
        // high-resolution precursors leave out the low-resolution scans and the reverse.
        var instrumentDataType = CrawlerParameters.IsLoPrecursor ? DetectionType.OrbiOrFtms : DetectionType.Low;
				precursorGroups = grouper.GetPrecursorGroups(startScan, endScan, fileReader, DataFile, precursorGroupTolerance, retentionTimeToleranceInMin, instrumentDataType, fragmentationMethodIdOverride).ToList();
			}

			var totalPrecursorGroups = precursorGroups.Count;
			Console.WriteLine("found {0} groups.", totalPrecursorGroups);

			// Each group is removed from the list before it is yielded, so the list holds only
			// groups not yet averaged. Progress is counted after removal: with 10 groups the first
			// report is 1 of 10 and the last is 10 of 10.
			while (precursorGroups.Count > 0)
			{
				var precursorGroup = precursorGroups[0];
				precursorGroups.RemoveAt(0);
				var averagedData = AverageTarget(precursorGroup, fileReader, averager);
				UpdateProgress(totalPrecursorGroups - precursorGroups.Count, totalPrecursorGroups);
				yield return new TargetAveragedDataPair(precursorGroup, averagedData);
			}
		}

		AveragedData AverageTarget(Target precursorGroup,
			IInstrumentDataFileReader fileReader,
			IAverager averager)
		{
			AveragedScanDataPair precursorAveragedData = null;
			// Single throws when a group has more than one MS1 spectrum; a group without MS1 gets
			// a null precursor entry.
			if (precursorGroup.HasSpectraOfLevel(1))
			{
				var precursor = precursorGroup.GetSpectraByLevel(1).Single();
				var precursorAim = DeterminePrecursorAim(CrawlerParameters, precursor);
				precursorAveragedData = AverageAveragedScan(precursor, precursorAim.PeakDataType, fileReader, averager);
			}
			var fragmentAveragedDatas = new List<AveragedScanDataPair>();
			foreach (var fragment in precursorGroup.GetSpectraByLevel(2))
			{
				var fragmentAim = DetermineFragmentAim(CrawlerParameters, fragment);
				var averagedScan = AverageAveragedScan(fragment, fragmentAim.PeakDataType, fileReader, averager);
				fragmentAveragedDatas.Add(averagedScan);
			}
			// Fragment entries keep the order in which GetSpectraByLevel(2) returned them.
			return new AveragedData(precursorGroup.Mz, precursorAveragedData, fragmentAveragedDatas);
		}

		/// <summary>
		/// Returns null for a null summary. A single scan is read straight from the file in the
		/// requested form, with no averaging and whatever AverageBeforeCentroid says. Several
		/// centroid scans are either averaged as profiles and then centroided once, when
		/// AverageBeforeCentroid is set, or averaged directly as centroids.
		/// </summary>
		AveragedScanDataPair AverageAveragedScan(ISpectrumSummary scan, PeakDataType peakDataType, IInstrumentDataFileReader fileReader, IAverager averager)
		{
			if (scan != null)
			{
				var scanData = scan.ScanHeaders.Select(s => s.ScanIndex).ToArray();

				IMzSpectrum averagedScanData;


				if (scanData.Length == 1)
				{
					averagedScanData = peakDataType == PeakDataType.Centroid
															 ? (IMzSpectrum) fileReader.GetCentroidScanData(scanData[0])
															 : fileReader.GetProfileScanData(scanData[0]);
				}

				// multiple scans; 
				else if (peakDataType == PeakDataType.Centroid && CrawlerParameters.AverageBeforeCentroid)
				{
					ICentroider centroider = new Centroider();
					var averagedProfileData = averager.AverageProfile(fileReader, scanData);
					averagedScanData = centroider.CalculateCentroidData(averagedProfileData, null);
				}
				// average centroid data
				else if (peakDataType == PeakDataType.Centroid)
				{
					averagedScanData = averager.AverageCentroid(fileReader, scanData);
				}
				// just average profile data
				else
				{
					averagedScanData = averager.AverageProfile(fileReader, scanData);
				}

				return new AveragedScanDataPair(scan, averagedScanData);
			}
			return null;
		}

		void CrawlAveragedData(
			InstrumentDataReduction instrumentDataReduction,
			CrawlerParameters cp,
			TargetAveragedDataPair targetAveragedDataPair)
		{
			var averagedData = targetAveragedDataPair.AveragedData;
			var target = targetAveragedDataPair.Target;

			// Old level-2 mappings are cleared first so the masses inferred below replace them
			// rather than adding to them; level-1 mappings are cleared only when precursor data
			// exists.
			target.ClearMappingsForLevel(2);

			foreach (var fragmentAveragedData in averagedData.FragmentAveragedDatas)
			{
				var ad = fragmentAveragedData.AveragedData;
				var aim = DetermineFragmentAim(cp, fragmentAveragedData.Spectrum);
				var masses = aim.InferMass(ad);
				var massType = aim.MassType;
				// The reducer is given the masses before any of them is mapped to the target.
				instrumentDataReduction.FilterFragments(masses, massType);
				var spectrumSummary = fragmentAveragedData.Spectrum;
				SetScanData(spectrumSummary, ad);

				foreach (var mass in masses)
				{
					AddNeutralMassToSpectrum(spectrumSummary, mass, massType, target);
				}
			}

			if (averagedData.PrecursorAveragedData != null)
			{
				target.ClearMappingsForLevel(1);
				var aim = DeterminePrecursorAim(cp, averagedData.PrecursorAveragedData.Spectrum);

				var ad = averagedData.PrecursorAveragedData.AveragedData;
				var precursorMz = averagedData.Mz;
				var isolationWindow = cp.FileReader.GetIsolationWindowWidth();
				// The search is limited to the precursor m/z plus or minus the isolation window
				// width: for m/z 800 and a width of 3 that is 797 to 803.
				var ms1masses = aim.InferMass(ad, precursorMz - isolationWindow, precursorMz + isolationWindow);
				var massType = aim.MassType;
				instrumentDataReduction.FilterPrecursors(ms1masses, massType);
				var spectrumSummary = averagedData.PrecursorAveragedData.Spectrum;

				SetScanData(spectrumSummary, ad);

				foreach (var mass in ms1masses)
				{
					AddNeutralMassToSpectrum(spectrumSummary, mass, massType, target);
				}
			}
		}
		void SetScanData(ISpectrumSummary spectrumSummary, IMzSpectrum data)
		{
		}
		IAnalysisToInferMass DeterminePrecursorAim(CrawlerParameters cp, ISpectrumSummary spectrum)
		{
			// || binds before ?:, so the low-resolution aim is chosen when either IsLoPrecursor is
			// set or the spectrum is LowRes; any other spectrum without IsLoPrecursor gets the
			// high-resolution aim, as in ThreadSafeSimpleCrawler.
			return cp.IsLoPrecursor || spectrum.DetectionType == DetectionType.LowRes ? cp.PrecursorLoResAim : cp.PrecursorHiResAim;
		}
		/// <summary>
		/// Every fragment spectrum gets the high-resolution aim, whatever its detection type.
		/// </summary>
		IAnalysisToInferMass DetermineFragmentAim(CrawlerParameters cp, ISpectrumSummary spectrum)
		{
			return cp.FragmentHiResAim;
		}

		/// <summary>
		/// One NeutralMass is built per inferred mass. Each of its charge states becomes an
		/// observation on the spectrum and a mapping on the target, so a mass with no charge states
		/// adds no mapping.
		/// </summary>
		void AddNeutralMassToSpectrum(ISpectrumSummary spectrum, InferredMass inferredMass, MassType massType, Target target)
		{
			var m = new NeutralMass(inferredMass.Mass, inferredMass.Intensity, 0) { MassType = massType, Score = inferredMass.Score };
			foreach (var cs in inferredMass.ChargeStates)
			{
				var chargeState = m.CreateAndAddChargeStateObservation(spectrum);
				chargeState.Charge = cs.Charge;
				chargeState.Mz = cs.Mz;
				chargeState.Intensity = cs.Intensity;
				chargeState.MassType = massType;
				chargeState.Score = cs.Score;
				target.CreateAndAddMapping(spectrum, m, chargeState);
			}
		}

		public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
		private void UpdateProgress(int progress, int total)
		{
			// The handler is copied to a local first, so an unsubscribe on another thread between
			// the null check and the call cannot leave it null.
			var ev = ProgressUpdated;
			var progressEvent = new ProgressUpdatedEventArgs(progress, total);
			if (ev != null)
				ev(this, progressEvent);
		}

		/// <summary>
		/// Exposes the inherited Exception member through the ITargetCreator interface.
		/// </summary>
		Exception ITargetCreator.Exception
		{
			get { return Exception; }
		}
	}
}
