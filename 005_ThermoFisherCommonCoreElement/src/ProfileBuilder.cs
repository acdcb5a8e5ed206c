/*
 * Builds a simulated profile spectrum from mass/abundance points and can optionally centroid it
 * back into peaks. Callers set options, then call InputData, which records the points and their
 * mass extent, and then CreateProfile. CreateProfile runs InitializeProfile, which fixes a linear
 * or geometric mass grid and loads a peak-envelope table, then lays a copy of the envelope onto
 * the grid for every point, scaled by that point's abundance. Unsorted input first goes through a
 * PatternBinner. CreateBins followed by EndBinning lets an outside caller fill that binner
 * instead. The grid fields, envelope tables and _abundanceSum are shared across methods, so
 * InitializeProfile must run before any data is added; pooled buffers are held until Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
	internal class ProfileBuilder : IDisposable, IProfileBuilder, IPatternBinner
	{
		/// <summary>
		/// Reads or replaces the same input array that InputData stores; CentroidOutputData returns
		/// it unchanged.
		/// </summary>
		public SimulationResult[] Pattern
		{
			get
			{
				return this._scan;
			}
			set
			{
				this._scan = value;
			}
		}

		/// <summary>
		/// Divisor in CalculateCentroinderThreshold; under IEEE division a zero limit gives
		/// infinity, or NaN when the maximum abundance is also zero.
		/// </summary>
		internal double DynamicRangeLimit { get; set; }

		internal double[] ProfileMasses
		{
			get
			{
				return this._profileMasses;
			}
		}

		internal double[] ProfileAbundances
		{
			get
			{
				return this._profileAbundances;
			}
		}

		internal SimulationResult[] CentroidedScan
		{
			get
			{
				return this._centroidedScan;
			}
		}

		/// <summary>
		/// Built on each call from the extremes found by InputData or set by DataMassLimits.
		/// </summary>
		public Range ScanDataRange
		{
			get
			{
				return new Range(this._minValueInScan, this._maxValueInScan);
			}
		}

		/// <summary>
		/// CalculateProfileStep refuses any grid that needs this many points or more, which makes
		/// InitializeProfile and CreateProfile return false.
		/// </summary>
		public int MaxProfileScanPoints { get; set; } = DefaultMaxProfileScanPoints;

		/// <summary>
		/// With these defaults the linear grid step is 0.5 / 8 = 0.0625 mass units, and the
		/// exponential step factor is 1 + 1/(20000 * 8).
		/// </summary>
		public ProfileBuilder()
		{
			this._patternBinner = new PatternBinner();
			this._samplesPerSimulatedPeak = 8;
			this._valleyDefinition = default(ValleyDefinition);
			this._resolvingPower = 20000;
			this._peakShape = PeakShape.GaussianShape;
			this.PeakShapeCutoff = 1E-08;
			// These are copied again in CreateProfileTable, so later changes to PeakShapeCutoff or
			// SimulatedPeakShape still take effect when a profile is built.
			this._envelope.PeakShapeCutoff = this.PeakShapeCutoff;
			this._envelope.SimulatedPeakShape = this._peakShape;
			this._algorithm = CentroidAlgorithm.AdaptivePeakDetection;
			this._mergeWidth = 3.0;
			this._linewidth = 0.5;
			this._pointsInCentScan = 0L;
			this.FastCentroidMode = false;
		}

		/// <summary>
		/// When true, each profile point owns BinDivisions bins, and bin i maps to profile point i
		/// / BinDivisions.
		/// </summary>
		private bool AccurateBinning
		{
			get
			{
				return this.BinDivisions > 1;
			}
		}

		public bool NormalizeAbundanceSum { get; set; }

		public int PowerSeriesOptimization { get; set; }

		public int BinDivisions { get; set; }

		/// <summary>
		/// Decides whether OutputData and MassesAboveLimit report centroids or profile points, and
		/// whether NormalizeAndCentroid runs a centroider at all.
		/// </summary>
		public bool CentroidResults
		{
			set
			{
				this._resultsToBeCentroided = value;
			}
		}

		/// <summary>
		/// InitializeProfile recomputes all six values from the scan's minimum and maximum, so
		/// values set here last only until a profile is built.
		/// </summary>
		public void SetMassLimits(double low, double high)
		{
			this._outputMassLimitLow = low;
			this._outputMassLimitHigh = high;
			this._lowMass = low;
			this._highMass = high;
			this._lowMassLimit = low;
			this._highMassLimit = high;
		}

		/// <summary>
		/// Scales the first points entries so that they sum to abundanceSum. Example: entries 1 and
		/// 3 with abundanceSum 8 give sum 4 and scale 2, so 2 and 6. A sum of zero or less leaves
		/// the data untouched.
		/// </summary>
		private static void NormalizeData(double abundanceSum, double[] dataArray, int points)
		{
			double sum = 0.0;
			for (int index = 0; index < points; index++)
			{
				sum += dataArray[index];
			}
			if (sum > 0.0)
			{
				double scale = abundanceSum / sum;
				for (int index = 0; index < points; index++)
				{
					dataArray[index] *= scale;
				}
			}
		}

		public int SamplesPerSimulatedPeak
		{
			set
			{
				this._samplesPerSimulatedPeak = value;
			}
		}

		/// <summary>
		/// Selects a geometric grid, where each point is the previous one times a factor, instead
		/// of a constant additive step. This switch changes the mass limits, the step size, how the
		/// grid is filled and where peaks land.
		/// </summary>
		public bool ExponentialScan
		{
			get
			{
				return this._exponentialScan;
			}
			set
			{
				this._exponentialScan = value;
			}
		}

		public double PeakWidth
		{
			set
			{
				this._linewidth = value;
			}
		}

		public ValleyDefinition ValleyDefinition
		{
			set
			{
				this._valleyDefinition = value;
			}
		}

		public PeakShape SimulatedPeakShape
		{
			internal get
			{
				return this._peakShape;
			}
			set
			{
				this._peakShape = value;
			}
		}

		public double IntensityThresholdPercentTheoryInternal { get; set; }

		/// <summary>
		/// Stored and handed to the Centroider built in CentroidTheData.
		/// </summary>
		public void Algorithm(CentroidAlgorithm algorithm, double mergeWidth)
		{
			this._algorithm = algorithm;
			this._mergeWidth = mergeWidth;
		}

		public int ResolvingPower
		{
			get
			{
				return this._resolvingPower;
			}
			set
			{
				this._resolvingPower = value;
			}
		}

		internal int PointsInProfScan
		{
			get
			{
				return this._pointsInProfScan;
			}
		}

		/// <summary>
		/// validResults is the number of entries in use. The sorted path reads the first and the
		/// last used entries directly, so it needs at least one valid result.
		/// </summary>
		public void InputData(SimulationResult[] simulationResults, long validResults, bool dataIsSorted)
		{
			this._pointsInCentScan = validResults;
			this._scan = simulationResults;
			this._dataIsSorted = dataIsSorted;
			if (dataIsSorted)
			{
				this._pointsInReCentScan = this._pointsInCentScan;
				this._minValueInScan = this._scan[0].Mass;
				this._maxValueInScan = this._scan[this._pointsInCentScan - 1L].Mass;
			}
			else
			{
				this.FindMinAndMaxOfScan(simulationResults);
			}
			this.CalcualteMassRange();
		}

		/// <summary>
		/// Finds the extreme masses in one pass. The else branch reads a second element only when
		/// the first changed neither extreme, so every element is still read exactly once. An empty
		/// scan leaves the minimum at 1E+50 and the maximum at 0.
		/// </summary>
		private void FindMinAndMaxOfScan(SimulationResult[] simulationResults)
		{
			double minMass = 1E+50;
			double maxMass = 0.0;
			long pointsInCentScan = this._pointsInCentScan;
			this._pointsInReCentScan = this._pointsInCentScan;
			if (pointsInCentScan > 0L)
			{
				minMass = simulationResults[0].Mass;
				maxMass = minMass;
				int index = 1;
				// Stopping the paired loop at count - 1 keeps the extra read in the else branch
				// inside the used entries; the trailing loop finishes whatever remains.
				int pairLimit = (int)(pointsInCentScan - 1L);
				while (index < pairLimit)
				{
					double mass = simulationResults[index++].Mass;
					if (mass < minMass)
					{
						minMass = mass;
					}
					else if (mass > maxMass)
					{
						maxMass = mass;
					}
					else
					{
						mass = simulationResults[index++].Mass;
						if (mass < minMass)
						{
							minMass = mass;
						}
						else if (mass > maxMass)
						{
							maxMass = mass;
						}
					}
				}
				while (index < pointsInCentScan)
				{
					double mass = simulationResults[index++].Mass;
					if (mass < minMass)
					{
						minMass = mass;
					}
					else if (mass > maxMass)
					{
						maxMass = mass;
					}
				}
			}
			this._minValueInScan = minMass;
			this._maxValueInScan = maxMass;
		}

		internal void DataMassLimits(double min, double max)
		{
			this._minValueInScan = min;
			this._maxValueInScan = max;
			this.CalcualteMassRange();
		}

		/// <summary>
		/// Linear grids only: the range is padded by 8 line widths on each side, with the low end
		/// clamped to 0.1. Example: minimum 1.0 and line width 0.5 give 1 - 4 = -3, so the low end
		/// becomes 0.1; maximum 500 gives 504.
		/// </summary>
		private void CalcualteMassRange()
		{
			if (!this._exponentialScan)
			{
				if (this._minValueInScan - 8.0 * this._linewidth <= 0.0)
				{
					this._lowMassLimit = (this._lowMass = 0.1);
				}
				else
				{
					this._lowMassLimit = (this._lowMass = this._minValueInScan - 8.0 * this._linewidth);
				}
				this._highMassLimit = (this._highMass = this._maxValueInScan + 8.0 * this._linewidth);
			}
		}

		/// <summary>
		/// Returns the length of the array OutputData produces, for the mode set by
		/// CentroidResults.
		/// </summary>
		public long MassesAboveLimit()
		{
			if (this._resultsToBeCentroided)
			{
				return this._pointsInReCentScan;
			}
			return (long)this._pointsInProfScan;
		}

		public SimulationResult[] CentroidOutputData()
		{
			return this._scan;
		}

		/// <summary>
		/// Profile mode pairs the first _pointsInProfScan grid masses with their abundances in a
		/// new array; centroid mode returns the stored centroid array itself.
		/// </summary>
		public SimulationResult[] OutputData()
		{
			if (this._resultsToBeCentroided)
			{
				return this._centroidedScan;
			}
			int pointsInProfScan = this._pointsInProfScan;
			SimulationResult[] profile = new SimulationResult[this._pointsInProfScan];
			for (int index = 0; index < pointsInProfScan; index++)
			{
				profile[index].Mass = this._profileMasses[index];
				profile[index].Abundance = this._profileAbundances[index];
			}
			return profile;
		}

		public double PeakShapeCutoff { get; set; }

		public PatternBinner Binner
		{
			get
			{
				return this._patternBinner;
			}
		}

		/// <summary>
		/// If a ProfileCreator succeeds, its FindPeaks is used and the internal grid and data steps
		/// are skipped; only normalization and centroiding run. Returns false when the creator
		/// fails or the grid would be too large. When the fast peak list was used, _centroidedScan
		/// is already filled, so normalization and centroiding are skipped.
		/// </summary>
		public bool CreateProfile()
		{
			var finder = this.MakePeakFinder();
			if (!finder.Item1)
			{
				return false;
			}
			Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>> peakFinder = finder.Item2;
			if (peakFinder == null)
			{
				if (!this.InitializeProfile())
				{
					return false;
				}
				bool fastModeUsed = false;
				if (this._dataIsSorted)
				{
					this.AddSortedData();
				}
				else
				{
					fastModeUsed = this.AddUnsortedData();
				}
				if (fastModeUsed)
				{
					return true;
				}
			}
			this.NormalizeAndCentroid(peakFinder);
			return true;
		}

		/// <summary>
		/// Second half of the CreateBins protocol, called after the caller has filled the binner.
		/// Unless the fast peak list was used, the new profile is normalized and centroided with
		/// the default peak finder.
		/// </summary>
		public void EndBinning(PatternBinner patternBinner)
		{
			if (!this.AddBinnedData(patternBinner))
			{
				this.NormalizeAndCentroid(null);
			}
		}

		/// <summary>
		/// _abundanceSum holds the total input abundance placed while building the profile, so
		/// normalizing makes the profile points add up to that same total.
		/// </summary>
		internal void NormalizeAndCentroid(Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>> peakFinder = null)
		{
			int pointsInProfScan = this._pointsInProfScan;
			if (this.NormalizeAbundanceSum)
			{
				ProfileBuilder.NormalizeData(this._abundanceSum, this._profileAbundances, pointsInProfScan);
			}
			if (this._resultsToBeCentroided)
			{
				this.CentroidTheData(peakFinder);
			}
		}

		/// <summary>
		/// Item1 is false only when a ProfileCreator exists and its Create returns false. Item2 is
		/// null whenever no creator is set or creation failed.
		/// </summary>
		private Tuple<bool, Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>>> MakePeakFinder()
		{
			Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>> peakFinder = null;
			var created = true;
			if (this.ProfileCreator != null)
			{
				created = this.ProfileCreator.Create(this);
				if (created)
				{
					peakFinder = this.ProfileCreator.FindPeaks;
				}
			}
			return new Tuple<bool, Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>>>(created, peakFinder);
		}

		/// <summary>
		/// Centroids a profile that already exists, such as one supplied through SetResults;
		/// nothing happens if the creator fails.
		/// </summary>
		internal void CentroidTheData()
		{
			var finder = this.MakePeakFinder();
			if (finder.Item1)
			{
				this.CentroidTheData(finder.Item2);
			}
		}

		/// <summary>
		/// The centroider reads the current profile arrays in place, and its results replace
		/// _centroidedScan and the centroid count.
		/// </summary>
		private void CentroidTheData(Func<Centroider, ProfileBuilder, ReadOnlyCollection<CentroidResult>> peakFinder)
		{
			Centroider centroider = new Centroider(this._profileMasses, this._profileAbundances, this._pointsInProfScan, this._mergeWidth)
			{
				Algorithm = this._algorithm
			};
			ReadOnlyCollection<CentroidResult> results =
				((peakFinder != null) ?
				peakFinder(centroider, this) :
				centroider.FindPeaks(null));
			this.ReplaceCentroidData(results);
		}

		/// <summary>
		/// Example: a maximum profile abundance of 1e6 with DynamicRangeLimit 1e4 gives a threshold
		/// of 100. _maxProfileAbundance is set only by SetResults in this class.
		/// </summary>
		public double CalculateCentroinderThreshold()
		{
			return this._maxProfileAbundance / this.DynamicRangeLimit;
		}

		/// <summary>
		/// Bins the unsorted scan into the shared binner, then turns the bins into a profile or a
		/// fast peak list. The bins are not read again here, so a pooled bin buffer is returned to
		/// the pool at once.
		/// </summary>
		private bool AddUnsortedData()
		{
			this.CreateOutputBins(this._patternBinner, this.UseBufferPooling);
			this._patternBinner.BinData(this._scan, this._pointsInCentScan);
			bool result = this.AddBinnedData(this._patternBinner);
			if (this.UseBufferPooling)
			{
				ProfileBufferPool.Release(this._patternBinner.Bins.Buffer);
			}
			return result;
		}

		/// <summary>
		/// Entry point for outside binning. It sets the mass extent, builds the grid and creates
		/// non-pooled bins, ignoring the result of InitializeProfile; the caller then fills the
		/// binner and calls EndBinning.
		/// </summary>
		public PatternBinner CreateBins(double minMass, double maxMass)
		{
			this.DataMassLimits(minMass, maxMass);
			this.InitializeProfile();
			this.CreateOutputBins(this._patternBinner, false);
			return this._patternBinner;
		}

		/// <summary>
		/// Giving the binner the grid step and low limit keeps its bin positions in line with the
		/// masses that FillProfileMasses later writes.
		/// </summary>
		internal void CreateOutputBins(PatternBinner binner, bool useBufferPooling = false)
		{
			binner.BinDivisions = this.BinDivisions;
			binner.ExponentialScan = this.ExponentialScan;
			binner.CreateOutputBins(this._pointsInProfScan, useBufferPooling);
			binner.Initialize(this._factor, this._outputMassLimitLow);
		}

		/// <summary>
		/// Returns true when centroids came straight from the bins through FastPeakList, in which
		/// case no profile arrays are created. Otherwise it fills the grid and lays envelopes onto
		/// it from the bins.
		/// </summary>
		public bool AddBinnedData(PatternBinner patternBinner)
		{
			int binsFilled = patternBinner.BinsFilled;
			FlaggedDataBuffer bins = patternBinner.Bins;
			bool result = false;
			if (this.GetFastModePermitted(this._numberOfOutputSamplesToPeakLimit, bins))
			{
				if (!bins.Normalized)
				{
					bins.NormalizeBins();
				}
				this._centroidedScan = FastPeakList.CreateFastPeakList(bins, binsFilled);
				this._pointsInReCentScan = this._centroidedScan.Length;
				result = true;
			}
			else
			{
				this.CreateProfileBuffers();
				this.FillProfileMasses(this._outputMassLimitLow, this._factor);
				this.CreateProfileFromUnsortedBins(bins);
			}
			return result;
		}

		/// <summary>
		/// Sorted input skips binning: close neighbours are merged and placed straight onto the
		/// grid. logFactor is used only to find grid indexes on exponential grids.
		/// </summary>
		private void AddSortedData()
		{
			double logFactor = Math.Log(this._factor);
			this.CreateProfileBuffers();
			this.FillProfileMasses(this._outputMassLimitLow, this._factor);
			this.CreateProfileFromSortedBins(this._scan, this._pointsInCentScan, logFactor);
		}

		/// <summary>
		/// The order matters: the mass limits come first, then the aligned step and point count,
		/// then the envelope table, whose valley index and the grid factor
		/// CalculateProfileMassSteps needs. Returns false only when the grid would reach
		/// MaxProfileScanPoints.
		/// </summary>
		internal bool InitializeProfile()
		{
			this._numberOfOutputSamplesToPeakLimit = 0;
			this._outputMassLimitLow = 0.0;
			this._outputMassLimitHigh = 0.0;
			this._factor = 1.0;
			this._subFactor = 0.0;
			this._valleyIndex = 0;
			this._cutoffIndex = 0;
			this._massRange = 0.0;
			this._envelopeStep = 1.0;
			this.CalculateProfileMassLimits(ref this._factor, ref this._massRange);
			this._outputMassLimitLow = this._lowMass;
			this._outputMassLimitHigh = this._highMass;
			if (!this.CalculateProfileStep(ref this._outputMassLimitLow, this._outputMassLimitHigh, out this._factor, out this._subFactor))
			{
				return false;
			}
			// Gives 100 / 200 = 0.5 by default, or 10 / 200 = 0.05 for the 10 percent valley
			// definition.
			double intensityAtValley = this.CalculateProfileValleyIndex() / 200.0;
			this.CreateProfileTable(intensityAtValley);
			this.CalculateProfileMassSteps();
			this._abundanceSum = 0.0;
			return true;
		}

		/// <summary>
		/// Loads the envelope samples, their per-step deltas used for linear interpolation, the
		/// valley index, and the cutoff index where the envelope walk stops.
		/// </summary>
		private void CreateProfileTable(double intensityAtValley)
		{
			this._envelope.PeakShapeCutoff = this.PeakShapeCutoff;
			this._envelope.SimulatedPeakShape = this._peakShape;
			ProfilePeakEnvelope profilePeakEnvelope = this._envelope.ComputeProfileTablesForPeakShape(intensityAtValley);
			this._currentEnvelope = profilePeakEnvelope.Envelope;
			this._envelopeDeltas = profilePeakEnvelope.EnvelopeDeltas;
			this._valleyIndex = profilePeakEnvelope.ValleyIndex;
			this._cutoffIndex = profilePeakEnvelope.CutoffIndex;
		}

		/// <summary>
		/// Requires centroiding, fast mode, a limit above 2 and coarse binning. It then walks the
		/// bins: two non-zero bins separated by 2 to minimumGap-1 steps reject fast mode, while
		/// adjacent non-zero bins are allowed. Example with limit 4: non-zero bins 10 and 13 have a
		/// gap of 3 and fail; bins 10 and 11, or 10 and 14, pass.
		/// </summary>
		private bool GetFastModePermitted(int numberOfOutputSamplesToPeakLimit, FlaggedDataBuffer buffer)
		{
			long length = buffer.Length;
			if (!this._resultsToBeCentroided || !this.FastCentroidMode || numberOfOutputSamplesToPeakLimit <= 2)
			{
				return false;
			}
			if (this.AccurateBinning)
			{
				return false;
			}
			bool foundPeak = false;
			int gap = 0;
			int binDivisions = this.AccurateBinning ? this.BinDivisions : 1;
			int minimumGap = numberOfOutputSamplesToPeakLimit * binDivisions;
			double[] intensityArray = buffer.Buffer.IntensityArray;
			for (int index = 0; index < length; index++)
			{
				double intensity = intensityArray[index];
				gap++;
				if (intensity != 0.0)
				{
					if (foundPeak)
					{
						if (gap < minimumGap && gap != 1)
						{
							return false;
						}
					}
					else
					{
						foundPeak = true;
					}
					gap = 0;
				}
			}
			return true;
		}

		public bool UseBufferPooling { get; set; }

		public bool FastCentroidMode { get; set; }

		/// <summary>
		/// Optional hook: its Create receives this builder, and its FindPeaks then replaces the
		/// default centroiding.
		/// </summary>
		public IProfileCreator ProfileCreator { get; set; }

		/// <summary>
		/// A pooled buffer is kept in _profileBuffer so that Dispose can return it to the pool.
		/// </summary>
		private void CreateProfileBuffers()
		{
			if (this.UseBufferPooling)
			{
				this._profileBuffer = ProfileBufferPool.Allocate(this._pointsInProfScan);
				this._profileMasses = this._profileBuffer.MassArray;
				this._profileAbundances = this._profileBuffer.IntensityArray;
				return;
			}
			this._profileMasses = new double[this._pointsInProfScan];
			this._profileAbundances = new double[this._pointsInProfScan];
		}

		/// <summary>
		/// Merges each run of points that fall within subFactor of the run's first mass into one
		/// abundance-weighted point; mergeLimit is not moved as the run grows. Example on a linear
		/// grid with step 0.0625: subFactor is 0.00125, so 100.000 (abundance 1) and 100.001
		/// (abundance 3) merge into 100.00075 with abundance 4.
		/// </summary>
		private void CreateProfileFromSortedBins(SimulationResult[] scanSegment, long scanSegmentLength, double logFactor)
		{
			for (long index = 0L; index < scanSegmentLength; index += 1L)
			{
				double mass = scanSegment[index].Mass;
				double abundance = scanSegment[index].Abundance;
				double mergeLimit = this._exponentialScan ? (mass * this._subFactor) : (mass + this._subFactor);
				while (index < scanSegmentLength - 1L && scanSegment[index + 1L].Mass < mergeLimit)
				{
					index += 1L;
					double nextMass = scanSegment[index].Mass;
					double nextAbundance = scanSegment[index].Abundance;
					double mergedAbundance = abundance + nextAbundance;
					mass = (mass * abundance + nextMass * nextAbundance) / mergedAbundance;
					abundance = mergedAbundance;
				}
				int profileIndex;
				if (this._exponentialScan)
				{
					profileIndex = (int)(Math.Log(mass / this._outputMassLimitLow) / logFactor);
				}
				else
				{
					profileIndex = (int)((mass - this._outputMassLimitLow) / this._factor);
				}
				// Input is sorted by mass, so once one point falls past the end of the grid, every
				// later point does too.
				if (profileIndex < 0 || profileIndex >= this._pointsInProfScan)
				{
					break;
				}
				this._abundanceSum += abundance;
				this.CreateProfileForPeak(abundance, mass, profileIndex);
			}
		}

		/// <summary>
		/// The non-normal variants divide each stored mass by the bin intensity, so those bins hold
		/// intensity-weighted mass sums rather than mass values.
		/// </summary>
		private void CreateProfileFromUnsortedBins(FlaggedDataBuffer scanSegment)
		{
			if (this.AccurateBinning)
			{
				if (scanSegment.Normalized)
				{
					this.CreateProfileFromAccurateBins(scanSegment);
					return;
				}
				this.CreateProfileFromAccurateNonNormalBins(scanSegment);
				return;
			}
			else
			{
				if (scanSegment.Normalized)
				{
					this.CreateProfileFromCoarseBins(scanSegment);
					return;
				}
				this.CreateProfileFromCoarseNonNormalBins(scanSegment);
				return;
			}
		}

		/// <summary>
		/// Bins come in groups of 50, and a group whose BufferGroup flag is false is skipped
		/// without reading its bins. In coarse bins, the bin index is also the profile index.
		/// </summary>
		private void CreateProfileFromCoarseBins(FlaggedDataBuffer buffer)
		{
			bool[] bufferGroup = buffer.BufferGroup;
			ProfileBuffer profileBuffer = buffer.Buffer;
			double[] massArray = profileBuffer.MassArray;
			double[] intensityArray = profileBuffer.IntensityArray;
			long length = buffer.Length;
			long groupStart = 0L;
			int group = 0;
			while (groupStart < length)
			{
				if (bufferGroup[group])
				{
					int groupEnd = (int)Math.Min(length, groupStart + 50L);
					int index;
					// Each pass reads four bins, index through index+3, and the limit groupEnd - 3
					// keeps index+3 inside the group. Example for a full group: the passes start
					// at 0, 4, … 44, which covers bins 0 to 47, and the while loop below handles
					// 48 and 49.
					for (index = (int)groupStart; index < groupEnd - 3; index++)
					{
						if (intensityArray[index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index], index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index], index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index], index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index], index);
						}
					}
					while (index < groupEnd)
					{
						if (intensityArray[index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index], index);
						}
						index++;
					}
				}
				groupStart += 50L;
				group++;
			}
		}

		/// <summary>
		/// Same traversal as the coarse normal case, but each mass is recovered by dividing by the
		/// bin's intensity.
		/// </summary>
		private void CreateProfileFromCoarseNonNormalBins(FlaggedDataBuffer buffer)
		{
			bool[] bufferGroup = buffer.BufferGroup;
			ProfileBuffer profileBuffer = buffer.Buffer;
			double[] massArray = profileBuffer.MassArray;
			double[] intensityArray = profileBuffer.IntensityArray;
			long length = buffer.Length;
			long groupStart = 0L;
			int group = 0;
			while (groupStart < length)
			{
				if (bufferGroup[group])
				{
					int groupEnd = (int)Math.Min(length, groupStart + 50L);
					int index;
					for (index = (int)groupStart; index < groupEnd - 3; index++)
					{
						if (intensityArray[index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index] / intensity, index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index] / intensity, index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index] / intensity, index);
						}
						if (intensityArray[++index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index] / intensity, index);
						}
					}
					while (index < groupEnd)
					{
						if (intensityArray[index] != 0.0)
						{
							double intensity = intensityArray[index];
							this._abundanceSum += intensity;
							this.CreateProfileForPeak(intensity, massArray[index] / intensity, index);
						}
						index++;
					}
				}
				groupStart += 50L;
				group++;
			}
		}

		/// <summary>
		/// Example with BinDivisions 4: bin 10 adds to profile point 2. Abundance is summed locally
		/// and added to _abundanceSum once at the end. The break leaves only the current group's
		/// loop.
		/// </summary>
		private void CreateProfileFromAccurateBins(FlaggedDataBuffer buffer)
		{
			ProfileBuffer profileBuffer = buffer.Buffer;
			long length = buffer.Length;
			double sum = 0.0;
			int pointsInProfScan = this._pointsInProfScan;
			double[] massArray = profileBuffer.MassArray;
			double[] intensityArray = profileBuffer.IntensityArray;
			long groupStart = 0L;
			int group = 0;
			while (groupStart < length)
			{
				if (buffer.BufferGroup[group])
				{
					int groupEnd = (int)Math.Min(length, groupStart + 50L);
					for (int i = (int)groupStart; i < groupEnd; i++)
					{
						if (intensityArray[i] != 0.0)
						{
							int profileIndex = i / this.BinDivisions;
							if (profileIndex >= pointsInProfScan)
							{
								break;
							}
							double intensity = intensityArray[i];
							sum += intensity;
							this.CreateProfileForPeak(intensity, massArray[i], profileIndex);
						}
					}
				}
				groupStart += 50L;
				group++;
			}
			this._abundanceSum += sum;
		}

		/// <summary>
		/// Same mapping as the accurate normal case, with masses recovered by dividing by the bin
		/// intensity.
		/// </summary>
		private void CreateProfileFromAccurateNonNormalBins(FlaggedDataBuffer buffer)
		{
			ProfileBuffer profileBuffer = buffer.Buffer;
			long length = buffer.Length;
			double sum = 0.0;
			int pointsInProfScan = this._pointsInProfScan;
			double[] massArray = profileBuffer.MassArray;
			double[] intensityArray = profileBuffer.IntensityArray;
			long groupStart = 0L;
			int group = 0;
			while (groupStart < length)
			{
				if (buffer.BufferGroup[group])
				{
					int groupEnd = (int)Math.Min(length, groupStart + 50L);
					for (int i = (int)groupStart; i < groupEnd; i++)
					{
						if (intensityArray[i] != 0.0)
						{
							int profileIndex = i / this.BinDivisions;
							if (profileIndex >= pointsInProfScan)
							{
								break;
							}
							double intensity = intensityArray[i];
							sum += intensity;
							this.CreateProfileForPeak(intensity, massArray[i] / intensity, profileIndex);
						}
					}
				}
				groupStart += 50L;
				group++;
			}
			this._abundanceSum += sum;
		}

		/// <summary>
		/// Adds one peak to the profile. The apex index is first nudged by at most one point each
		/// way toward the grid point at or just below the apex mass. The envelope is indexed by
		/// distance from the apex in fine envelope steps, and values are linearly interpolated with
		/// the deltas. One walk goes leftward and one rightward, and each stops at the cutoff index
		/// or the array end.
		/// </summary>
		private void CreateProfileForPeak(double apexAbundance, double apexMass, int apexMassIndex)
		{
			double[] profileAbundances = this._profileAbundances;
			double[] profileMasses = this._profileMasses;
			if (apexMass < profileMasses[apexMassIndex] && apexMassIndex != 0)
			{
				apexMassIndex--;
			}
			if (apexMassIndex < this._pointsInProfScan - 1 && apexMass >= profileMasses[apexMassIndex + 1])
			{
				apexMassIndex++;
			}
			double offset;
			if (this._exponentialScan)
			{
				offset = Math.Log(apexMass / profileMasses[apexMassIndex]) * this._inverseLogEnvelopeStep;
			}
			else
			{
				offset = (apexMass - profileMasses[apexMassIndex]) / this._envelopeStep;
			}
			int envelopeIndex = (int)offset;
			double[] currentEnvelope = this._currentEnvelope;
			double[] envelopeDeltas = this._envelopeDeltas;
			double envelopeStepsPerProfilePoint = this._envelopeStepsPerProfilePoint;
			int cutoffIndex = this._cutoffIndex;
			// Example: offset 2.3 reads entry 2 plus 0.3 times delta 2.
			profileAbundances[apexMassIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (offset - envelopeIndex) * envelopeDeltas[envelopeIndex]);
			int profileIndex = apexMassIndex;
			double position = offset;
			// The number of grid points the envelope spans on each side. With at least a 3-point
			// margin to the array end, the unchecked unrolled loops are used; otherwise the
			// bounds-checked loops run.
			int peakSpan = (int)((double)cutoffIndex / envelopeStepsPerProfilePoint);
			// When each grid point is a whole number of envelope steps, every move to the next
			// point adds exactly intSteps to the index. The fractional part then stays fixed, so
			// it is computed once per side.
			if (this._isIntegerStep)
			{
				int intSteps = this._intSteps;
				// Five steps per pass must stay below the cutoff, so the unrolled loop stops 5 *
				// intSteps short of it.
				int unrolledLimit = cutoffIndex - intSteps * 5;
				if (profileIndex - peakSpan < 3)
				{
					while (profileIndex-- > 0)
					{
						position += envelopeStepsPerProfilePoint;
						envelopeIndex = (int)position;
						if (envelopeIndex >= cutoffIndex)
						{
							break;
						}
						profileAbundances[profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
				else
				{
					double trailingEdge = position - (double)envelopeIndex;
					while (envelopeIndex < unrolledLimit)
					{
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge * envelopeDeltas[envelopeIndex]);
					}
					while ((envelopeIndex += intSteps) < cutoffIndex)
					{
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + trailingEdge * envelopeDeltas[envelopeIndex]);
					}
				}
				// On the right-hand side the first neighbour lies envelopeStepsPerProfilePoint -
				// offset steps from the apex, so position starts at -offset.
				profileIndex = apexMassIndex;
				position = -offset;
				// If the apex lies more than one grid step beyond its grid point, the first
				// right-hand position would be negative. Raising it by the whole-step part keeps
				// envelope indexes from going negative.
				int startStep = (int)(position + envelopeStepsPerProfilePoint);
				if (startStep < 0)
				{
					position += -startStep;
				}
				int lastIndex = this._pointsInProfScan - 1;
				if (profileIndex + peakSpan > lastIndex - 3)
				{
					while (profileIndex++ < lastIndex)
					{
						position += envelopeStepsPerProfilePoint;
						envelopeIndex = (int)position;
						if (envelopeIndex >= cutoffIndex)
						{
							break;
						}
						profileAbundances[profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
				else
				{
					// Starts one step behind the first right-hand index, so the first += intSteps
					// lands on it. Example: offset 0.3 and intSteps 4 give position -0.3, start
					// (int)3.7 - 4 = -1, first index 3 and fraction 0.7.
					envelopeIndex = (int)(position + (double)intSteps) - intSteps;
					double trailingEdge2 = position + (double)intSteps - (int)(position + (double)intSteps);
					while (envelopeIndex < unrolledLimit)
					{
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex += intSteps] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
					}
					while ((envelopeIndex += intSteps) < cutoffIndex)
					{
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + trailingEdge2 * envelopeDeltas[envelopeIndex]);
					}
				}
			}
			else
			{
				// Positions only grow, so if the fifth look-ahead position is below the cutoff,
				// the four positions before it are too; each pass checks one bound for five
				// writes.
				double fiveStep = this._fiveStep;
				double nextPosition;
				int nextIndex;
				if (profileIndex - peakSpan >= 3)
				{
					while ((nextIndex = (int)(nextPosition = position + fiveStep)) < cutoffIndex)
					{
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[nextIndex] + ((position = nextPosition) - (double)nextIndex) * envelopeDeltas[nextIndex]);
					}
					while ((envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)) < cutoffIndex)
					{
						profileAbundances[--profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
				else
				{
					while (profileIndex-- > 0)
					{
						position += envelopeStepsPerProfilePoint;
						envelopeIndex = (int)position;
						if (envelopeIndex >= cutoffIndex)
						{
							break;
						}
						profileAbundances[profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
				profileIndex = apexMassIndex;
				position = -offset;
				int startStep = (int)(position + envelopeStepsPerProfilePoint);
				if (startStep < 0)
				{
					position += -startStep;
				}
				int lastIndex = this._pointsInProfScan - 1;
				if (profileIndex + peakSpan <= lastIndex - 3)
				{
					while ((nextIndex = (int)(nextPosition = position + fiveStep)) < cutoffIndex)
					{
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[nextIndex] + ((position = nextPosition) - (double)nextIndex) * envelopeDeltas[nextIndex]);
					}
					while ((envelopeIndex = (int)(position = position + envelopeStepsPerProfilePoint)) < cutoffIndex)
					{
						profileAbundances[++profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
				else
				{
					while (profileIndex++ < lastIndex)
					{
						position += envelopeStepsPerProfilePoint;
						envelopeIndex = (int)position;
						if (envelopeIndex >= cutoffIndex)
						{
							break;
						}
						profileAbundances[profileIndex] += apexAbundance * (currentEnvelope[envelopeIndex] + (position - (double)envelopeIndex) * envelopeDeltas[envelopeIndex]);
					}
				}
			}
		}

		/// <summary>
		/// Linear case: resolving power cancels, leaving a step of half a line width divided by the
		/// valley index. For example, a valley index of 100 with line width 0.5 gives a step of
		/// 0.0025, which is 25 steps per 0.0625 grid point. Exponential case: valleyIndex steps
		/// together span a mass ratio of 1 + 0.5/R.
		/// </summary>
		private void CalculateProfileMassSteps()
		{
			this._numberOfOutputSamplesToPeakLimit = 0;
			if (this._exponentialScan)
			{
				double ratio = ((double)this._resolvingPower + 0.5) / (double)this._resolvingPower;
				this._envelopeStep = Math.Pow(ratio, 1.0 / (double)this._valleyIndex);
				this._logEnvelopeStep = Math.Log(this._envelopeStep);
				this._inverseLogEnvelopeStep = 1.0 / this._logEnvelopeStep;
				this._envelopeStepsPerProfilePoint = Math.Log(this._factor) / Math.Log(this._envelopeStep);
			}
			else
			{
				this._envelopeStep = ((double)this._resolvingPower + this._linewidth / 2.0 - (double)this._resolvingPower) / (double)this._valleyIndex;
				this._envelopeStepsPerProfilePoint = this._factor / this._envelopeStep;
			}
			this._fiveStep = this._envelopeStepsPerProfilePoint * 5.0;
			// Rounds to the nearest whole number, and the step counts as an integer within 1e-4.
			// Example: 25.00005 gives intSteps 25 and isIntegerStep true.
			this._intSteps = (int)(this._envelopeStepsPerProfilePoint + 0.5);
			this._isIntegerStep = (this._envelopeStepsPerProfilePoint > (double)this._intSteps - 0.0001 && this._envelopeStepsPerProfilePoint < (double)this._intSteps + 0.0001);
		}

		private double CalculateProfileValleyIndex()
		{
			double result;
			switch (this._valleyDefinition)
			{
			default:
				result = 100.0;
				break;
			case ValleyDefinition.ValleyIndexOf10Percent:
				result = 10.0;
				break;
			}
			return result;
		}

		/// <summary>
		/// Linear grids use low + l * factor. On exponential grids, PowerSeriesOptimization splits
		/// the grid into blocks of up to 50 points; each block starts with one Math.Pow call and
		/// the rest use precomputed powers. Inside the unrolled loop, every fifth point uses a
		/// power and the four after it use repeated multiplication.
		/// </summary>
		private void FillProfileMasses(double gaussianLimitsLow, double factor)
		{
			double[] profileMasses = this._profileMasses;
			int pointsInProfScan = this._pointsInProfScan;
			if (this._exponentialScan)
			{
				if (this.PowerSeriesOptimization > 1)
				{
					int seriesLength = Math.Min(this.PowerSeriesOptimization, 50);
					double[] powers = new double[seriesLength];
					for (int i = 1; i < seriesLength; i++)
					{
						powers[i] = Math.Pow(factor, (double)i);
					}
					int blockEnd;
					for (int j = 0; j < pointsInProfScan; j = blockEnd)
					{
						blockEnd = j + seriesLength;
						if (blockEnd > pointsInProfScan)
						{
							blockEnd = pointsInProfScan;
						}
						double blockStart = profileMasses[j] = gaussianLimitsLow * Math.Pow(factor, (double)j);
						int index = j + 1;
						int unrolledEnd = blockEnd - 4;
						while (index < unrolledEnd)
						{
							// Example with seriesLength 10 and block 0 to 9: point 0 uses
							// Math.Pow, point 1 uses powers[1], points 2 to 5 come from
							// multiplying by the factor, and the tail loop fills 6 to 9 from
							// powers. The limit blockEnd - 4 keeps index+4 inside the block.
							profileMasses[index + 4] = factor * (profileMasses[index + 3] = factor * (profileMasses[index + 2] = factor * (profileMasses[index + 1] = factor * (profileMasses[index] = blockStart * powers[index - j]))));
							index += 5;
						}
						while (index < blockEnd)
						{
							profileMasses[index] = blockStart * powers[index - j];
							index++;
						}
					}
					return;
				}
				for (int k = 0; k < pointsInProfScan; k++)
				{
					profileMasses[k] = gaussianLimitsLow * Math.Pow(factor, (double)k);
				}
				return;
			}
			else
			{
				for (int l = 0; l < pointsInProfScan; l++)
				{
					profileMasses[l] = gaussianLimitsLow + (double)l * factor;
				}
				return;
			}
		}

		/// <summary>
		/// Moves the low limit up by the fractional part of a step so that the scan minimum falls
		/// exactly on a grid point. Example: minimum 100, low 98.53 and step 0.0625 give 23.52
		/// steps, so the low limit becomes 98.5625. Fails, leaving the point count unchanged, when
		/// the truncated count would reach MaxProfileScanPoints.
		/// </summary>
		private bool CalculateProfileStep(ref double lowMass, double highMass, out double factor, out double subFactor)
		{
			double points;
			if (this._exponentialScan)
			{
				factor = this.ExponentialProfileStepFactor;
				// subFactor is a fiftieth of a step (the 50th root of the factor on geometric
				// grids) and serves as the merge distance for sorted input.
				subFactor = Math.Exp(Math.Log(factor) / 50.0);
				double stepsToMinimum = Math.Log(this._minValueInScan / lowMass) / Math.Log(factor);
				double fraction = stepsToMinimum - (int)stepsToMinimum;
				lowMass *= Math.Pow(factor, fraction);
				points = Math.Log(highMass / lowMass) / Math.Log(factor);
			}
			else
			{
				factor = this._linewidth / (double)this._samplesPerSimulatedPeak;
				subFactor = factor / 50.0;
				double stepsToMinimum = (this._minValueInScan - lowMass) / factor;
				double fraction = stepsToMinimum - (int)stepsToMinimum;
				lowMass += fraction * factor;
				points = (highMass - lowMass) / factor;
			}
			if (points < this.MaxProfileScanPoints)
			{
				this._pointsInProfScan = (int)points;
				return true;
			}
			return false;
		}

		/// <summary>
		/// With default settings this is 1 + 1/160000 = 1.00000625.
		/// </summary>
		private double ExponentialProfileStepFactor
		{
			get
			{
				return 1.0 + 1.0 / ((double)this._resolvingPower * (double)this._samplesPerSimulatedPeak);
			}
		}

		/// <summary>
		/// Pads the data range by 3 line widths, or 10 for trapezoidal peaks. Linear example:
		/// minimum 100 and line width 0.5 give a low limit of 98.5. Geometric grids divide or
		/// multiply by factor^(samples * multiplier) but take at least 1 percent of the mass range
		/// as margin. Only _lowMass is clamped at zero.
		/// </summary>
		private void CalculateProfileMassLimits(ref double factor, ref double massRange)
		{
			int widthMultiplier;
			if (this._peakShape == PeakShape.Trapezoidal)
			{
				widthMultiplier = 10;
			}
			else
			{
				widthMultiplier = 3;
			}
			if (this._exponentialScan)
			{
				factor = this.ExponentialProfileStepFactor;
				double spread = 1.0;
				for (int i = 0; i < this._samplesPerSimulatedPeak * widthMultiplier; i++)
				{
					spread *= factor;
				}
				this._lowMassLimit = (this._lowMass = this._minValueInScan / spread);
				this._highMassLimit = (this._highMass = this._maxValueInScan * spread);
				massRange = this._maxValueInScan - this._minValueInScan;
				double margin = massRange / 100.0;
				if (this._lowMassLimit > this._minValueInScan - margin)
				{
					this._lowMassLimit = (this._lowMass = this._minValueInScan - margin);
				}
				if (this._highMassLimit < this._maxValueInScan + margin)
				{
					this._highMassLimit = (this._highMass = this._maxValueInScan + margin);
				}
			}
			else
			{
				this._lowMassLimit = (this._lowMass = this._minValueInScan - (double)widthMultiplier * this._linewidth);
				this._highMassLimit = (this._highMass = this._maxValueInScan + (double)widthMultiplier * this._linewidth);
			}
			if (this._lowMass < 0.0)
			{
				this._lowMass = 0.0;
			}
		}

		/// <summary>
		/// Copies mass and intensity from each centroid result into a new array; the count becomes
		/// what MassesAboveLimit reports in centroid mode.
		/// </summary>
		private void ReplaceCentroidData(ReadOnlyCollection<CentroidResult> results)
		{
			this._pointsInReCentScan = results.Count;
			this._centroidedScan = new SimulationResult[this._pointsInReCentScan];
			for (int index = 0; index < this._pointsInReCentScan; index++)
			{
				CentroidResult centroidResult = results[index];
				this._centroidedScan[index].Mass = centroidResult.Mass;
				this._centroidedScan[index].Abundance = centroidResult.Intensity;
			}
		}

		/// <summary>
		/// Only pooled profile arrays are released, and the references are cleared first so that
		/// the pooled storage is no longer used through this object.
		/// </summary>
		public void Dispose()
		{
			if (this.UseBufferPooling)
			{
				this._profileAbundances = null;
				this._profileMasses = null;
				ProfileBufferPool.Release(this._profileBuffer);
			}
		}

		/// <summary>
		/// Lets an outside creator supply a finished profile. Its abundance sum drives
		/// normalization, and its maximum abundance drives CalculateCentroinderThreshold.
		/// </summary>
		public void SetResults(ProfileResult result)
		{
			this._profileMasses = result.ProfileMasses;
			this._profileAbundances = result.ProfileAbundances;
			this._abundanceSum = result.AbundanceSum;
			this._pointsInProfScan = result.PointsInProfScan;
			this._maxProfileAbundance = result.MaxProfileAbundance;
		}

		public const double DefaultPeakShapeCutoff = 1E-08;

		public const int DefaultMaxProfileScanPoints = 20000000;

		private const int NumberOfSubSamples = 50;

		private readonly PatternBinner _patternBinner;

		private SimulationResult[] _scan;

		public const int MaxPowerSeriesOptimization = 50;

		/// <summary>
		/// Number of entries in _centroidedScan in centroid mode; it starts as the input count.
		/// </summary>
		private long _pointsInReCentScan;

		/// <summary>
		/// Low end of the aligned grid, meaning the mass of profile point 0 once InitializeProfile
		/// has run.
		/// </summary>
		private double _outputMassLimitLow;

		private double _outputMassLimitHigh;

		/// <summary>
		/// Merge distance for sorted input: additive on linear grids, a ratio on geometric ones.
		/// </summary>
		private double _subFactor;

		private int _valleyIndex;

		private int _cutoffIndex;

		private double _massRange;

		/// <summary>
		/// Grid spacing measured in envelope-table steps; it can be fractional.
		/// </summary>
		private double _envelopeStepsPerProfilePoint;

		private int _intSteps;

		private double _fiveStep;

		/// <summary>
		/// Total abundance placed on the profile; NormalizeAndCentroid rescales the profile to this
		/// total.
		/// </summary>
		private double _abundanceSum;

		private double _logEnvelopeStep;

		private double _inverseLogEnvelopeStep;

		private long _pointsInCentScan;

		private bool _exponentialScan;

		private int _resolvingPower;

		private int _pointsInProfScan;

		private double[] _currentEnvelope;

		private ValleyDefinition _valleyDefinition;

		private PeakShape _peakShape;

		private double _lowMass;

		private double _highMass;

		private double _lowMassLimit;

		private double _highMassLimit;

		private double[] _profileMasses;

		private double[] _profileAbundances;

		private double _maxProfileAbundance;

		private ProfileBuffer _profileBuffer;

		private SimulationResult[] _centroidedScan;

		private double _minValueInScan;

		private double _maxValueInScan;

		private bool _dataIsSorted;

		private double _linewidth;

		private bool _resultsToBeCentroided;

		private int _samplesPerSimulatedPeak;

		private CentroidAlgorithm _algorithm;

		private double _mergeWidth;

		private readonly PeakEnvelope _envelope = new PeakEnvelope();

		private int _numberOfOutputSamplesToPeakLimit;

		private double[] _envelopeDeltas;

		private bool _isIntegerStep;

		/// <summary>
		/// Grid step: an additive mass step on linear grids, a multiplier on geometric ones.
		/// </summary>
		private double _factor = 1.0;

		private double _envelopeStep = 1.0;
	}
}
