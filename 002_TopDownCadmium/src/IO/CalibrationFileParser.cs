/*
 * Reads a comma-separated calibration file into one CalibrationChargeState per charge. The header
 * decides the mode. With a StandardDeviation column, each row is already a per-charge summary, and
 * a repeated charge is rejected. Without that column, each row is one ion: rows are grouped by
 * charge, and each group's slope mean and standard deviation are computed, with a lone ion falling
 * back to its slope divided by a ratio. The two records at the end carry the result.
 */
using TopDown.Tools;
using System.IO;
using MathNet.Numerics.Statistics;

namespace TopDown.Cadmium.IO;

public class CalibrationFileParser
{
    /// <summary>
    /// Default divisor for charge states backed by a single ion: a slope of 50 gets a standard
    /// deviation of 50 / 25 = 2.
    /// </summary>
    public const double FallbackMeanStdDevRatio = 25.0;

    public ICollection<CalibrationChargeState> Parse(string filePath, double fallbackMeanStdDevRatio = FallbackMeanStdDevRatio)
    {
        var calibrationData = new List<CalibrationChargeState>();

        // Header Line
        using (var reader = new StreamReader(filePath))
        {
            var headerLine = reader.ReadLine();
            // A file with no lines at all gives a null header and is rejected here.
            if (headerLine == null) 
            {
                throw new Exception("Calibration file must have at least one line.");
            }

            var headerParts = headerLine.Split(',');
            
            // The checks below treat -1 as an absent column; m/z and StandardDeviation are
            // optional, while Slope and Charge are required.
            int mzIndex = CadmiumUtility.IndexOf(headerParts, "m/z");
            int slopeIndex = CadmiumUtility.IndexOf(headerParts, "Slope");
            int chargeIndex = CadmiumUtility.IndexOf(headerParts, "Charge");
            int stdDevIndex = CadmiumUtility.IndexOf(headerParts, "StandardDeviation");

            if (slopeIndex == -1 || chargeIndex == -1)
            {
                throw new Exception("Calibration file must have 'Slope' and 'Charge' columns.");
            }

            // Aggregated output.
            if (stdDevIndex != -1)
            {
                // Pre-aggregated rows: each line already is a charge state, so a repeated charge
                // throws instead of being merged.
                var charges = new HashSet<int>();
                while (reader.Peek() != -1)
                {
                    var line = reader.ReadLine();
                    if (line == null) throw new Exception("Line cannot be null.");

                    var parts = line.Split(',');

                    // InvariantCulture makes '.' the decimal separator in any locale; a
                    // non-numeric field throws from Convert, and a row with fewer fields than a
                    // column index throws IndexOutOfRangeException.
                    double slope = Convert.ToDouble(parts[slopeIndex], System.Globalization.CultureInfo.InvariantCulture);
                    int charge = Convert.ToInt32(parts[chargeIndex], System.Globalization.CultureInfo.InvariantCulture);
                    double stdDev = Convert.ToDouble(parts[stdDevIndex], System.Globalization.CultureInfo.InvariantCulture);

                    if (charges.Contains(charge))
                    {
                        throw new Exception("Multiple charge states with the same charge.");
                    }
                    charges.Add(charge);

                    calibrationData.Add(new CalibrationChargeState(charge, slope, stdDev));
                }
            }
            else
            {
                // Per-ion rows, collected by charge so that each charge's slopes can be summarised
                // after the whole file is read.
                var calibrationIonsByChargeState = new Dictionary<int, IList<CalibrationIon>>();
                while (reader.Peek() != -1)
                {
                    var line = reader.ReadLine();
                    
                    if (line == null) throw new Exception("Line cannot be null.");

                    var parts = line.Split(',');

                    // Without an m/z column, every ion is stored with Mz 0.
                    var mz = mzIndex != -1 ? Convert.ToDouble(parts[mzIndex], System.Globalization.CultureInfo.InvariantCulture) : 0;
                    double slope = Convert.ToDouble(parts[slopeIndex], System.Globalization.CultureInfo.InvariantCulture);
                    int charge = Convert.ToInt32(parts[chargeIndex], System.Globalization.CultureInfo.InvariantCulture);

                    if(!calibrationIonsByChargeState.ContainsKey(charge))
                        calibrationIonsByChargeState.Add(charge, new List<CalibrationIon>());

                    calibrationIonsByChargeState[charge].Add(new CalibrationIon(mz, slope));
                }

                foreach ((int chargeState, IList<CalibrationIon> ions) in calibrationIonsByChargeState)
                {
                    // One sample gives no spread, so the ratio supplies it: slope 100 with the
                    // default ratio gives 100 / 25 = 4, and Ions stays null.
                    if (ions.Count == 1)
                    {
                        var calibrationIon = ions[0];
                        calibrationData.Add(new CalibrationChargeState(chargeState, calibrationIon.Slope, calibrationIon.Slope / fallbackMeanStdDevRatio));
                    }
                    else
                    {
                        (double meanSlope, double slopeStandardDev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(ions.Select(x => x.Slope));
                        // A NaN deviation, for example from a NaN slope, is rejected rather than
                        // stored.
                        if(double.IsNaN(slopeStandardDev))
                            throw new Exception($"Standard Deviation could not be calculated for charge state +'{chargeState}'.");
                        // Only multi-ion charge states keep their ion list.
                        calibrationData.Add(new CalibrationChargeState(chargeState, meanSlope, slopeStandardDev, ions));
                    }
                }
            }
        }

        // A file with a header but no data rows returns an empty collection.
        return calibrationData;
    }
}

public record CalibrationChargeState(int Charge, double MeanSlope, double StandardDeviation, ICollection<CalibrationIon>? Ions = null);

public record CalibrationIon(double Mz, double Slope);
