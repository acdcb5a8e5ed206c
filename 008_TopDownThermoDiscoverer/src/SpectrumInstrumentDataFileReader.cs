/*
 * Serves in-memory mass spectra, keyed by scan number, through IInstrumentDataFileReader.
 * AddSpectra fills the concurrent dictionary and widens the first and last scan range. The Get
 * methods look up a scan and turn it into scan info, profile arrays, a centroid wrapper or the raw
 * MassSpectrum. Looking up a missing scan throws ArgumentException, except in GetScanInfo, which
 * returns null. Several interface members throw NotSupportedException, Close and Dispose do
 * nothing, and RemoveSpectra empties the dictionary without resetting the scan range.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using TopDown.BasicSearch;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
	/// <summary>
	/// IInstrumentDataFileReader implementation over mass spectra held in memory.
	/// </summary>
	public class SpectrumInstrumentDataFileReader : IInstrumentDataFileReader
	{
		#region Private Members
		/// <summary>
		/// Keyed by the single scan number in each spectrum's header; the concurrent type lets adds
		/// and lookups happen from more than one thread.
		/// </summary>
		private readonly ConcurrentDictionary<int, MassSpectrum> _massSpectra;
		private DataFile _dataFile;
		private readonly string _filePath;
        /// <summary>
        /// Caches the value that GetIsolationWindowWidth returns after its first call.
        /// </summary>
        private double? _isolationWindow;
        #endregion

        #region Public Members
        public MassSpectrumCollection MassSpectraCollection { get; set; }

        #endregion

        public int FirstScanNumber { get { return _firstScanNumber; } }
        /// <summary>
        /// The extremes act as sentinels, so the first added scan sets both bounds. Before any add,
        /// FirstScanNumber is int.MaxValue and LastScanNumber is int.MinValue.
        /// </summary>
        int _lastScanNumber = int.MinValue;
        int _firstScanNumber = int.MaxValue;

        public int LastScanNumber { get { return _lastScanNumber; } }

        public string FilePath { get { return _filePath; } }

        public DateTime DateAcquired { get { throw new NotSupportedException(); } }

        #region Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        public SpectrumInstrumentDataFileReader()
        {
            _massSpectra = new ConcurrentDictionary<int, MassSpectrum>();
        }
        #endregion
        
        public void AddSpectrum(IEnumerable<MassSpectrum> massSpectraCollection)
        {
        }

	    /// <summary>
	    /// The index is treated as a scan number, the same key AddSpectra stores under.
	    /// </summary>
	    public IScanInfo GetScanInfo(int index)
		{
            if (!_massSpectra.ContainsKey(index))
                return null;

            var spectrum = _massSpectra[index];

            // Only the first scan number and the first retention time in the header are used.
            var scanInfo = new ScanInfo(spectrum.Header.ScanNumbers.First(), spectrum.Header.RetentionTimes.First());
            // The analyzer is matched by its enum name as text; any other analyzer becomes
            // Unknown.
            if (spectrum.ScanEvent.MassAnalyzer.ToString() == "FourierTransform")
                scanInfo.DetectionType = InstrumentData.DetectionType.FourierTransform;
            else if (spectrum.ScanEvent.MassAnalyzer.ToString() == "TimeOfFlight")
                scanInfo.DetectionType = InstrumentData.DetectionType.TimeOfFlight;
            else if (spectrum.ScanEvent.MassAnalyzer.ToString() == "IonTrap")
                scanInfo.DetectionType = InstrumentData.DetectionType.IonTrap;
            else
                scanInfo.DetectionType = InstrumentData.DetectionType.Unknown;

            // Every MS order other than Ms is reported as level 2, including orders beyond MS2.
            if (spectrum.ScanEvent.MSOrder == MSOrderType.Ms)
                scanInfo.Level = 1;
            else
                scanInfo.Level = 2;

            scanInfo.Precursors = new List<IScanPrecursor>();
            // Level-1 scans keep an empty precursor list rather than null.
            if (scanInfo.Level != 1)
            {
                // The fragmentation method is the text of the activation types, and the precursor
                // m/z is the scan event's isolation mass.
                var scanPrecursor = new ScanPrecursor {
                        ScanNumber = 1, //hack: hardcode ms1 scan for ms2 
                        FragmentationMethodId = spectrum.ScanEvent.ActivationTypes.ToString(),
                        Mz = spectrum.ScanEvent.IsolationMass
                };
                scanInfo.Precursors.Add(scanPrecursor);
            }

            // The m/z range comes from the header's low and high positions, not from the peaks
            // themselves.
            scanInfo.StartMz = spectrum.Header.LowPosition;
            scanInfo.EndMz = spectrum.Header.HighPosition;
			
			return scanInfo;
		}

        /// <summary>
        /// Copies the profile points into two new arrays, so changing the result does not touch the
        /// stored spectrum's point list.
        /// </summary>
        public IProfileSpectrum GetProfileScanData(int scanNumber)
        {
            if (!_massSpectra.ContainsKey(scanNumber)) 
                throw new ArgumentException("Couldn't find scan", "scanNumber");
            MassSpectrum ms = _massSpectra[scanNumber];
            double[] mz = new double[ms.ProfilePoints.Count];
            double[] intensity = new double[ms.ProfilePoints.Count];
            for (int i = 0; i < ms.ProfilePoints.Count; i++)
            {
                mz[i] = ms.ProfilePoints[i].Position;
                intensity[i] = ms.ProfilePoints[i].Intensity;
            }

            return new ProfileSpectrum(mz, intensity);
        }

        /// <summary>
        /// Lets the wrapper's LoadData build the arrays from the spectrum's centroids.
        /// </summary>
        public ICentroidSpectrum GetCentroidScanDataNew(int scanNumber)
        {
            if (!_massSpectra.ContainsKey(scanNumber)) 
                throw new ArgumentException("Couldn't find scan", "scanNumber");

            return new CentroidSpectrumWrapper(_massSpectra[scanNumber]);
        }

        /// <summary>
        /// Builds the same arrays as the wrapper's LoadData, with baseline 0 and noise as intensity
        /// divided by signal-to-noise. It then passes them in together with the spectrum, so both
        /// centroid getters yield equal data.
        /// </summary>
        public ICentroidSpectrum GetCentroidScanData(int scanNumber)
		{
            if (!_massSpectra.ContainsKey(scanNumber)) 
                throw new ArgumentException("Couldn't find scan", "scanNumber");

            var spectrum = _massSpectra[scanNumber];
            var centroids = spectrum.PeakCentroids; 
            double[] mz = new double[centroids.Count];
            double[] intensity = new double[centroids.Count];
            double[] baseline = new double[centroids.Count];
            double[] resolution = new double[centroids.Count];
            double[] noise = new double[centroids.Count];

            for (int i = 0; i < centroids.Count; i++)
            {
                mz[i] = centroids[i].Position;
                intensity[i] = centroids[i].Intensity;
                baseline[i] = 0;
                resolution[i] = centroids[i].Resolution;
                noise[i] =  centroids[i].Intensity / centroids[i].SignalToNoise;
            }

            return new CentroidSpectrumWrapper(mz, intensity, baseline, resolution, noise, spectrum);
        }

        /// <summary>
        /// Nothing sets the width from data, so the result is always 5; the first call stores it
        /// and later calls return the cached value.
        /// </summary>
        public double GetIsolationWindowWidth()
        {
            if (_isolationWindow.HasValue) return _isolationWindow.Value;

            double isolationWindowWidth = 5;
            _isolationWindow = isolationWindowWidth;
            return isolationWindowWidth;
        }

        /// <summary>
        /// Method to get an entire spectrum
        /// </summary>
        /// <param name="scanNumber">The scan number</param>
        /// <returns>Returns the MassSpectrum instance</returns>
        public MassSpectrum GetSpectrum(int scanNumber)
        {
            // Returns the stored instance itself, so changes made by the caller are seen by every
            // later lookup.
            if (!_massSpectra.ContainsKey(scanNumber)) throw new ArgumentException("Couldn't find scan", "scanNumber");

            return _massSpectra[scanNumber];
        }

        public ICollection<Target> GetPrecursorGroups(int startScan, int endScan, double tolerance, double retentionTimeToleranceInMin)
        {
            throw new NotSupportedException();
        }

        public ICollection<Target> GetPrecursorGroupsNozzleSkimmer(int startScan, int endScan, double timeSpanInMin, double overlapPercentage)
        {
            throw new NotSupportedException();
        }

        public void Close()
        {
        }

        /// <summary>
        /// Single() throws InvalidOperationException when a header holds no scan number or more
        /// than one. On a duplicate scan number, the spectrum added first is kept and later ones
        /// are ignored. For example, adding scans 12, 7 and 30 gives FirstScanNumber 7 and
        /// LastScanNumber 30.
        /// </summary>
        public void AddSpectra(IEnumerable<MassSpectrum> massSpectraCollection)
        {
            foreach (MassSpectrum massSpectrum in massSpectraCollection)
            {
                int scanNumber = massSpectrum.Header.ScanNumbers.Single();
                if (!_massSpectra.ContainsKey(scanNumber))
                    _massSpectra.TryAdd(scanNumber, massSpectrum);
                // The range is updated for duplicates too, which leaves it unchanged since that
                // scan number was already counted.
                _lastScanNumber = Math.Max(_lastScanNumber, scanNumber);
                _firstScanNumber = Math.Min(_firstScanNumber, scanNumber);

            }
        }

        /// <summary>
        /// The scan range is not reset, so after this the first and last scan numbers still
        /// describe the removed spectra, and later adds can only widen it.
        /// </summary>
        public void RemoveSpectra()
        {
            _massSpectra.Clear();
        }

        public InstrumentData.InstrumentDataType DetectInstrumentDataMethod()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The index is matched against scan numbers, as in GetScanInfo.
        /// </summary>
        public bool ContainsScan(int index)
        {
            return _massSpectra.ContainsKey(index);
        }

        public void Dispose()
        {
            
        }
    }
}
