/*
 * Converts Proteome Discoverer mass spectra and settings into TopDown types. Spectra become either
 * PUF experiments, with intact and fragment mass nodes, or targets that map an MS1 spectrum built
 * from precursor monoisotopic centroids and an MS2 spectrum built from fragment centroids. The MS2
 * fragmentation method comes from the scan's activation type, or from a user override passed as a
 * FragmentationMethodType string. Thread settings become ParallelOptions. The two path methods
 * probe the study directory for existing .msf and .puf files to choose an unused export file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TopDown.IO;
using TopDown.InstrumentData;
using TopDown.Tools;
using ActivationTypes = Thermo.Magellan.MassSpec.ActivationTypes;
using MassTolerance = Thermo.Magellan.MassSpec.MassTolerance;
using MassToleranceUnit = Thermo.Magellan.MassSpec.MassToleranceUnit;

namespace TopDown.Thermo.Discoverer
{
    public static class ProteomeDiscovererUtility
    {
        /// <summary>
        /// Ppm maps to ppm; any other unit is treated as Da.
        /// </summary>
        public static TopDown.Tolerance ConvertToTolerance(this MassTolerance massTolerance)
        {
            MassUnit massToleranceUnit = massTolerance.Unit == MassToleranceUnit.Ppm ? MassUnit.ppm : MassUnit.Da;
            return TopDown.Tolerance.Create(massTolerance.Tolerance, massToleranceUnit);
        }

        /// <summary>
        /// Builds one experiment per MS2 spectrum: an intact node for each precursor monoisotopic
        /// centroid, and a fragment node for each peak centroid. FragmentationMethod is the
        /// ActivationTypes name. The comment uses the first scan number, so First() throws if
        /// ScanNumbers is empty.
        /// </summary>
        public static PufExperiment CreatePufExperiment(this global::Thermo.Magellan.MassSpec.MassSpectrum spectrum)
        {
            PufExperiment experiment = new PufExperiment { Id = spectrum.Header.SpectrumID, Source = "Proteome Discoverer", Comment = string.Format("Scan {0}", spectrum.Header.ScanNumbers.First()), FragmentationMethod = spectrum.ScanEvent.ActivationTypes.ToString() };

            // Profile precursor data fills the average m/z and mass fields; centroided data fills
            // the monoisotopic ones, matching GetMassType.
            if (spectrum.Precursor.PrecursorSpectrum.HasProfilePoints)
            {
                foreach (var peakCentroid in spectrum.Precursor.MonoisotopicPeakCentroids) 
                {
                    // Every intact node gets Id 1 and the same m/z, the instrument-determined
                    // monoisotopic mass. The neutral mass comes from each centroid's own position
                    // and charge.
                    experiment.Intacts.Add(new PufMassNode
                    {
                        Id = 1,
                        AverageMz = spectrum.Precursor.InstrumentDeterminedMonoisotopicMass.Mass,
                        AverageMass = Utility.ConvertMzToMass(peakCentroid.Position, (int)peakCentroid.Charge),
                        Intensity = peakCentroid.Intensity,
                    }); 
                }
            }
            else
            { 
                foreach (var peakCentroid in spectrum.Precursor.MonoisotopicPeakCentroids)
                {
                    experiment.Intacts.Add(new PufMassNode
                    {
                        Id = 1,
                        MonoisotopicMz = spectrum.Precursor.InstrumentDeterminedMonoisotopicMass.Mass,
                        MonoisotopicMass = Utility.ConvertMzToMass(peakCentroid.Position, (int)peakCentroid.Charge),
                        Intensity = peakCentroid.Intensity,
                    });
                }
            }

            // Fragment ids start at 1 in centroid order and are assigned before the sort below, so
            // after sorting they no longer run in mass order.
            int count = 1;
            foreach (var peakCentroid in spectrum.PeakCentroids)
            {
                // Each peak is treated as singly charged: 1.00727, the rounded H+ value listed in
                // ChargeCarrier, is subtracted from its m/z. For example, m/z 1001.00727 gives
                // mass 1000.0.
                experiment.Fragments.Add(new PufMassNode { Id = count++, MonoisotopicMass = peakCentroid.Position - 1.00727, Intensity = peakCentroid.Intensity });
            }

            // Sorting happens last, so the ids above reflect peak order, not mass order.
            experiment.SortFragmentsByMonoisotopicMass();
            return experiment;
        }

        /// <summary>
        /// Builds a dummy target keyed by spectrum id and isolation mass, then adds mappings for
        /// MS1 precursor masses and MS2 fragment masses. With writePufComment the comment is the
        /// long description from GetComment; otherwise it is "Scan N", taken from the first
        /// spectrum identifier.
        /// </summary>
        public static Target CreateTarget(this global::Thermo.Magellan.MassSpec.MassSpectrum spectrum, string overrideFragmenttationMethod = FragmentationMethodType.Auto, bool writePufComment = false)
        {
            var target = Target.CreateDummyTarget(spectrum.Header.SpectrumID, spectrum.ScanEvent.IsolationMass);
            // GetComment receives the override string, so with the default setting the text reads
            // "Auto fragmentation ..." rather than naming the scan's method.
            target.Comment = writePufComment ? GetComment(target, spectrum, overrideFragmenttationMethod) : string.Format("Scan {0}", spectrum.Header.SpectrumIdentifiers.First().ScanNumber);

            // All precursor masses share one mass type, chosen by GetMassType, and are numbered
            // from 1 in centroid order.
            var ms1Spectrum = new InstrumentData.Spectrum(1);
            int monoisotopicPeakIndex = 1;
            foreach (var peakCentroid in spectrum.Precursor.MonoisotopicPeakCentroids)
            {
                var neutralMass = new InstrumentData.NeutralMass(Utility.ConvertMzToMass(peakCentroid.Position, (int)peakCentroid.Charge), peakCentroid.Intensity);
                neutralMass.MassType = GetMassType(spectrum);
                neutralMass.Id = monoisotopicPeakIndex++;
                // The charge-state observation is created for every centroid, but only a nonzero
                // mass is mapped onto the target.
                var chargeStateObservation = neutralMass.CreateAndAddChargeStateObservation(ms1Spectrum);
                if (neutralMass.Mass != 0.0)
                {
                    target.CreateAndAddMapping(ms1Spectrum, neutralMass, chargeStateObservation);
                }
            }

            // fragmentation spectrum
            int peakIndex = 1;
            var ms2Spectrum = new InstrumentData.Spectrum(2);
            // With Auto, the scan's activation type decides, and activation types outside the five
            // that ConvertToFragmentationMethodId handles throw. An override makes a
            // string-to-enum-to-string round trip, e.g. "HCD" to HCD to "HCD"; any string outside
            // the eight known names throws in ConvertOverrideToFragmentationMethod.
            ms2Spectrum.FragmentationMethodId =
                overrideFragmenttationMethod == FragmentationMethodType.Auto
                   ? ConvertToFragmentationMethodId(spectrum.ScanEvent.ActivationTypes) // do not do .ToString() for height performance.
                   : ConvertToSelectedFragmentationMethodId(ProteomeDiscovererUtility.ConvertOverrideToFragmentationMethod(overrideFragmenttationMethod));
            // Every fragment centroid is converted as charge 1, numbered from 1 and mapped, with
            // no zero-mass check as in the MS1 loop.
            foreach (var peakCentroid in spectrum.PeakCentroids)
            {
                var fragment = new InstrumentData.NeutralMass(Utility.ConvertMzToMass(peakCentroid.Position, 1), peakCentroid.Intensity, peakIndex++);
                var chargeStateObservation = fragment.CreateAndAddChargeStateObservation(ms2Spectrum);
                target.CreateAndAddMapping(ms2Spectrum, fragment, chargeStateObservation);
            }

            return target;
        }


        /// <summary>
        /// Prefers the precursor spectrum's identifiers for the retention-time range and MS1 scan
        /// list. Example: "HCD fragmentation for precursor at m/z 850.4 from retention time (min)
        /// 10.1-10.3 [ms1 scans: 100, 101; ms2 scans: 102] with ... detection." If the precursor
        /// has no identifiers, the MS2 identifiers supply the times and the MS1 list reads "None".
        /// </summary>
        private static string GetComment(Target target, global::Thermo.Magellan.MassSpec.MassSpectrum spectrum, string fragMethod)
        {
            string ms1ScanNumbersString = string.Join(", ", spectrum.Precursor.Header.SpectrumIdentifiers.Select(x => x.ScanNumber));
            string ms2ScanNumbersString = string.Join(", ", spectrum.Header.SpectrumIdentifiers.Select(x => x.ScanNumber)); // do not call .ToArray() since .Join can accept IEnumerable<T>;
            // An empty join result means the precursor has no identifiers; First() and Last() on
            // that empty list would throw, so the MS2 branch below is used instead.
            if (!string.IsNullOrEmpty(ms1ScanNumbersString))
                return string.Format("{0} fragmentation for precursor at m/z {1} from retention time (min) {2}-{3} [ms1 scans: {4}; ms2 scans: {5}] with {6} detection.", fragMethod, target.Mz, spectrum.Precursor.Header.SpectrumIdentifiers.First().RetentionTime, spectrum.Precursor.Header.SpectrumIdentifiers.Last().RetentionTime, ms1ScanNumbersString, ms2ScanNumbersString, spectrum.ScanEvent.MassAnalyzer);
            return string.Format("{0} fragmentation for precursor at m/z {1} from retention time (min) {2}-{3} [ms1 scans: None ; ms2 scans: {4}] with {5} detection.", fragMethod, target.Mz, spectrum.Header.SpectrumIdentifiers.First().RetentionTime, spectrum.Header.SpectrumIdentifiers.Last().RetentionTime, ms2ScanNumbersString, spectrum.ScanEvent.MassAnalyzer);
        }

        /// <summary>
        /// Maps a FragmentationMethodType string to the matching enum member. "Auto" and any
        /// unknown string throw ArgumentOutOfRangeException, so callers must handle Auto
        /// themselves, as CreateTarget does.
        /// </summary>
        public static FragmentationMethodStateSelection ConvertOverrideToFragmentationMethod(string overrideToFragmentationMethod)
        {
            switch (overrideToFragmentationMethod)
            {
                case FragmentationMethodType.CID:
                    return FragmentationMethodStateSelection.CID;
                case FragmentationMethodType.ECD:
                    return FragmentationMethodStateSelection.ECD;
                case FragmentationMethodType.ETD:
                    return FragmentationMethodStateSelection.ETD;
                case FragmentationMethodType.HCD:
                    return FragmentationMethodStateSelection.HCD;
                case FragmentationMethodType.IRMPD:
                    return FragmentationMethodStateSelection.IRMPD;
                case FragmentationMethodType.SID:
                    return FragmentationMethodStateSelection.SID;
                case FragmentationMethodType.UVPD:
                    return FragmentationMethodStateSelection.UVPD;
                case FragmentationMethodType.EThcD:
                    return FragmentationMethodStateSelection.EThcD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ConvertOverrideToFragmentationMethod));
            }
        }

        /// <summary>
        /// A single processor always gives 1. Otherwise High gives processors - 1, Medium gives
        /// processors / 2 (integer division), Low gives 1, and any other string falls back to High.
        /// With 8 cores: High 7, Medium 4, Low 1. With 3 cores, Medium gives 1.
        /// </summary>
        public static ParallelOptions GetParallelOptions(string threads)
        {
            int processors = Utility.GetProcessorCount();

            if (processors == 1)
                    return new ParallelOptions
                    {
                        MaxDegreeOfParallelism = 1
                    };

            // More the cores more the threads used during parallel processing
            if (threads == ThreeThreadState.High)
                return new ParallelOptions
                {
                    MaxDegreeOfParallelism = processors - 1
                };

            if (threads == ThreeThreadState.Medium)
                return new ParallelOptions
                {
                    MaxDegreeOfParallelism = processors / 2
                };

            if (threads == ThreeThreadState.Low)
                return new ParallelOptions
                {
                    MaxDegreeOfParallelism = 1
                };

            // High is the default thread value for the Node
            return new ParallelOptions
            {
                MaxDegreeOfParallelism = processors - 1
            };
        }

        /// <summary>
        /// First loop: finds the first i for which "{Name}-0{i}.msf" is missing and uses i - 1 as
        /// the decorator. Example: WF-01.msf and WF-02.msf exist but WF-03.msf does not, so the
        /// decorator is "2". Second loop: returns the first missing "WF-02_{suffix}_{i}.puf". If
        /// WF-01.msf is missing the decorator is empty, giving "WF_{suffix}_1.puf". The "-0" is
        /// literal, so i = 12 looks for "WF-012.msf".
        /// </summary>
        public static string DeterminePufOutputPath(string pufFileName, global::Thermo.Magellan.BL.Data.IWorkflow workflow)
        {
            var studyDirectory = workflow.AnalysisDefinition.StudyDefinition.Directory;

            string fileNameDecorator = "";

            // Returns null only if every candidate number up to int.MaxValue already exists.
            for (int i = 1; i < int.MaxValue; i++) //determine the next available number for a file name for the exported puf file
            {
                if (!File.Exists(Path.Combine(studyDirectory, $"{workflow.Name}-0{i}.msf")))
                {
                    var suggestedNumber = i - 1;
                    if (suggestedNumber == 0)
                    {
                        fileNameDecorator = "";
                        break;
                    }

                    fileNameDecorator = Convert.ToString(suggestedNumber);
                    break;
                }
            }

            for (int i = 1; i < int.MaxValue; i++) //determine the next available number for a file name for the exported puf file
            {
                string exportFilePath;

                if (string.IsNullOrEmpty(fileNameDecorator))
                {
                    exportFilePath = Path.Combine(studyDirectory, $"{workflow.Name}_{pufFileName}_{i}.puf");
                    if (!File.Exists(exportFilePath)) return exportFilePath;
                }
                else
                {
                    exportFilePath = Path.Combine(studyDirectory, $"{workflow.Name}-0{fileNameDecorator}_{pufFileName}_{i}.puf");
                    if (!File.Exists(exportFilePath)) return exportFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Same numbering scheme as DeterminePufOutputPath, but without a suffix, e.g.
        /// "WF-02_1.puf" or "WF_1.puf".
        /// </summary>
        public static string DetermineNextPufOutputPath(global::Thermo.Magellan.BL.Data.IWorkflow workflow)
        {
            var studyDirectory = workflow.AnalysisDefinition.StudyDefinition.Directory;

            string fileNameDecorator = "";

            for (int i = 1; i < int.MaxValue; i++) //determine the next available number for a file name for the exported puf file
            {
                if (!File.Exists(Path.Combine(studyDirectory, $"{workflow.Name}-0{i}.msf")))
                {
                    var suggestedNumber = i - 1;
                    if (suggestedNumber == 0)
                    {
                        fileNameDecorator = "";
                        break;
                    }

                    fileNameDecorator = Convert.ToString(suggestedNumber);
                    break;
                }
            }

            for (int i = 1; i < int.MaxValue; i++) //determine the next available number for a file name for the exported puf file
            {
                string exportFilePath;

                // The decorator is never null here, so comparing with "" matches the IsNullOrEmpty
                // check in DeterminePufOutputPath.
                if (fileNameDecorator == "")
                {
                    exportFilePath = Path.Combine(studyDirectory, $"{workflow.Name}_{i}.puf");
                    if (!File.Exists(exportFilePath)) return exportFilePath;
                }
                else
                {
                    exportFilePath = Path.Combine(studyDirectory, $"{workflow.Name}-0{fileNameDecorator}_{i}.puf");
                    if (!File.Exists(exportFilePath)) return exportFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// The intact mass type follows whether the precursor spectrum holds profile points: profile
        /// data gives average intact masses, centroids monoisotopic ones (as in CreatePufExperiment).
        /// </summary>
        private static MassType GetMassType(global::Thermo.Magellan.MassSpec.MassSpectrum spectrum)
        {
            return spectrum.Precursor.PrecursorSpectrum.HasProfilePoints
                ? MassType.Average
                : MassType.Monoisotopic;
        }

        /// <summary>
        /// Only CID, ECD, ETD, HCD and EThcD are mapped; any other ActivationTypes value throws
        /// ArgumentOutOfRangeException, which makes CreateTarget fail in Auto mode for such scans.
        /// </summary>
        private static string ConvertToFragmentationMethodId(this ActivationTypes activationTypes)
        {
            switch (activationTypes)
            {
                case ActivationTypes.CID:
                    return FragmentationMethodType.CID;
                case ActivationTypes.ECD:
                    return FragmentationMethodType.ECD;
                case ActivationTypes.ETD:
                    return FragmentationMethodType.ETD;
                case ActivationTypes.HCD:
                    return FragmentationMethodType.HCD;
                case ActivationTypes.EThcD:
                    return FragmentationMethodType.EThcD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(activationTypes));
            }
        }

        /// <summary>
        /// Maps all eight concrete selections to their strings; Auto, or any value not listed,
        /// throws.
        /// </summary>
        private static string ConvertToSelectedFragmentationMethodId(this FragmentationMethodStateSelection activationTypes)
        {
            switch (activationTypes)
            {
                case FragmentationMethodStateSelection.CID:
                    return FragmentationMethodType.CID;
                case FragmentationMethodStateSelection.ECD:
                    return FragmentationMethodType.ECD;
                case FragmentationMethodStateSelection.ETD:
                    return FragmentationMethodType.ETD;
                case FragmentationMethodStateSelection.HCD:
                    return FragmentationMethodType.HCD;
                case FragmentationMethodStateSelection.IRMPD:
                    return FragmentationMethodType.IRMPD;
                case FragmentationMethodStateSelection.SID:
                    return FragmentationMethodType.SID;
                case FragmentationMethodStateSelection.UVPD:
                    return FragmentationMethodType.UVPD;
                case FragmentationMethodStateSelection.EThcD:
                    return FragmentationMethodType.EThcD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(activationTypes));
            }
        }
    }
}
