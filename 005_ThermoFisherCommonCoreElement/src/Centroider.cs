/*
 * Finds peaks in a uniformly sampled profile, held as parallel mass and abundance arrays, and
 * reports each one as a CentroidResult. SetProfile stores the arrays, the sample spacing and the
 * merge and width limits, and FindPeaks then runs the method chosen by Algorithm. The Orbitrap and
 * MAT paths walk the arrays by index, marking rise, apex and valley, then compute mass, intensity
 * and resolution at the chosen height for each span. The TSQ and GCQ paths pull samples through a
 * shared cursor (_profileIndex, _profileCount, _profilePosition) with FindPeakEnd or
 * FindPeakEndGcq, turn area-weighted sample positions into masses, and merge neighbours closer
 * than the merge threshold. A run uses up that cursor, so repeating TSQ or GCQ on the same profile
 * finds nothing until the public SetProfile resets it.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// This calculates centroids from a profile in which the ions are represented
    /// as contiguous values. Unlike a mass list, where each ion is represented as
    /// a m/z and an intensity value.
    /// </summary>
    /// <remarks>
    /// This object calculates centroids from a profile in which the ions are represented
    /// as contiguous values. Unlike a mass list, where each ion is represented as
    /// a m/z and an intensity value. This will accept an array of values where each succesive
    /// item in the array represents the same m/z differential. This assumes all the data is uniformly
    /// sampled.
    /// </remarks>
    [System.Serializable]
    public class Centroider
    {
        #region Properties
        /// <summary>
        /// Gets or sets centroiding algorithm
        /// </summary>
        public CentroidAlgorithm Algorithm
        {
            get
            {
                return _algorithm;
            }

            set
            {
                _algorithm = value;
            }
        }

        /// <summary>
        /// Gets or sets the area threshold below which a peak should be ignored.
        /// </summary>
        public double MinArea { get; set; }

        /// <summary>
        /// Gets or sets the relative height at which peak widths are measured
        /// </summary>
        public double ResolutionHeight
        {
            // ResolutionHeight is a fraction of the apex abundance. CalcMassMat and
            // CalculateOrbitrapPeakParameters multiply it by the apex to get the level at which
            // peak edges are interpolated, so the default 0.5 measures the width at half maximum.
            get
            {
                return _resolutionHeight;
            }

            set
            {
                _resolutionHeight = value;
            }
        }


        /// <summary>
        /// Gets or sets whether to smooth the data or not
        /// </summary>
        public bool Smooth { get; set; }

        /// <summary>
        /// Gets or sets number of points in smooth
        /// </summary>
        public int SmoothPoints {get; set;}

        /// <summary>
        /// Gets or sets the number of smooth iterations to do
        /// </summary>
        public int SmoothTimes {get; set;}

        /// <summary>
        /// Gets or sets the threshold below which a sample is not considered to be part of the peak
        /// </summary>
        public double Threshold {get; set;}



        #endregion Properties

        #region Non-Public Members

        /// <summary>
        /// _algorithm selects the branch in FindPeaks. Initialize sets it to TSQ, and any value
        /// other than Orbitrap, MAT or TSQ runs the GCQ path.
        /// </summary>
        private CentroidAlgorithm _algorithm;
        /// <summary>
        /// _amuPerSample is the mass step between the first two samples, used to turn the merge
        /// width into samples. It stays at the default 0.1 when a profile has fewer than two
        /// points.
        /// </summary>
        private double _amuPerSample;
            /// <summary>
            /// _inputAbundances and _inputMasses are parallel arrays indexed by sample. The public
            /// SetProfile fills new arrays from the SimulationResult data, while the array overload
            /// stores the caller's arrays themselves.
            /// </summary>
            private double[] _inputAbundances;
        private double[] _inputMasses;
        /// <summary>
        /// _massFinder is replaced on every FindPeaks call; when it is null the Orbitrap path uses
        /// a three-point parabola instead.
        /// </summary>
        private IMeasureCentroid _massFinder;
        /// <summary>
        /// _maxWidth (30 × merge width) caps the sample count of a TSQ or GCQ peak. _mergeWidth (3
        /// × merge width, in hundredths of an amu) becomes the merge threshold in FindPeaks.
        /// </summary>
        private double _maxWidth;
        private double _mergeWidth;
        /// <summary>
        /// _minimumFragmentWidth is compared with an integer width, so the default 1.1 lets the
        /// fragment test fire on any peak of two or more samples.
        /// </summary>
        private double _minimumFragmentWidth;
        /// <summary>
        /// _outputPoints is the profile length given to SetProfile. RecordPeak drops peaks whose
        /// interpolation would need a sample at or past it.
        /// </summary>
        private int _outputPoints;
        /// <summary>
        /// _peak1 holds the pending peak and _peak2 the newly found one in the TSQ and GCQ loops.
        /// _tempPeak is only the swap slot used when _peak2 becomes the pending peak.
        /// </summary>
        private PeakInfo _peak1;
        private PeakInfo _peak2;
        /// <summary>
        /// _profileCount is the number of unread samples and _profileIndex the index of the next
        /// one. GetNextSample advances both, and UpdatePeakInfo and FindPeakEndGcq move them back
        /// or forward to re-read or skip samples.
        /// </summary>
        private uint _profileCount;
        private int _profileIndex;
        /// <summary>
        /// _profilePosition is the cursor as a double. After each peak search it grows by the net
        /// number of samples consumed, and CalculateCentroid measures peak time from it.
        /// </summary>
        private double _profilePosition;
        /// <summary>
        /// _rawSample holds the value read by the last GetNextSample, or 0 once the data have run
        /// out.
        /// </summary>
        private double _rawSample;
        private double _resolutionHeight;
        private PeakInfo _tempPeak;

        /// <summary>
        /// PeakInfo accumulates one TSQ or GCQ peak while its samples are read. Area is the sum of
        /// abundances, and Moment is the sum of the running Area after each sample, which makes
        /// Moment/Area the area-weighted distance back from one past the peak's last sample. Time
        /// is the centroid in sample units, and Flag uses the FragmentedMask (1) and MergedMask (2)
        /// bits.
        /// </summary>
        [System.Serializable]
        private struct PeakInfo
        {
            public double Area;
            public double Moment;
            public byte Flag;
            public uint PeakWidth;
            public double Time;
        }

        #endregion Non-Public Members

        #region Constructors
        /// <summary>
        /// Constructs a centroiding object
        /// </summary>
        public Centroider()
		{
			Initialize();
		}

        /// <summary>
        /// Constructs a centroiding object and tells the object the how the input data is formed
        /// </summary>
        /// <param name="profileData"></param>
        /// <param name="numberOfPoints"></param>
        /// <param name="mergeWidth"></param>
        public Centroider(SimulationResult[] profileData, int numberOfPoints, double mergeWidth)
		{
			// Initialize runs first so the defaults are in place before SetProfile overwrites the
			// merge, width and profile fields. The boolean SetProfile returns is discarded, so a
			// profile of fewer than two points keeps the default 0.1 amu per sample.
			Initialize();

            // Set the profile information
            SetProfile(profileData, numberOfPoints, mergeWidth);
		}

        /// <summary>
        /// Construct a centroider object
        /// </summary>
        /// <param name="masses"></param>
        /// <param name="abundances"></param>
        /// <param name="numberOfPoints"></param>
        /// <param name="mergeWidth"></param>
        public Centroider(double[] masses, double[] abundances, int numberOfPoints, double mergeWidth = 10)
        {
            // The default merge width of 10 gives a merge span of 30 hundredths of an amu and a
            // cap of 300 samples on TSQ and GCQ peak width.
            Initialize();

            // Set the profile information
            SetProfile(masses, abundances, numberOfPoints, mergeWidth);
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Smooths the data for processing
        /// </summary>
        /// <param name="abundances"></param>
        /// <param name="length"></param>
        /// <param name="points"></param>
        /// <param name="times"></param>
        public static void SmoothData(double[] abundances, int length, int points, int times)
        {
            // Replaces each of the first length values, in place, with the mean of a window of
            // points values centred on it, and repeats this times times. Positions beyond either
            // end are filled with copies of the first or last value. A null array returns with no
            // change.
            if (abundances == null)
            {
                return;
            }

            // An even window is widened by one so that it has a centre sample; 4 becomes 5.
            if ((points & 1) == 0)
            {
                points += 1;
            }

            // A window below 3 points leaves the data untouched, as does a window wider than half
            // of a profile of three or fewer values.
            if (points < 3 || (points > (length / 2) && length <= 3))
            {
                return;
            }

            // abundTemp collects one pass's output, so every average in the pass reads only values
            // from before that pass.
            var abundTemp = new double[length];
            // offset is the half-width of the window: 2 for a 5-point window.
            var offset = points / 2;

            for (var ii = 0; ii < times; ii++)
            {
                // first is a running window sum. It starts as the window centred one step before
                // sample 0, with the first value filling the offset + 1 positions before sample 0,
                // so each step only subtracts the value leaving and adds the value entering.
                double first = 0;
                var abundTime = 0.0;
                for (var jj = 0; jj < offset; jj++)
                {
                    first += abundances[jj];
                }

                abundTime = abundances[0];
                first += abundTime * (points - offset);

                // first1 is the index leaving the window. While it is negative it names a padded
                // position, so the first value is subtracted instead.
                var first1 = -offset - 1;

                for (var ji = 0; ji < length; ji++)
                {
                    if (first1 < 0)
                    {
                        first -= abundTime;
                    }
                    else
                    {
                        first -= abundances[first1];
                    }

                    // last is the index entering the window; past the end, the final value is used
                    // instead.
                    var last = ji + offset;
                    if (last >= length)
                    {
                        first += abundances[length - 1];
                    }
                    else
                    {
                        first += abundances[last];
                    }

                    // Example with points 3 and data 3, 6, 9: the windows are (3,3,6), (3,6,9) and
                    // (6,9,9), giving 4, 6 and 8.
                    abundTemp[ji] = first / points;
                    first1++;
                }

                // Copying back makes the next pass smooth this pass's result and leaves the
                // smoothed values in the caller's array.
                for (var ki = 0; ki < length; ki++)
                {
                    abundances[ki] = abundTemp[ki];
                }
            }
        }

        /// <summary>
        /// Smooths the data based on the parameters
        /// </summary>
        /// <param name="profileData"></param>
        /// <param name="points"></param>
        /// <param name="times"></param>
        public static void SmoothData(SimulationResult[] profileData, int points, int times)
        {
            // This overload copies the abundances out, smooths them with the array overload over
            // the full length, and writes them back into the same elements. Null input throws,
            // unlike the array overload.
            if (profileData == null)
            {
                throw new System.ArgumentNullException("profileData");
            }

            var length = profileData.Length;

            var abundances = new double[length];
            for (var i = 0; i < length; i++)
            {
                abundances[i] = profileData[i].Abundance;
            }

            SmoothData(abundances, abundances.Length, points, times);

            for (var i = 0; i < length; i++)
            {
                profileData[i].Abundance = abundances[i];
            }
        }

        /// <summary>
        /// Find the peaks in the indicated data set.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult> FindPeaks(IMeasureCentroid massMeasure = null)
        {
            // Stores the mass finder, converts the merge width into a threshold in samples, and
            // runs the selected algorithm. The Orbitrap and MAT paths fill the list themselves and
            // ignore the threshold.
            var results = new List<CentroidResult>(100);

            // The finder is used only by the Orbitrap path; passing null there selects the
            // parabola fit.
            _massFinder = massMeasure;

            // Get the filter time width (merge width is in 100ths of an amu) (rounded down)
            var mergeThreshold = _mergeWidth;

            // Convert to amu in Drift Space
            mergeThreshold /= 100;

            // Convert to samples
            mergeThreshold /= _amuPerSample;

            // Example: a merge width of 10 gives _mergeWidth 30, which is 0.3 amu and, at 0.1 amu
            // per sample, a threshold of 3 samples. TSQ and GCQ merge peaks whose centroids are at
            // most that far apart.
            if (_algorithm == CentroidAlgorithm.Orbitrap)
            {
                CalculateCentroidOrbitrap(results);
            }
            else if (_algorithm == CentroidAlgorithm.MAT)
            {
                CalculateCentroidMat(results);
            }
            else if (_algorithm == CentroidAlgorithm.TSQ)
            {
                // TSQ and GCQ read through the shared sample cursor rather than by index. After
                // one run the cursor is at the end, so another run returns an empty list until the
                // public SetProfile resets it.
                results = CalculateCentroidTsq(results, mergeThreshold);    
            }
            else
            {
                results = CalculateCentroidGcq(results, mergeThreshold);
            }

			return new System.Collections.ObjectModel.ReadOnlyCollection<CentroidResult>(results);
        }

        /// <summary>
        /// Set the profile to the data array
        /// </summary>
        /// <param name="profileData"></param>
        /// <param name="numberOfPoints"></param>
        /// <param name="mergeWidth"></param>
        public bool SetProfile(SimulationResult[] profileData, int numberOfPoints, double mergeWidth)
        {
            // Sanity checks
            if (profileData == null)
            {
                throw new System.ArgumentNullException("profileData");
            }

            // Process the input data
            _mergeWidth = 3 * mergeWidth;
            _maxWidth = 30 * mergeWidth;
            _outputPoints = numberOfPoints;
            // A safe but wasteful technique
            // Could be avoided by good index manipulation
            _inputAbundances = new double[numberOfPoints];
            // Only the first numberOfPoints elements are copied, so numberOfPoints may not exceed
            // profileData.Length.
            _inputMasses = new double[numberOfPoints];
            for (var ii = 0; ii < numberOfPoints; ii++)
            {
                _inputAbundances[ii] = profileData[ii].Abundance;
                _inputMasses[ii] = profileData[ii].Mass;
            }

            // Initialize loop parameters
            _profileCount = (uint)numberOfPoints;
            // Resetting the cursor and position here lets TSQ or GCQ run over the newly stored
            // profile.
            _profileIndex = 0;
            _profilePosition = 0;

            // The spacing is taken from the first two samples and assumed to hold across the whole
            // profile. With fewer than two points the previous spacing is kept and false is
            // returned.
            if (numberOfPoints >= 2)
            {
                // Assume masses are continuous
                _amuPerSample = ((double)(profileData[1].Mass)) - ((double)(profileData[0].Mass));
                return true;
            }

            return false;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Stays pending (returns true) while the sample is at or above measureAt. At the first
        /// sample below it, massAtRight is linearly interpolated between the previous and current
        /// samples. Example: previous 80 at 100.0, current 20 at 100.1 and measureAt 50 give 100.0
        /// + (30/60) × 0.1 = 100.05. Equal abundances skip the division and leave massAtRight at
        /// the previous mass.
        /// </summary>
        private static bool GetResolutionDownPending(double previousMass, double abundance, double measureAt, double previousAbundance, double mass, ref double massAtRight)
        {
            // Resolution down is pending
            if (abundance >= measureAt)
            {
                return true;
            }

            // Stop resolution downs
            massAtRight = previousMass;
            if (abundance != previousAbundance)
            {
                massAtRight += ((previousAbundance - measureAt) / (previousAbundance - abundance)) * (mass - previousMass);
            }

            return false;
        }

        /// <summary>
        /// Sums abundances from start to end inclusive. It reads _inputAbundances, the unsmoothed
        /// data, even when MAT found the peak on a smoothed copy.
        /// </summary>
        private double CalcIntensityMat(int start, int end)
        {
            var index = start;
            var intensity = 0.0;

            while (index <= end)
            {
                intensity += _inputAbundances[index++];
            }

            return intensity;
        }

        /// <summary>
        /// Returns zeros when the apex is the first or last sample, because the fit needs a
        /// neighbour on each side. Otherwise it uses the mass finder or a parabola through the apex
        /// and its two neighbours.
        /// </summary>
        private void CalcMassIntensityOrbitrap(int indexApex, out double centroidMass, out double centroidIntensity)
        {
            centroidMass = centroidIntensity = 0;

            if (indexApex == 0 || indexApex + 1 >= _inputAbundances.Length)
            {
                return;
            }

            // do a quadratic fit? get the centroid separately?
            if (_massFinder != null)
            {
                var peak = _massFinder.MeasureCentroid(indexApex, _inputMasses, _inputAbundances);
                centroidMass = peak.Mass;
                centroidIntensity = peak.Intensity;
            }
            else
            {
                var y1 = _inputAbundances[indexApex - 1];
                var y2 = _inputAbundances[indexApex];
                var y3 = _inputAbundances[indexApex + 1];

                var m2 = _inputMasses[indexApex];
                var dm = _inputMasses[indexApex] - _inputMasses[indexApex - 1];

                // The vertex of the parabola lies deltaM sample steps from the apex, where slope
                // is the apex height above the mean of its neighbours; the step size is the
                // spacing to the left neighbour. Example: abundances 40, 100, 80 give slope 40,
                // deltaM 0.25 and intensity 100 + 40 × 0.0625 = 102.5.
                var slope = y2 - 0.5 * (y3 + y1);

                var deltaM = 0.25 * (y3 - y1) / slope;
                centroidMass = m2 + deltaM * dm;
                centroidIntensity = y2 + slope * deltaM * deltaM;
            }
        }

        /// <summary>
        /// Returns the abundance-weighted mean mass over start..end. Through CalculateResolution it
        /// also returns the resolution measured at _resolutionHeight times the apex abundance. As
        /// the loop walks the span, GetResolutionUpPending and GetResolutionDownPending find where
        /// the profile crosses that level on each side, each interpolating between the previous and
        /// current sample.
        /// </summary>
        private void CalcMassMat(int start, int index, int end, out double centroidMass, out double resolution)
        {       
            // This algorithm mimics that used by TSQ. It is described in TSQ centroiding document from TSQ group.
            var momentSum = 0.0;
            var area = 0.0;

            // Find intensity at the input resolution
            var apex = _inputAbundances[index];
            var apexMass = _inputMasses[index];
            // Example: with the default 0.5 and an apex of 200, the edges are measured where the
            // profile crosses 100.
            var intensityAtResolution = _resolutionHeight * apex;

            // Find mass at the input resolution
            var resolutionUpPending = true;
            var resolutionDownPending = true;

            // Calculate the centroid mass by dividing the moment by the area
            var previousAbundance = 0.0;
            // Before the loop, moment holds the start sample's mass and previousMass holds its
            // abundance. Because previousAbundance is 0, the first interpolation runs from a point
            // of zero abundance at moment.
            var moment = _inputMasses[start];
            var previousMass = _inputAbundances[start];
            // When the apex lies to the right of start and is higher, moment moves left to where a
            // line from the apex through the start sample reaches zero. Example: an apex of 100 at
            // 100.2 and a start of 50 at 100.1 give ratio 1 and moment 100.0.
            if (index > start && apex > previousMass)
            {
                var previousRatio = previousMass / (apex - previousMass);
                moment -= (apexMass - moment) * previousRatio;
            }

            var massAtLeft = 0.0;
            var massAtRight = 0.0;

            for (var ii = start; ii <= end; ii++)
            {
                var abundance = _inputAbundances[ii];
                var mass = _inputMasses[ii];

                // Find 50% points for calulating resolution
                if (resolutionUpPending)
                {
                    // The left crossing is searched for first, and only after it is found does the
                    // else branch look for the right one, so a single sample never sets both.
                    resolutionUpPending = GetResolutionUpPending(start, moment, ii, abundance, intensityAtResolution, previousAbundance, mass, ref massAtLeft);
                }
                else if (resolutionDownPending)
                {
                    resolutionDownPending = GetResolutionDownPending(moment, abundance, intensityAtResolution, previousAbundance, mass, ref massAtRight);
                }

                // momentSum and area build the weighted mean, and moment carries this sample's
                // mass into the next iteration for interpolation.
                momentSum += mass * abundance;
                area += abundance;
                moment = mass;
                previousAbundance = abundance;
            }

            // Example: abundances 10, 30, 10 at masses 100.0, 100.1, 100.2 give 5005 / 50 = 100.1.
            centroidMass = momentSum / area;
            // If the left crossing was never found, or the right crossing cannot be resolved, the
            // resolution is 0.
            resolution = CalculateResolution(index, end, centroidMass, _inputMasses, _inputAbundances, apex, apexMass, intensityAtResolution, resolutionUpPending, resolutionDownPending, massAtLeft, massAtRight);
        }

        /// <summary>
        /// Turns Moment/Area into a time on the sample axis. Example: two samples of 10 give Area
        /// 20 and Moment 30, so the centroid sits 1.5 samples before the position after the last
        /// sample, halfway between the two. A zero area puts the time at the cursor.
        /// </summary>
        private void CalculateCentroid(ref PeakInfo pp)
        {
            // Calculate the centroid time using the algorithm
            if (pp.Area != 0)
            {
                // The cursor has also read the sample after the peak's last one (the lookahead
                // that ended it), so the peak ends one sample before the cursor.
                pp.Time = _profilePosition - 1 - pp.Moment / pp.Area;
            }
            else
            {
                pp.Time = _profilePosition;
            }
        }

        /// <summary>
        /// Pairs each newly found peak with the pending one. Peaks whose centroid times are within
        /// mergeThreshold samples are folded together; otherwise the pending peak is recorded and
        /// the new one takes its place. When the search runs out, the last pending peak is
        /// recorded.
        /// </summary>
        private List<CentroidResult> CalculateCentroidGcq(List<CentroidResult> results, double mergeThreshold)
        {
            if (!FindPeakEndGcq(ref _peak1))
            {
                // No peaks found in the entire trace
                return results; // Processing is complete
            }

            // Calculate the centroid time
            CalculateCentroid(ref _peak1);

            while (FindPeakEndGcq(ref _peak2))
            {
                // Calculate the centroid time
                CalculateCentroid(ref _peak2);

                // The spacing is in samples because Time is in samples, matching the threshold
                // computed in FindPeaks.
                var peakSpacing = _peak2.Time - _peak1.Time;
                if (peakSpacing <= mergeThreshold)
                {
                    // Merge peaks

                    // Merge overloaded and fragmented flags
                    _peak1.Flag |= _peak2.Flag;

                    // Bit 2 is MergedMask, so every merged result reports a merge.
                    _peak1.Flag |= 2;

                    // Update the peak width
                    _peak1.PeakWidth += _peak2.PeakWidth;

                    // Correct the filtered time for peak 1 by weighted area of peak 2
                    var timeCorrection = peakSpacing;
                    // Example: peak 1 at 10.0 with area 300 and peak 2 at 12.0 with area 100, with
                    // threshold 3. The spacing of 2 merges them, and the time becomes 10.0 + 2 ×
                    // 100/400 = 10.5, the area-weighted mean, with area 400.
                    var sumArea = _peak1.Area + _peak2.Area;
                    // A zero total area leaves the correction at the full spacing, which moves
                    // peak 1 onto peak 2's time.
                    if (sumArea != 0)
                    {
                        timeCorrection *= _peak2.Area / sumArea;
                    }

                    _peak1.Time += timeCorrection;

                    // Merge peak 2 into peak 1
                    _peak1.Area += _peak2.Area;
                }
                else
                {
                    // Consider the 2 peaks to be distinct

                    // Store peak 1
                    RecordPeak(results, ref _peak1);

                    // Replace peak 1 with peak 2
                    _tempPeak = _peak1;
                    // Swapping through _tempPeak hands the old buffer to _peak2, which the next
                    // search overwrites.
                    _peak1 = _peak2;
                    _peak2 = _tempPeak;
                }
            }

            // Record the pending peak
            RecordPeak(results, ref _peak1);
            return results;
        }

        /// <summary>
        /// Walks the abundances, smoothed if Smooth is set, as a small state machine. A rise marks
        /// the sample before it as the peak start, the first fall after a rise marks the apex, and
        /// a further fall walks down to the valley, which ends the peak. Each span goes to
        /// CalcMassMat for mass and resolution and to CalcIntensityMat for the summed intensity,
        /// then the walk resumes at the valley.
        /// </summary>
        private void CalculateCentroidMat(List<CentroidResult> results)
        {
            // This centroiding algorithm is similar to that used in TSQ and described in the TSQ centroid
            // document.

            var index = 0;
            var indexApex = 0;
            var startApex = new int[2];

            var lastAbundance = 0.0;
            var maxIntensity = 0.0;
            var centroidMass = 0.0;
            var resolution = 0.0;

            var inputAbundance = _inputAbundances;
            var peakUpFound = false;
            var peakDownFound = false;

            // Smoothing works on a copy, so _inputAbundances keeps the raw data that CalcMassMat
            // and CalcIntensityMat read.
            if (Smooth)
            {
                inputAbundance = new double[_profileCount];
                Array.Copy(_inputAbundances, inputAbundance, inputAbundance.Length);
                SmoothData(inputAbundance, _outputPoints, SmoothPoints, SmoothTimes);
            }

            for (; index < _profileCount; index++)
            {
                var abundance = inputAbundance[index];
                // Seeding lastAbundance with the first sample makes index 0 count as neither a
                // rise nor a fall.
                if (index == 0)
                {
                    lastAbundance = abundance;
                }

                // A peak is emitted only when the apex is followed by a second fall. If a rise
                // comes after a single lower sample, the rise branch sets a new start at the dip
                // and the earlier start is replaced. Flat steps change no state.
                if (abundance < lastAbundance && peakUpFound)
                {
                    indexApex = index - 1;
                    peakUpFound = false;
                    peakDownFound = true;
                }
                else if (abundance > lastAbundance && !peakUpFound)
                {
                    startApex[0] = index - 1;
                    peakUpFound = true;
                }
                else if (abundance < lastAbundance && !peakUpFound && peakDownFound)
                {
                    // Example: 0, 5, 10, 6, 3, 1, 4 gives start 0 at the rise and apex 2 at the
                    // first fall. The scan from index 4 then stops at the rise to 4, so the peak
                    // spans samples 0 to 5.
                    var endApex = index;
                    // Wait until valley
                    for (; endApex < _profileCount; endApex++)
                    {
                        abundance = inputAbundance[endApex];
                        if (abundance >= lastAbundance)
                        {
                            break;
                        }

                        lastAbundance = abundance;
                    }

                    // endApex - 1 is the last falling sample, the valley; if the data end while
                    // still falling, it is the final sample.
                    startApex[1] = endApex - 1;

                    // Calculate Peak results
                    CalcMassMat(startApex[0], indexApex, startApex[1], out centroidMass, out resolution);
                    var intensity = CalcIntensityMat(startApex[0], startApex[1]);

                    // Find Max Intensity
                    if (intensity > maxIntensity)
                    {
                        maxIntensity = intensity;
                    }

                    var peakResult = new CentroidResult
                                                    {
                                                        Mass = centroidMass,
                                                        Intensity = intensity,
                                                        Resolution = (float)resolution,
                                                        Flags = 0
                                                    };
                    results.Add(peakResult);

                    // Reset Indices
                    index = startApex[1];
                    // Resuming at the valley lets it serve as the next peak's start sample if a
                    // rise follows; the loop increment moves past it.
                    abundance = inputAbundance[index];

                    peakDownFound = false;
                }
                
                lastAbundance = abundance;
            }
        }

        /// <summary>
        /// Uses the same rise, apex and valley walk as the MAT path, on unsmoothed data, and skips
        /// runs of zero abundance quickly. Each span goes to CalculateOrbitrapPeakParameters, so
        /// the intensity is the fitted apex height rather than a sum.
        /// </summary>
        private void CalculateCentroidOrbitrap(List<CentroidResult> results)
        {
            // This centroiding algorithm is similar to that used in TSQ and described in the TSQ centroid
            // document.

            var index = 0;
            var indexApex = 0;
            var startApex = new int[2];

            var maxIntensity = 0.0;
            var centroidMass = 0.0;
            var resolution = 0.0;

            var inputAbundance = _inputAbundances;
            var peakUpFound = false;
            var peakDownFound = false;

            long lngProfileCount = _profileCount;
            // An empty profile returns at once, before the first sample is read.
            if (lngProfileCount <= 0)
            {
                return;
            }

            var abundance = inputAbundance[0];
            for (; index < lngProfileCount; index++)
            {
                var newAbundance = inputAbundance[index];

                // Inside a run of zeros, while index + 5 is still inside the profile, up to five
                // more zero samples are jumped over and the state tests are skipped. abundance
                // stays 0, which matches every skipped sample. Near the end of the profile, zeros
                // go through the normal tests.
                if (newAbundance == 0.0 && abundance == 0.0)
                {
                    if (index < lngProfileCount - 5)
                    {
                        if (inputAbundance[index + 1] == 0)
                        {
                            if (inputAbundance[index + 2] == 0)
                            {
                                if (inputAbundance[index + 3] == 0)
                                {
                                    if (inputAbundance[index + 4] == 0)
                                    {
                                        if (inputAbundance[index + 5] == 0)
                                        {
                                            index += 5;
                                        }
                                        else
                                        {
                                            index += 4;
                                        }
                                    }
                                    else
                                    {
                                        index += 3;
                                    }
                                }
                                else
                                {
                                    index += 2;
                                }
                            }
                            else
                            {
                                index++;
                            }
                        }
                        continue;
                    }
                }



                // While rising, only a drop matters: it marks the previous sample as the apex.
                if (peakUpFound)
                {
                    if (newAbundance < abundance)
                    {
                        indexApex = index - 1;
                        peakUpFound = false;
                        peakDownFound = true;
                    }
                }
                else if (peakDownFound && (newAbundance < abundance))
                {
                    // The valley scan moves abundance down with each falling sample, so the stop
                    // test compares every sample with the one before it.
                    var endApex = index;
                    // Wait until valley
                    for (; endApex < lngProfileCount; endApex++)
                    {
                        newAbundance = inputAbundance[endApex];
                        if (newAbundance >= abundance)
                        {
                            break;
                        }

                        abundance = newAbundance;

                    }

                    // The span runs from the sample before the rise to the valley, as in the MAT
                    // path.
                    startApex[1] = endApex - 1;
                    double rangeTmp;

                    // Calculate Peak results
                    CalculateOrbitrapPeakParameters(startApex[0], indexApex, startApex[1], out centroidMass, out rangeTmp, out resolution);

                    // Find Max Intensity
                    if (rangeTmp > maxIntensity)
                    {
                        maxIntensity = rangeTmp;
                    }

                    var peakResult = new CentroidResult
                    {
                        Mass = centroidMass,
                        Intensity = rangeTmp,
                        Resolution = (float)resolution,
                        Flags = 0
                    };

                    results.Add(peakResult);

                    // Reset Indices
                    index = startApex[1];
                    newAbundance = inputAbundance[index];

                    peakDownFound = false;
                }
                else if (newAbundance > abundance)
                {
                    // A rise with no peak in progress, or after a lone dip past an apex, sets the
                    // start to the preceding sample; as in MAT, a one-sample dip restarts the peak
                    // there.
                    startApex[0] = index - 1;
                    peakUpFound = true;
                }

                abundance = newAbundance;
            }
        }

        /// <summary>
        /// Uses the same pairing and merging as the GCQ path, but peaks come from FindPeakEnd, and
        /// a total area within Double.Epsilon of zero counts as zero.
        /// </summary>
        private List<CentroidResult> CalculateCentroidTsq(List<CentroidResult> results, double mergeThreshold)
        {
            if (!FindPeakEnd(ref _peak1))
            {
                // No peaks found in the entire trace
                return results; // Processing is complete
            }

            // Calculate the centroid time
            CalculateCentroid(ref _peak1);

            while (FindPeakEnd(ref _peak2))
            {
                // Calculate the centroid time
                CalculateCentroid(ref _peak2);

                var peakSpacing = _peak2.Time - _peak1.Time;
                if (peakSpacing <= mergeThreshold)
                {
                    // Merge peaks

                    // Merge overloaded and fragmented flags
                    _peak1.Flag |= _peak2.Flag;
                    _peak1.Flag |= 0x02;

                    // Update the peak width
                    _peak1.PeakWidth += _peak2.PeakWidth;

                    // Correct the filtered time for peak 1 by weighted area of peak 2
                    var sumArea = _peak1.Area + _peak2.Area;
                    var timeCorrection = peakSpacing;
                    if (Math.Abs(sumArea - 0) > Double.Epsilon)
                    {
                        timeCorrection *= _peak2.Area / sumArea;
                    }

                    _peak1.Time += timeCorrection;

                    // Merge peak 2 into peak 1
                    _peak1.Area += _peak2.Area;
                }
                else
                {
                    // Consider the 2 peaks to be distinct

                    // Store peak 1
                    RecordPeak(results, ref _peak1);

                    // Replace peak 1 with peak 2
                    _tempPeak = _peak1;
                    _peak1 = _peak2;
                    _peak2 = _tempPeak;
                }
            }

            // Record the pending peak
            RecordPeak(results, ref _peak1);
            return results;
        }


        /// <summary>
        /// Finds the left and right crossings of _resolutionHeight times the apex inline, with the
        /// same interpolation as GetResolutionUpPending and GetResolutionDownPending. Mass and
        /// intensity then come from CalcMassIntensityOrbitrap at the apex rather than from a
        /// weighted mean, and CalculateResolution turns the crossings into a resolution.
        /// </summary>
        private void CalculateOrbitrapPeakParameters(int start, int index, int end, out double centroidMass, out double centroidIntensity, out double resolution)
        {
            var abundances = _inputAbundances;
            var masses = _inputMasses;

            // Find intensity at the input resolution
            var apex = abundances[index];
            var apexMass = masses[index];

            var intensityAtResolution = _resolutionHeight * apex;

            // Find mass at the input resolution
            var resolutionUpPending = true;
            var resolutionDownPending = true;

            // Calculate the centroid mass by dividing the moment by the area
            var previousAbundance = 0.0;
            // As in CalcMassMat, moment starts at the start sample's mass and previousMass holds
            // its abundance. The adjustment below extends the line from the apex through the start
            // sample down to zero abundance.
            var moment = masses[start];
            var previousMass = abundances[start];
            if (index > start && apex > previousMass)
            {
                var previousRatio = previousMass / (apex - previousMass);
                moment -= (apexMass - moment) * previousRatio;
            }

            var massAtLeft = 0.0;
            var massAtRight = 0.0;

            for (var ii = start; ii <= end; ii++)
            {
                var abundance = abundances[ii];
                var mass = masses[ii];

                // Find 50% points for calulating resolution
                if (resolutionUpPending)
                {
                    if (abundance > intensityAtResolution)
                    {
                        // Perform Linear Interpolation

                        if (ii == start)
                        {
                            // At the first sample, the crossing is estimated from that zero point.
                            // The scan below then walks left from start while samples stay above
                            // the level and to the right of the estimate, and re-interpolates from
                            // the first sample at or below the level.
                            massAtLeft = moment + ((intensityAtResolution - previousAbundance)/
                                                   (abundance - previousAbundance))*(mass - moment);

                            // Find the 50% mass
                            var peakStart = start;
                            // Do the tuning for the left 50% mass.
                            for (; peakStart != 0 && abundances[peakStart] > intensityAtResolution && 
                                masses[peakStart] > massAtLeft; peakStart--)
                            {
                            }

                            if (abundances[peakStart] <= intensityAtResolution)
                            {
                                moment = masses[peakStart];
                                previousAbundance = abundances[peakStart];
                                
                                var abuOffset = abundances[peakStart + 1];
                                var massOffset = masses[peakStart + 1];
                                massAtLeft = moment + (intensityAtResolution - previousAbundance)/(abuOffset - previousAbundance)
                                            *(massOffset - moment);
                            }
                        }

                        // massAtLeft is then interpolated from moment and previousAbundance
                        // towards the current sample; the scan above may have moved those two to
                        // the sample it stopped on.
                        massAtLeft = moment;
                        if (abundance != previousAbundance)
                        {
                            massAtLeft += ((intensityAtResolution - previousAbundance)/
                                           (abundance - previousAbundance))*(mass - moment);
                        }

                        resolutionUpPending = false;
                    }
                }
                else if (resolutionDownPending)
                {
                    // The right crossing is at the first sample below the level, interpolated
                    // against the previous sample.
                    if (abundance < intensityAtResolution)
                    {
                        // Perform Linear Interpolation
                        massAtRight = moment;
                        if (abundance != previousAbundance)
                        {
                            massAtRight += ((previousAbundance - intensityAtResolution)/
                                            (previousAbundance - abundance))*(mass - moment);
                        }

                        // Stop resolution downs
                        resolutionDownPending = false;
                    }

                }


                // moment and previousAbundance carry this sample into the next iteration's
                // interpolation.
                moment = mass;
                previousAbundance = abundance;
            }

            // Mass and intensity come from the apex fit, so the span bounds affect only the
            // resolution.
            CalcMassIntensityOrbitrap(index, out centroidMass, out centroidIntensity);
            resolution = CalculateResolution(index, end, centroidMass, masses, abundances, apex, apexMass, intensityAtResolution, resolutionUpPending, resolutionDownPending, massAtLeft, massAtRight);
        }

        /// <summary>
        /// Returns centroidMass divided by the width between the two crossings. It returns 0 when
        /// the left crossing is missing, when the right one cannot be found, or when the width is
        /// not positive. Example: a centroid of 500.0 with crossings at 499.975 and 500.025 gives
        /// 500 / 0.05 = 10000.
        /// </summary>
        private double CalculateResolution(int index, int end, double centroidMass, double[] masses, double[] abundances, double apexIntensity,
                                          double apexMass, double measureAt, bool resolutionUpPending, bool resolutionDownPending,
                                          double massAtLeft, double massAtRight)
        {
            // When compute the resolution.
            // This resolution corresponds to (and is reported in)
            // The apex to valley direction.

            double resolution = 0;
            if (!resolutionUpPending)
            {
                // When the span ended before the profile fell below the level, the right crossing
                // is estimated from the end sample. A line from the apex through that sample
                // reaches zero at previousMass, and the crossing is interpolated between the end
                // sample and that zero point.
                if (resolutionDownPending && end > index)
                {
                    // Resolution up is disabled but down is still pending.
                    // We'll do linear interpolation to get the mass at the 
                    // resolution.
                    var moment = masses[end];
                    var previousAbundance = abundances[end];

                    // The estimate needs the end sample to be above zero and below the apex, so
                    // that the line slopes down.
                    if (previousAbundance < apexIntensity && previousAbundance > 0)
                    {
                        var previousRatio = previousAbundance/(apexIntensity - previousAbundance);
                        var previousMass = moment + (moment - apexMass)*previousRatio;
                        massAtRight = moment + ((previousAbundance - measureAt)/previousAbundance)*(previousMass - moment);
                        resolutionDownPending = false;

                        // The scan then walks right from end, at most to the last sample, while
                        // samples stay above the level and to the left of the estimate. If it
                        // stops on a sample at or below the level, the estimate is replaced by an
                        // interpolation between that sample and its left neighbour.
                        var peakEnd = end;
                        for (; peakEnd < _profileCount - 1 && abundances[peakEnd] > measureAt && masses[peakEnd] < massAtRight; peakEnd++)
                        {
                        }

                        if (abundances[peakEnd] <= measureAt)
                        {
                            var massOffset = masses[peakEnd];
                            var abundanceOffset = abundances[peakEnd];
                            var abundancePreOffset = abundances[peakEnd - 1];
                            var massPreOffset = masses[peakEnd - 1];
                            massAtRight = massOffset + (abundanceOffset - measureAt)/(abundanceOffset - abundancePreOffset)
                                          *(massPreOffset - massOffset);
                        }

                    }
                }

                // Make sure there were points at 50% that were after the previous
                // masses. Incase of very long peaks.
                if (!resolutionDownPending)
                {
                    var peakWidth = massAtRight - massAtLeft;
                    if (peakWidth > 0)
                    {
                        resolution = centroidMass/peakWidth;
                    }
                }
            }
            return resolution;
        }


        /// <summary>
        /// Reads samples through the cursor until it has one TSQ peak. IsPairExists finds two
        /// consecutive samples at or above the threshold (p1, p2), then p3 and a lookahead p4
        /// follow, and NextSampleEndsPeak tests each further sample p5 against the values before
        /// it. Samples join Area and Moment one step behind the read position, so UpdatePeakInfo
        /// counts p4 only once the peak has ended. Returns false when no pair remains.
        /// </summary>
        private bool FindPeakEnd(ref PeakInfo pp)
        {
            double p1;
            double p2;
            double p4;

            p4 = p2 = p1 = 0;

            var indexProfile = _profileIndex;

            var bIsPeakComplete = false;
            var endOfData = false;

            pp.Flag = 0;
            while (!bIsPeakComplete && !endOfData)
            {
                if (IsPairExists(ref p1, ref p2, ref endOfData))
                {
                    // A width of 2 and a Moment of p1 + (p1 + p2) start the running sums for the
                    // first two samples.
                    pp.PeakWidth = 2;
                    pp.Area = p1 + p2;
                    pp.Moment = p1 + pp.Area;

                    if (!GetNextSample())
                    {
                        // End-of-data
                        // Skip centroid calculation
                        bIsPeakComplete = endOfData = true;
                        p4 = 0;
                    }
                    else
                    {
                        // Get the next abundance
                        var p3 = _rawSample;
                        // A third sample below the threshold ends the peak with just p1 and p2.
                        if (p3 < Threshold) // it was a single point peak
                        {
                            bIsPeakComplete = true;
                        }
                        else
                        {
                            pp.PeakWidth++;
                            pp.Area += p3;
                            pp.Moment += pp.Area;

                            if (!GetNextSample())
                            {
                                // End-of-data
                                // Skip overload and width tests
                                bIsPeakComplete = endOfData = true;
                            }
                            else
                            {
                                // Save this sample as potential end-sentinel
                                p4 = _rawSample;
                                // A p4 below the threshold ends the peak at three samples;
                                // UpdatePeakInfo adds p4 only if it reaches the threshold.
                                if (p4 < Threshold)
                                {
                                    // This was a two-point peak
                                    bIsPeakComplete = true;
                                }
                                else
                                {
                                    while (!bIsPeakComplete)
                                    {
                                        if (GetNextSample())
                                        {
                                            // Proceed normally, testing for end of peak

                                            double p5;
                                            
                                            // If this ends the peak, p5 has already been read.
                                            // UpdatePeakInfo then either rewinds the cursor two
                                            // samples, back to p4, for a flagged peak, or leaves
                                            // the cursor after p5.
                                            bIsPeakComplete = NextSampleEndsPeak(p1, p2, p4, out p5, pp.PeakWidth, ref pp.Flag);
                                            if (!bIsPeakComplete)
                                            {
                                                // Account for this sample
                                                pp.PeakWidth++;
                                                // Otherwise p4 joins the peak, and the values slide
                                                // one sample to the right with p5 as the new
                                                // lookahead.
                                                pp.Area += p4;
                                                pp.Moment += pp.Area;

                                                // Slide borders
                                                p1 = p2;
                                                p2 = p3;
                                                p3 = p4;

                                                // Use the current sample as the
                                                // trailing sentinel
                                                p4 = p5;
                                            }
                                        }
                                        else
                                        {
                                            // We are at end of data
                                            // Use last point as peak end + 1
                                            bIsPeakComplete = endOfData = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // Process the width, overload, fragment tests
                pp = UpdatePeakInfo(pp, p4, bIsPeakComplete);
            }

            // Calculate the profile index
            _profilePosition += (double)(_profileIndex - indexProfile);

            // _profilePosition has advanced by the net number of samples this search consumed,
            // including any rewind.
            return bIsPeakComplete;
        }

        /// <summary>
        /// Follows the same sample-by-sample scheme as FindPeakEnd, with three differences. Every
        /// threshold test compares against Threshold truncated to a whole number (2.7 acts as 2),
        /// the end tests are written inline with 3× ratios, and two of those tests adjust the
        /// cursor and the accumulated peak directly.
        /// </summary>
        private bool FindPeakEndGcq(ref PeakInfo pp)
        {
            double p1;
            double p2;
            double p4;

            p4 = p2 = p1 = 0;

            var indexProfile = _profileIndex;
        
            bool pk = false;
            var endOfData = pk;
        
            pp.Flag = 0;
        
            while (!pk && !endOfData)
            {
                if (IsPairExists(ref p1, ref p2, ref endOfData))
                {
                    pp.PeakWidth = 2;
                    pp.Area = p1 + p2;
                    pp.Moment = p1 + pp.Area;

                    // p4 is reset here so that a peak ended by p3 gives UpdatePeakInfo a zero
                    // lookahead.
                    p4 = 0;
            
                    // p1 and p2 exist

                    if (!GetNextSample())
                    {
                        // End-of-data
                        // Skip centroid calculation

                        pk = endOfData = true;
                    }
                    else
                    {
                        // get the next abundance
                        double p3;

                        p3 = _rawSample;
                        if (p3 < (long)Threshold) // it was a single point peak
                        {
                            pk = true;
                        }
                        else
                        {
                            pp.PeakWidth += 1;
                            pp.Area += p3;
                            pp.Moment += pp.Area;
                    
                            if (!GetNextSample())
                            {
                                // End-of-data
                                // Skip overload and width tests
                        
                                pk = endOfData = true;
                            }
                            else
                            {
                                // Save this sample as potential end-sentinel
                    
                                p4 = _rawSample;
                                // A low p4 ends the peak at three samples; because pk is then set,
                                // the loop below does not run.
                                if (p4 < (long)Threshold)
                                {
                                    // This was a two-point peak
                                    pk = true;
                                }

                                while (!pk)
                                {
                                    if (GetNextSample())
                                    {
                                        // Proceed normally, testing for end of peak
                                        double p5a;
                                        p5a = _rawSample;
                                        // Ending on a low sample or at _maxWidth samples leaves
                                        // Flag clear, so UpdatePeakInfo adds p4 when it reaches
                                        // the threshold.
                                        if (p5a < (long)Threshold || pp.PeakWidth >= _maxWidth)
                                        {
                                            // The peak was ended on sample p5
                                            // by coming below threshold or exceeding max peak width
                                            pk = true;
                                        }
                                        else if (p1 >= p4 && p2 < p5a && pp.PeakWidth >= _minimumFragmentWidth) 
                                        {
                                            // p5a is a fragment
                                            pk = true;
                                            // The two fragment tests flag the peak, so
                                            // UpdatePeakInfo rewinds the cursor two samples to
                                            // re-read them for the next peak.
                                            pp.Flag = 1;

                                        }
                                        else if (p3 < p2 && p4 >= p2 && p1 < p3)
                                        {
                                            // p2 is a fragment
                                            pk = true;
                                            pp.Flag = 1;
                                        }
                                        else if( (3 * p2) < p1)
                                        {
                                            // Not a peak or overloaded

                                            if (p4 < p3)
                                            {
                                                // Add back datum points

                                                // Make Area
                                                pp.PeakWidth += 1;
                                                // When p2 is under a third of p1 and p4 is below p3,
                                                // p4 is added to the peak and the cursor advances
                                                // one more sample. If p5a is also below p4, it is
                                                // added too and the cursor advances once more.
                                                pp.Area += p4;
                                                pp.Moment += pp.Area;
                                
                                                // Make pointers
                                                _profileCount--;
                                                _profileIndex++;

                                                if ((p5a) < (p4)) // Are we a two point peak
                                                {
                                                    // Make width
                                                    
                                                    pp.PeakWidth += 1;
                                                
                                                    // Make Area
                                                    pp.Area += p5a;
                                                    pp.Moment += pp.Area;
                                                
                                                    // Make pointers
                                                    _profileCount--;
                                                    _profileIndex++;
                                                }
                                    
                                            }
                                            pk = true; // Peak end found
                                        }
                                        else if (3 * p4 < p5a)
                                        {
                                            // Gone past peak beginning

                                            if (p3 < p4)
                                            {
                                                // Slide back consumed data
                                                pp.Moment -= pp.Area;
                                                // When p5a is more than three times p4, samples
                                                // rising into the next peak are handed back. p3, and
                                                // then p2 if it is below p3, are removed by
                                                // reversing their Area and Moment steps, and the
                                                // cursor steps back one sample for each.
                                                pp.Area -= p3;
                                                pp.PeakWidth -= 1;

                                                _profileCount++;
                                                _profileIndex--;
                                    
                                                if (p2 < p3)
                                                {
                                                    // Slide back consumed data 
                                                    pp.Moment -= pp.Area;
                                                    pp.Area -= p2;
                                                    pp.PeakWidth -= 1;

                                                    _profileCount++;
                                                    _profileIndex--;
                                                }
                                            }
                                            pk = true; // Peak end found
                                        }
                                        else
                                        {
                                            // Account for this sample and slide along the peak
                                            pp.PeakWidth += 1;
                                            // No end test fired, so p4 joins the peak and the
                                            // values slide one sample to the right.
                                            pp.Area += p4;
                                            pp.Moment += pp.Area;

                                            p1 = p2;
                                            p2 = p3;
                                            p3 = p4;
                                            p4 = p5a;
                                        }
                                    }
                                    else
                                    {
                                        // We are at end of data.
                                        // Use last pt is peak end + 1

                                        pk = endOfData = true;
                                    }
                                }
                            }                            
                        }
                    }
                }

                // Process the width, overload, fragment tests
                pp = UpdatePeakInfo(pp, p4, pk);
            }

        
            // Calculate the profile index
            _profilePosition += (double)(_profileIndex - indexProfile);

            return pk;
        }

        /// <summary>
        /// Reads the next raw abundance into _rawSample and advances the cursor. With no samples
        /// left it returns false and sets _rawSample to 0. Smoothing never affects these values,
        /// since it acts only on the MAT copy.
        /// </summary>
        private bool GetNextSample()
        {
            var bRet = true;
            const double dblRet = 0.0;

            if (_profileCount == 0u)
            {
                _rawSample = dblRet;
                bRet = false;
            }
            else
            {
                _rawSample = _inputAbundances[_profileIndex++];
                _profileCount--;
            }

            return bRet;
        }

        /// <summary>
        /// Stays pending (returns true) while the sample is at or below measureAt. At the first
        /// sample above it, massAtLeft is linearly interpolated between previousMass and the
        /// current mass. Example: previous 20 at 100.0, current 80 at 100.1 and measureAt 50 give
        /// 100.0 + (30/60) × 0.1 = 100.05.
        /// </summary>
        private bool GetResolutionUpPending(int start, double previousMass, int ii, double abundance, double measureAt, double previousAbundance, double mass, ref double massAtLeft)
        {
            if (abundance > measureAt)
            {
                // Perform Linear Interpolation

                if (ii == start)
                {
                    // At the first sample of the span, a scan goes left from start over samples
                    // above the level and to the right of this estimate. If it reaches a sample at
                    // or below the level, previousMass and previousAbundance are taken from that
                    // sample, and the interpolation after this branch uses them.
                    massAtLeft = previousMass + ((measureAt - previousAbundance)/
                                                   (abundance - previousAbundance))* (mass - previousMass);

                    // Find the 50% mass
                    var peakStart = start;
                    // Do the tuning for the left 50% mass.
                    for (; peakStart != 0 && _inputAbundances[peakStart] > measureAt &&
                        _inputMasses[peakStart] > massAtLeft; peakStart--)
                    {
                    }

                    if (_inputAbundances[peakStart] <= measureAt)
                    {
                        previousMass = _inputMasses[peakStart];
                        previousAbundance = _inputAbundances[peakStart];
                                
                        var abuOffset = _inputAbundances[peakStart + 1];
                        var massOffset = _inputMasses[peakStart + 1];
                        massAtLeft = previousMass + (measureAt - previousAbundance)/(abuOffset - previousAbundance)
                                    *(massOffset - previousMass);
                    }
                }

                massAtLeft = previousMass;
                if (abundance != previousAbundance)
                {
                    massAtLeft += ((measureAt - previousAbundance)/
                                   (abundance - previousAbundance))*(mass - previousMass);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the defaults every constructor starts from: TSQ centroiding, edges at half height,
        /// a merge width of 10, a 30-sample width cap, 0.1 amu per sample, zero threshold and
        /// minimum area, and smoothing off with a single 5-point pass.
        /// </summary>
        private void Initialize()
        {
            _peak1.Area = 0;
            _peak1.Flag = 0;
            _peak1.Moment = 0;
            _peak1.PeakWidth = 0;
            _peak1.Time = 0;

            _peak2.Area = 0;
            _peak2.Flag = 0;
            _peak2.Moment = 0;
            _peak2.PeakWidth = 0;
            _peak2.Time = 0;

            _profilePosition = 0;

            _mergeWidth = 10;
            MinArea = 0;
            Threshold = 0;
            _minimumFragmentWidth = 1.1;
            _maxWidth = 30;
            _amuPerSample = 0.1;
            _rawSample = 0;
            _outputPoints = 0;
            _inputMasses = null;
            _inputAbundances = null;
            _profileCount = 0;
            _algorithm = CentroidAlgorithm.TSQ;
            _resolutionHeight = 0.5;
            SmoothPoints = 5;
            SmoothTimes = 1;
            Smooth = false;

        }

        /// <summary>
        /// Reads samples until two consecutive ones are both at or above Threshold truncated to a
        /// whole number, and returns them in p1 and p2. A low first sample is skipped on its own; a
        /// low second sample discards both, and the search restarts at the next sample. Returns
        /// false, with endOfData set, when the data end first.
        /// </summary>
        private bool IsPairExists(ref double p1, ref double p2, ref bool endOfData)
        {
            double p3;
            var bPairExists = false;

            while (!bPairExists && !endOfData)
            {
                if (GetNextSample())
                {
                    // p3 is 1st datapt
                    p1 = p3 = _rawSample;
                    if (!(p3 < (long)Threshold))
                    {
                        if (GetNextSample())
                        {
                            // p3 is 2nd datapt
                            if (!((p2 = _rawSample) < (long)Threshold))
                            {
                                bPairExists = true;
                            }
                        }
                        else
                        {
                            // All done
                            endOfData = true;
                        }
                    }
                }
                else
                {
                    endOfData = true;
                }
            }

            return bPairExists;
        }

        /// <summary>
        /// Reads p5 from _rawSample and decides whether it ends the peak. A sample below Threshold,
        /// or a width of _maxWidth samples, ends the peak without a flag. Three fragment tests set
        /// Flag to 1: p1 ≥ p4 with p5 above p2, p2 under half of p1, or p5 over twice p4. Example:
        /// p4 of 10 and p5 of 25 end a flagged peak, since 20 &lt; 25.
        /// </summary>
        private bool NextSampleEndsPeak(double p1, double p2, double p4, out double p5, uint peakWidth, ref byte flag)
        {
            if ((p5 = _rawSample) < Threshold || peakWidth >= _maxWidth)
            {
                return true;
            }

            if (p1 >= p4 && p2 < p5 && peakWidth >= _minimumFragmentWidth)
            {
                flag = 1;

                // End the peak
                return true;
            }

            if ((2 * p2) < p1)
            {
                flag = 1;

                // End the peak
                return true;
            }

            if ((2 * p4) < p5)
            {
                flag = 1;

                // End the peak
                // Save the leftover data sample p5
                return true;
            }

            // Signal to the caller that the peak has not
            // yet ended.

            return false;
        }

        /// <summary>
        /// Turns a finished peak's Time, in samples, into a mass by interpolating between the
        /// masses of the samples on either side. The result is added with Area as intensity, the
        /// peak's flags and a resolution of 0. Peaks below MinArea are dropped, as are peaks whose
        /// truncated time is negative or that need a sample at or past _outputPoints. Example: time
        /// 12.25, with masses 500.0 and 500.1 at samples 12 and 13, gives 500.025.
        /// </summary>
        private void RecordPeak(List<CentroidResult> results, ref PeakInfo pp)
        {
            if (pp.Area < MinArea)
            {
                return;
            }

            // The cast truncates toward zero, so a time of -0.5 becomes 0 and the peak is kept.
            var idTime = (int)(pp.Time);
			
			if (idTime < 0)
			{
				return;
			}

            var dblRet = pp.Time - (double)idTime;

            var lngAdd = idTime + 1;
			
			if (lngAdd >= _outputPoints)
			{
				return;
			}

            var pre = _inputMasses[idTime];
            var post = (_inputMasses[lngAdd]);

            var diff = post - pre;

            var dbltmp = pre + diff * dblRet;

            var peakResult = new CentroidResult
                                     {
                                         Mass = dbltmp,
                                         Intensity = pp.Area,
                                         Resolution = 0,
                                         Flags = pp.Flag
                                     };
            results.Add(peakResult);
        }

        /// <summary>
        /// Sets the same limits and cursor as the public overload, but stores the caller's arrays
        /// by reference, so changes made to them before FindPeaks are seen by it.
        /// </summary>
        private void SetProfile(double[] masses, double[] abundances, int numberOfPoints, double mergeWidth)
        {
            // Process the input data
            _mergeWidth = 3 * mergeWidth;
            _maxWidth = 30 * mergeWidth;
            _outputPoints = numberOfPoints;

            _inputMasses = masses;
            _inputAbundances = abundances;

            // Initialize loop parameters
            _profileCount = (uint)numberOfPoints;
            _profileIndex = 0;

            if (numberOfPoints >= 2)
            {
                // Assume masses are continuous
                _amuPerSample = masses[1] - masses[0];
            }
        }

        /// <summary>
        /// Finishes a search step. A flagged (fragmented) peak rewinds the cursor two samples, so
        /// the samples that split it are read again for the next peak. Otherwise, a finished peak
        /// whose lookahead p4 reaches Threshold takes p4 as its last sample.
        /// </summary>
        private PeakInfo UpdatePeakInfo(PeakInfo pp, double p4, bool peakFound)
        {
            if (pp.Flag != 0)
            {
                _profileCount += 2;
                _profileIndex -= 2;
            }
            else if (peakFound && p4 >= Threshold)
            {
                // Include the trailing end-of-peak sentinel
                pp.PeakWidth++;
                pp.Area += p4;
                pp.Moment += pp.Area;
            }

            return pp;
        }
			
        #endregion Non-Public Methods
    }
}
