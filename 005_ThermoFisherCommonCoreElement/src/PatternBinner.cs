/*
 * Accumulates simulated isotope-pattern points into fixed bins along a mass axis. Each bin holds
 * the summed abundance and the summed mass times abundance, so dividing the two gives an
 * abundance-weighted centroid. Bins are spaced linearly, or as a constant mass ratio when
 * ExponentialScan is set. BinDivisions and ExponentialScan must be set before CreateOutputBins and
 * Initialize, which read them, and both of those must run before any data is added. When a bin
 * first becomes nonzero, BinsFilled is raised and the bin's group of 50 is flagged in BufferGroup.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
	internal class PatternBinner
	{
		/// <summary>
		/// _factor is the bin width for linear spacing or the width ratio for exponential spacing.
		/// The Mult fields hold reciprocals, so the loops multiply instead of divide.
		/// </summary>
		private double _factor;
		private double _factorMult;
		private double _logFactor;
		private double _logFactorMult;
		private double _lowMassLimit;
		private double _lowMassMult;
		private long _flaggedDataLength;
		private ProfileBuffer _flaggedDataBuffer;

		/// <summary>
		/// These are the intensity and mass arrays of _flaggedDataBuffer, assigned together in
		/// CreateOutputBins.
		/// </summary>
		private double[] _binMasses;
		private double[] _binAbundances;

		public bool ExponentialScan { get; set; }

		public int BinDivisions { private get; set; }

		public int BinsFilled { get; private set; }

		public FlaggedDataBuffer Bins { get; private set; }

		/// <summary>
		/// More than one division splits each profile step into BinDivisions bins.
		/// </summary>
		private bool AccurateBinning => BinDivisions > 1;

		public void BinData(SimulationResult[] pattern, long patternPoints)
		{
			if (ExponentialScan)
			{
				AddExponentialScanData(pattern, patternPoints);
			}
			else
			{
				AddLinearScanData(pattern, patternPoints);
			}
		}

		/// <summary>
		/// With low mass 100 and bin width 0.01, mass 100.257 lands in bin 25. Points below the low
		/// mass or past the last bin are skipped.
		/// </summary>
		private void AddLinearScanData(SimulationResult[] pattern, long patternPoints)
		{
			var newBins = 0;
			var binMasses = _binMasses;
			var binAbundances = _binAbundances;
			var bufferGroup = Bins.BufferGroup;

			var flaggedDataLength = _flaggedDataLength;

			for (var index = 0; index < patternPoints; ++index)
			{
				var mass = pattern[index].Mass;
				var abundance = pattern[index].Abundance;
				var binIndex = (int)((mass - _lowMassLimit) * _factorMult);
				if (binIndex < 0 || binIndex >= flaggedDataLength)
				{
					continue;
				}

				// A bin with zero abundance counts as empty, so it is initialized rather than
				// added to, and counted once.
				if (_binAbundances[binIndex] != 0.0)
				{
					binAbundances[binIndex] += abundance;
					binMasses[binIndex] += mass * abundance;
				}
				else
				{
					++newBins;
					bufferGroup[binIndex / 50] = true;
					binAbundances[binIndex] = abundance;
					binMasses[binIndex] = mass * abundance;
				}
			}

			BinsFilled += newBins;
		}

		private void AddExponentialScanData(SimulationResult[] pattern, long patternPoints)
		{
			var flaggedDataLength = _flaggedDataLength;
			var lowMassMult = _lowMassMult;
			var logFactorMult = _logFactorMult;
			var newBins = 0;
			var bufferGroup = Bins.BufferGroup;
			var binMasses = _binMasses;
			var binAbundances = _binAbundances;

			for (var index = 0; index < patternPoints; ++index)
			{
				var mass = pattern[index].Mass;
				// Exponential bins: index = ln(mass / low mass) / ln(factor), so each bin is a
				// constant ratio wide. Masses below the low limit give a negative index and are
				// skipped.
				var binIndex = (int)(Math.Log(mass * lowMassMult) * logFactorMult);
				if (binIndex < 0 || binIndex >= flaggedDataLength)
				{
					continue;
				}

				double currentAbundance;
				double aAbundance;
				if ((currentAbundance = binAbundances[binIndex]) != 0.0)
				{
					binAbundances[binIndex] = currentAbundance + (aAbundance = pattern[index].Abundance);
					binMasses[binIndex] += mass * aAbundance;
				}
				else
				{
					bufferGroup[binIndex / 50] = true;
					binAbundances[binIndex] = aAbundance = pattern[index].Abundance;
					binMasses[binIndex] = mass * aAbundance;
					newBins++;
				}
			}

			BinsFilled += newBins;
		}

		/// <summary>
		/// Adds one element's isotopes, shifted by massToDate and scaled by probabilitySpace,
		/// working from the last isotope backward. If the first isotope's abundance exceeds
		/// elementAbundanceLimit, all isotopes are added and the result is false. Otherwise only
		/// trailing isotopes above the limit are added, and the result is true only when none was
		/// above it. An out-of-buffer bin index raises IndexOutOfRangeException, which ends the
		/// loop and returns false with the bins added so far counted; other exceptions propagate.
		/// </summary>
		public bool AddIsotopesLinear(ElementList current, double probabilitySpace, double massToDate,
			double elementAbundanceLimit)
		{
			var abundances = current._abundances;
			var masses = current._masses;
			var isotopeIndex = current._tableElementsAllocated - 1;
			var data = _flaggedDataBuffer;
			var massArray = data.MassArray;
			var intensityArray = data.IntensityArray;
			var bufferGroup = Bins.BufferGroup;
			var lowMassLimit = _lowMassLimit;
			var factorMult = _factorMult;

			var newBins = 0;

			try
			{
				if (abundances[0] > elementAbundanceLimit)
				{
					while (isotopeIndex >= 0)
					{
						var abundance = abundances[isotopeIndex] * probabilitySpace;
						var mass = massToDate + masses[isotopeIndex--];
						var binIndex = (int)((mass - lowMassLimit) * factorMult);
						// _binAbundances is the same array as intensityArray, so this tests
						// whether the bin is already filled.
						if (_binAbundances[binIndex] != 0.0)
						{
							massArray[binIndex] += mass * abundance;
							intensityArray[binIndex] += abundance;
						}
						else
						{
							massArray[binIndex] = mass * abundance;
							intensityArray[binIndex] = abundance;
							bufferGroup[binIndex / 50] = true;
							++newBins;
						}
					}
				}
				else
				{
					double abundance;
					while ((abundance = abundances[isotopeIndex]) > elementAbundanceLimit)
					{
						var mass = massToDate + masses[isotopeIndex--];
						var newBinIndex = (int)((mass - lowMassLimit) * factorMult);
						double currentAbundance;
						if ((currentAbundance = intensityArray[newBinIndex]) != 0.0)
						{
							// The scaled value is stored back into abundance here, so the
							// intensity update below adds the scaled amount.
							massArray[newBinIndex] += mass * (abundance *= probabilitySpace);
							intensityArray[newBinIndex] = currentAbundance + abundance;
						}
						else
						{
							massArray[newBinIndex] = mass * (abundance *= probabilitySpace);
							intensityArray[newBinIndex] = abundance;
							bufferGroup[newBinIndex / 50] = true;
							++newBins;
						}
					}

					BinsFilled += newBins;
					return isotopeIndex == current._tableElementsAllocated - 1;
				}
			}
			catch (Exception ex)
			{
				if (!(ex is IndexOutOfRangeException))
				{
					throw;
				}
			}

			BinsFilled += newBins;
			return false;
		}

		/// <summary>
		/// Works like AddIsotopesLinear but with exponential bins, and has the same branches and
		/// results. BinsFilled is raised for each new bin at once, so an out-of-range index that
		/// ends the loop keeps the counts already made.
		/// </summary>
		public bool AddIsotopesExponential(ElementList current, double probabilitySpace, double massToDate,
			double elementAbundanceLimit)
		{
			var abundances = current._abundances;
			var masses = current._masses;
			var isotopeIndex = current._tableElementsAllocated - 1;
			var lowMassMult = _lowMassMult;
			var logFactorMult = _logFactorMult;

			try
			{
				if (abundances[0] > elementAbundanceLimit)
				{
					while (isotopeIndex >= 0)
					{
						var abundance = abundances[isotopeIndex] * probabilitySpace;
						var mass = massToDate + masses[isotopeIndex--];
						var binIndex = (int)(Math.Log(mass * lowMassMult) * logFactorMult);
						if (_binAbundances[binIndex] != 0.0)
						{
							_binMasses[binIndex] += mass * abundance;
							_binAbundances[binIndex] += abundance;
						}
						else
						{
							_binMasses[binIndex] = mass * abundance;
							_binAbundances[binIndex] = abundance;
							Bins.BufferGroup[binIndex / 50] = true;
							++BinsFilled;
						}
					}
				}
				else
				{
					double abundance;
					while ((abundance = abundances[isotopeIndex]) > elementAbundanceLimit)
					{
						var scaledAbundance = probabilitySpace * abundance;
						var mass = massToDate + masses[isotopeIndex--];
						var binIndex = (int)(Math.Log(mass * lowMassMult) * logFactorMult);
						if (_binAbundances[binIndex] != 0.0)
						{
							_binMasses[binIndex] += mass * scaledAbundance;
							_binAbundances[binIndex] += scaledAbundance;
						}
						else
						{
							_binMasses[binIndex] = mass * scaledAbundance;
							_binAbundances[binIndex] = scaledAbundance;
							Bins.BufferGroup[binIndex / 50] = true;
							++BinsFilled;
						}
					}

					return isotopeIndex == current._tableElementsAllocated - 1;
				}
			}
			catch (Exception ex)
			{
				if (!(ex is IndexOutOfRangeException))
				{
					throw;
				}
			}

			return false;
		}

		/// <summary>
		/// With BinDivisions 4 and 1000 profile points, the buffer holds 4000 bins.
		/// </summary>
		internal void CreateOutputBins(int pointsInProfScan, bool useBufferPooling = false)
		{
			var num = AccurateBinning ? pointsInProfScan * BinDivisions : pointsInProfScan;
			Bins = new FlaggedDataBuffer(num, useBufferPooling);
			_flaggedDataLength = num;
			_flaggedDataBuffer = Bins.Buffer;
			_binAbundances = _flaggedDataBuffer.IntensityArray;
			_binMasses = _flaggedDataBuffer.MassArray;
		}

		/// <summary>
		/// With accurate binning, divides a linear width by BinDivisions, so 0.01 with 4 divisions
		/// gives 0.0025, or takes the BinDivisions-th root of an exponential ratio. Resets
		/// BinsFilled but not the bin arrays.
		/// </summary>
		public void Initialize(double factor, double profileLowMass)
		{
			_factor = factor;
			BinsFilled = 0;
			_lowMassLimit = profileLowMass;
			_lowMassMult = 1.0 / _lowMassLimit;
			if (AccurateBinning)
			{
				if (ExponentialScan)
				{
					_factor = Math.Exp(Math.Log(factor) / BinDivisions);
				}
				else
				{
					_factor = factor / BinDivisions;
				}
			}

			_logFactor = Math.Log(_factor);
			_factorMult = 1.0 / _factor;
			_logFactorMult = 1.0 / _logFactor;
		}
	}
}
