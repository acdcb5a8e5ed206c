/*
 * Processes one target at a time: it averages the target's scans, infers masses from the averaged
 * data, filters them and records each result on the target as a mapping. AverageTarget combines
 * the single optional level-1 spectrum and each level-2 spectrum into averaged data. The peak type
 * it reads is set by the same aim that CrawlAveragedData later uses for inference.
 * CrawlAveragedData handles fragments first and the precursor second. It clears and rebuilds the
 * target's mappings for each level, creating one mapping per charge-state observation. One file
 * reader is shared by both steps within a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TopDown.Interfaces;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    using DetectionType = TopDown.InstrumentData.DetectionType;

    public class ThreadSafeSimpleCrawler : ThreadSafeCrawlerBase
    {

        public ThreadSafeSimpleCrawler(CrawlerParameters crawlerParameters, DataReductionParameters dataReductionParameters, ParallelOptions po)
            : base(crawlerParameters, dataReductionParameters, po)
        {
        }

        protected override void ProcessTarget(Target target, CrawlerParameters crawlerParameters, InstrumentDataReduction instrumentDataReduction)
        {
            // The reader is created per target and stays open through crawling, because crawling
            // also asks it for the isolation window width.
            using (var fileReader = FileReaderFactory.GetFileReader())
            {
                // The averager comes from the CrawlerParameters property, while crawling uses the
                // parameters passed in.
                var averagedData = AverageTarget(target, fileReader, CrawlerParameters.Averager);
                CrawlAveragedData(instrumentDataReduction, crawlerParameters, averagedData, target, fileReader);
            }
        }

        /// <summary>
        /// Return averaged spectrum from an precursorGroup for both precursor and fragment
        /// </summary>
        /// <param name="precursorGroup">target</param>
        /// <param name="fileReader">fileReader</param>
        /// <returns>averaged spectrum from an precursorGroup</returns>
        private AveragedData AverageTarget(Target precursorGroup, IInstrumentDataFileReader fileReader, IAverager averager)
        {
            AveragedScanDataPair precursorAverageScanData = null;

            // With no level-1 spectrum the precursor data stays null, and CrawlAveragedData then
            // leaves the existing level-1 mappings untouched.
            if (precursorGroup.HasSpectraOfLevel(1))
            {
                // Single throws if the group holds more than one level-1 spectrum.
                var targetPrecursorSpectrum = precursorGroup.GetSpectraByLevel(1).Single();
                // The peak data type comes from the aim that will later infer masses from this
                // data, so the averaged shape (profile or centroid) matches what that aim expects.
                precursorAverageScanData = AverageAveragedScan(targetPrecursorSpectrum,
                    DeterminePrecursorAim(CrawlerParameters, targetPrecursorSpectrum).PeakDataType, fileReader, averager);

            }

            var fragmentAverageScanData = new List<AveragedScanDataPair>();
            foreach (var targetFragmentSpectrum in precursorGroup.GetSpectraByLevel(2))
            {
                var fragmentAveragedData = AverageAveragedScan(targetFragmentSpectrum,
                    DetermineFragmentAim(CrawlerParameters, targetFragmentSpectrum).PeakDataType, fileReader, averager);
                fragmentAverageScanData.Add(fragmentAveragedData);
            }

            // The group's m/z is carried along to centre the precursor search window.
            return new AveragedData(precursorGroup.Mz, precursorAverageScanData, fragmentAverageScanData);

        }

        /// <summary>
        /// Average one scanHeader
        /// </summary>
        /// <param name="scan">ISpectrumInformation</param>
        /// <param name="peakDataType"></param>
        /// <param name="fileReader">IDataFileReader</param>
        /// <returns></returns>
        private AveragedScanDataPair AverageAveragedScan(ISpectrumSummary scan, PeakDataType peakDataType,
            IInstrumentDataFileReader fileReader, IAverager averager)
        {
            if (scan == null)
            {
                return null;
            }
            // Each scan header contributes one scan index to average.
            int[] indexes = scan.ScanHeaders.Select(s => s.ScanIndex).ToArray();
 
            IMzSpectrum averagedData;
 
            // A single scan is read directly without averaging, and every type other than Profile
            // is read as centroid data.
            if (indexes.Length == 1)
            {
                averagedData = peakDataType != PeakDataType.Profile
                    ? fileReader.GetCentroidScanData(indexes[0])
                    : fileReader.GetProfileScanData(indexes[0]);
            }
            else if (peakDataType == PeakDataType.Profile)
            {
                averagedData = averager.AverageProfile(fileReader, indexes);
            }
            else if (CrawlerParameters.AverageBeforeCentroid)
            {
                // When averaging before centroiding, the profiles are averaged first and the
                // result is centroided, instead of averaging already-centroided scans.
                ICentroider centroider = new Centroider();
                var profile = averager.AverageProfile(fileReader, indexes);
                averagedData = centroider.CalculateCentroidData(profile, null);
            }
            else
            {
                averagedData = averager.AverageCentroid(fileReader, indexes);
            }
 
            return new AveragedScanDataPair(scan, averagedData);
        }

        /// <summary>
        /// Find best analysis to infer mass and score for a precursor or fragment, then add these
        /// masses to the target
        /// </summary>
        /// <param name="aimAverageData">centroided data from the precursors or fragments</param>
        /// <param name="cp">Parameters</param>
        /// <param name="target">Target</param>
        /// <param name="fileReader">Input file</param>
        private void CrawlAveragedData(InstrumentDataReduction instrumentDataReduction, CrawlerParameters cp,
            AveragedData aimAverageData, Target target, IInstrumentDataFileReader fileReader)
        {
            // Level-2 mappings are cleared before the loop, even when there are no fragment
            // spectra, so a repeated crawl replaces fragment results rather than adding
            // duplicates.
            target.ClearMappingsForLevel(2);

            foreach (var avgPair in aimAverageData.FragmentAveragedDatas)
            {
                var averagedDataInScan = avgPair.AveragedData;
                var analysisToInferMass = DetermineFragmentAim(cp, avgPair.Spectrum);

                // Fragment inference uses the whole averaged spectrum, with no m/z window.
                var inferredMasses = analysisToInferMass.InferMass(averagedDataInScan);

                var massType = analysisToInferMass.MassType;
                // Filtering runs before mapping, and the loop below maps whatever the same
                // collection holds after this call.
                instrumentDataReduction.FilterFragments(inferredMasses, massType);

                var spectrum = avgPair.Spectrum;
                foreach (var inferredMass in inferredMasses)
                {
                    AddNeutralMassToSpectrum(spectrum, inferredMass, massType, target);
                }
            }


            if (aimAverageData.PrecursorAveragedData != null)
            {
                // Level-1 mappings are cleared only here, when new precursor data exists to
                // replace them.
                target.ClearMappingsForLevel(1);

                var analysisToInferMass = DeterminePrecursorAim(cp, aimAverageData.PrecursorAveragedData.Spectrum);
                var averagedDataInScan = aimAverageData.PrecursorAveragedData.AveragedData;
                double precursorMz = aimAverageData.Mz;
                double isoWidth = fileReader.GetIsolationWindowWidth();
                // The full isolation width is applied on each side of the target m/z, so an m/z of
                // 800 with a width of 2 searches from 798 to 802.
                var inferredPreMasses = analysisToInferMass.InferMass(averagedDataInScan, precursorMz - isoWidth, precursorMz + isoWidth);
                var premassType = analysisToInferMass.MassType;

                instrumentDataReduction.FilterPrecursors(inferredPreMasses, premassType);

                var preSpectrum = aimAverageData.PrecursorAveragedData.Spectrum;
                foreach (var inferredPreMass in inferredPreMasses)
                {
                    AddNeutralMassToSpectrum(preSpectrum, inferredPreMass, premassType, target);
                }
            }
        }

        private IAnalysisToInferMass DeterminePrecursorAim(CrawlerParameters cp, ISpectrumSummary spectrum)
        {
            // The high-resolution aim is used only when the parameters don't force low-resolution
            // precursors and the spectrum wasn't detected as LowRes; otherwise the low-resolution
            // aim is used.
            if (!cp.IsLoPrecursor && spectrum.DetectionType != DetectionType.LowRes)
            {
                return cp.PrecursorHiResAim;
            }
            return cp.PrecursorLoResAim;
        }

        private IAnalysisToInferMass DetermineFragmentAim(CrawlerParameters cp, ISpectrumSummary spectrum)
        {
            // Fragments always use the high-resolution aim, whatever the spectrum's detection
            // type.
            return cp.FragmentHiResAim;
        }

        /// <summary>
        /// Add neutral mass to spectrum
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="inferredMass"></param>
        /// <param name="massType"></param>
        private void AddNeutralMassToSpectrum(ISpectrumSummary spectrum, InferredMass inferredMass,
                                              MassType massType, Target target)
        {
            // A single neutral mass is shared by all of its charge-state observations, so every
            // mapping created below points to the same object.
            var neutralMass = new NeutralMass(inferredMass.Mass, inferredMass.Intensity, 0)
            {
                MassType = massType,
                Score = inferredMass.Score,
            };

            // If the inferred mass has no charge states, no mapping is created, and the mass never
            // reaches the target.
            foreach (var cs in inferredMass.ChargeStates)
            {
                var chargeStateObservation = neutralMass.CreateAndAddChargeStateObservation(spectrum);
                chargeStateObservation.Charge = cs.Charge;
                chargeStateObservation.Mz = cs.Mz;
                chargeStateObservation.Intensity = cs.Intensity;
                chargeStateObservation.MassType = massType;
                chargeStateObservation.Score = cs.Score;

                // Each mapping ties together the spectrum, the shared neutral mass and this one
                // observation.
                target.CreateAndAddMapping(spectrum, neutralMass, chargeStateObservation);
            }
        }
    }
}
