/*
 * Renders scan filter rules as a single space-separated string. Tokens appear in a fixed order:
 * detector, polarity, peak type, the fixed source "ESI", scan mode, source fragmentation energy,
 * MS level, one block per precursor, and the m/z range. Absent or unrecognised optional values add
 * no token, so the string length varies with what the rule specifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing
{
    public static class ScanFilterUtility
    {
        //https://sashimi.wordpress.com/tag/scan-filter-strings/
        public static string WriteString(this IScanFilterRules scanFilter)
        {
            if (scanFilter is null)
            {
                throw new ArgumentException("Scan filter cannot be null.");
            }

            var scanFilterStrings = new List<string>();

            // A null detection type, or any value other than these three, produces no detector
            // token.
            switch (scanFilter.DetectionType)
            {
                case DetectionType.FourierTransform:
                    scanFilterStrings.Add("FTMS");
                    break;
                case DetectionType.IonTrap:
                    scanFilterStrings.Add("ITMS");
                    break;
                case DetectionType.TimeOfFlight:
                    // https://github.com/compomics/ThermoRawFileParser/blob/master/ThermoRawFileParser/Writer/MgfSpectrumWriter.cs
                    scanFilterStrings.Add("TOF");
                    break;
            }

            // Polarity is always written, as "-" for negative mode and "+" otherwise.
            scanFilterStrings.Add(scanFilter.IsNegativeMode ? "-" : "+");

            var peakType = scanFilter.PeakDataType switch
            {
                PeakDataType.Profile => "p",
                PeakDataType.Centroid => "c",
                _ => null
            };
            if (peakType is not null)
            {
                scanFilterStrings.Add(peakType);
            }

            scanFilterStrings.Add("ESI");

            // ScanMode.Unknown is left out, as is a missing mode.
            var scanModeString = scanFilter?.ScanMode is not null && scanFilter.ScanMode != ScanMode.Unknown ? scanFilter?.ScanMode?.ToString() : null;
            if (scanModeString is not null)
            {
                scanFilterStrings.Add(scanModeString);
            }

            // A null or non-positive energy adds no sid token; a positive one uses the N2 number
            // format.
            if (scanFilter?.SourceFragmentationEnergy > 0)
            {
                scanFilterStrings.Add($"sid={scanFilter.SourceFragmentationEnergy:N2}");
            }

            // Level 1 becomes "ms"; any other level is appended, so 2 becomes "ms2".
            var level = scanFilter?.Level == 1 ? "ms" : "ms" + scanFilter?.Level;
            scanFilterStrings.Add(level);

            if (scanFilter?.Precursors?.Any() == true)
            {
                // Sorting by method id, collision energy and reaction time makes the output
                // independent of the list order of the precursors. Precursors with a null or empty
                // method id are skipped entirely.
                foreach (var precursor in scanFilter.Precursors.OrderBy(x => x.FragmentationMethodId).ThenBy(x => x.CollisionEnergy).ThenBy(x => x.ReactionTime))
                {
                    if (string.IsNullOrEmpty(precursor.FragmentationMethodId) == false)
                    {
                        string fragString;
                        // A method id that counts as both collision- and electron-based yields two
                        // blocks for the same target; only "ETciD" and "EThcD" are mapped, and any
                        // other such id throws NotSupportedException.
                        if (FragmentationMethod.IsCollisionBasedFragmentation(precursor.FragmentationMethodId)
                            && FragmentationMethod.IsElectronBasedFragmentation(precursor.FragmentationMethodId))
                        {
                            // These are two complete scan blocks that are acquired periodically in a stepped CID-ETD event.  
                            var collisionMode = precursor.FragmentationMethodId switch
                            {
                                "ETciD" => "cid",
                                "EThcD" => "hcd",
                                _ => throw new NotSupportedException(precursor.FragmentationMethodId)
                            };
                            fragString = $"{precursor.TargetMz:F4}@etd{precursor.ReactionTime:F2} {precursor.TargetMz:F4}@{collisionMode}{precursor.CollisionEnergy:F2}";
                        }
                        else
                        {
                            fragString = $"{precursor.TargetMz:F4}@{precursor.FragmentationMethodId.ToLower()}{(precursor.CollisionEnergy ?? precursor.ReactionTime):F2}";
                        }
                        scanFilterStrings.Add(fragString);
                    }
                }
            }

            // mz range
            var mzRange = scanFilter?.MzRange;
            if (mzRange is not null)
            {
                // With Min 400 and Max 2000 this yields "[400.0000-2000.0000]".
                var scanRange = $"[{scanFilter?.MzRange?.Min:F4}-{scanFilter?.MzRange?.Max:F4}]";
                scanFilterStrings.Add(scanRange);
            }

            return string.Join(" ", scanFilterStrings);
        }
    }
}
