/*
 * Pairs a CIP with its frequency and optional peak metadata, and moves it to and from
 * tab-separated text. The first line lists seven column names followed by label/value pairs for
 * the metadata, so readers find each value by its label and take the field after it. WriteFile
 * adds one row per time point, while WriteFileNoData and ReadFileNoData deal with the header
 * alone. WriteCIPSummary runs ReadFileNoData over every file in each subdirectory and writes one
 * line per file. ReadCIPSummary parses those lines back by column position.
 */
using TopDown.Collections;
using System.Numerics;

namespace TopDown.Cadmium
{
    public class CIPWithMetaData
    {
        /// <summary>
        /// Used alone, this leaves Mz, Intensity, Noise, Baseline and Resolution at 0.
        /// </summary>
        public CIPWithMetaData(CIP cip, double frequency)
        {
            CIP = cip;
            Frequency = frequency;
        }

        public CIPWithMetaData(CIP cip, double frequency, double mz, double intensity, double noise, double baseline, double resolution) : this(cip, frequency)
        {
            Mz = mz;
            Intensity = intensity;
            Noise = noise;
            Baseline = baseline;
            Resolution = resolution;
        }

        public CIP CIP { get; private set; }

        public double Frequency { get; private set; }

        public double Mz { get; private set; }

        public double Intensity { get; private set; }

        public double Noise { get; private set; }

        public double Baseline { get; private set; }

        public double Resolution { get; private set; }

        public static void WriteFile(CIPWithMetaData cip, string fileLocation)
        {
            using var streamWriter = new StreamWriter(fileLocation);
            var allHeader = new[] { "Time", "Real", "Imaginary", "Magnitude", "Phase", "Derivative", "Second Derivative" };
            // A flat array of alternating labels and values; ReadFile relies on each value
            // directly following its label. The last entry indexes Values at IndexOfToD, so the
            // CIP must hold a value at that index to be written.
            var metaDataHeader = new object[] { "ToD", cip.CIP.TimeOfDeath, "Slope", cip.CIP.Slope, "SlopeRSquared", cip.CIP.SlopeRSquared, "Frequency", cip.Frequency, "m/z", cip.Mz, "Intensity", cip.Intensity, "Noise", cip.Noise, "Baseline", cip.Baseline, "Resolution", cip.Resolution, "Real R Squared", cip.CIP.RealRSquared, "Imaginary R Squared", cip.CIP.ImaginaryRSquared, "Derivative R Squared", cip.CIP.DerivativeRSquared, "Second Derivative R Squared", cip.CIP.SecondDerivativeRSquared, "Phase at TOD", cip.CIP.Values[cip.CIP.IndexOfToD].Phase };

            // For example the line starts "Time", "Real", … "Second Derivative", "ToD", then the
            // time-of-death value, each separated by tabs.
            streamWriter.WriteLine(string.Join("\t", allHeader.Concat(metaDataHeader)));

            for (int i = 0; i < cip.CIP.Length; ++i)
            {
                // When Derivative or SecondDerivative is null the element is null, and string.Join
                // writes an empty field, so every row keeps seven columns.
                var lineData = new object[] { 
                    cip.CIP.Time[i], 
                    cip.CIP.Values[i].Real, 
                    cip.CIP.Values[i].Imaginary, 
                    cip.CIP.Values[i].Magnitude, 
                    cip.CIP.Values[i].Phase, 
                    cip.CIP.Derivative?[i],
                    cip.CIP.SecondDerivative?[i],
                };

                streamWriter.WriteLine(string.Join("\t", lineData));
            }
        }

        /// <summary>
        /// Writes the same header line as WriteFile but no data rows.
        /// </summary>
        public static void WriteFileNoData(CIPWithMetaData cip, string fileLocation)
        {
            using var streamWriter = new StreamWriter(fileLocation);
            var allHeader = new[] { "Time", "Real", "Imaginary", "Magnitude", "Phase", "Derivative", "Second Derivative" };
            var metaDataHeader = new object[] { "ToD", cip.CIP.TimeOfDeath, "Slope", cip.CIP.Slope, "SlopeRSquared", cip.CIP.SlopeRSquared, "Frequency", cip.Frequency, "m/z", cip.Mz, "Intensity", cip.Intensity, "Noise", cip.Noise, "Baseline", cip.Baseline, "Resolution", cip.Resolution, "Real R Squared", cip.CIP.RealRSquared, "Imaginary R Squared", cip.CIP.ImaginaryRSquared, "Derivative R Squared", cip.CIP.DerivativeRSquared, "Second Derivative R Squared", cip.CIP.SecondDerivativeRSquared, "Phase at TOD", cip.CIP.Values[cip.CIP.IndexOfToD].Phase };

            streamWriter.WriteLine(string.Join("\t", allHeader.Concat(metaDataHeader)));
        }

        public static CIPWithMetaData ReadFile(string fileLocation)
        {
            using var streamReader = new StreamReader(fileLocation);
            var header = streamReader.ReadLine().Split('\t');

            // IndexOf returns -1 for a missing label, giving index 0, so a file written by
            // WriteFile would have "Time" parsed as a number and throw. The labels ToD through
            // Resolution must therefore be present. Numbers are formatted on write and parsed here
            // with the current culture.
            var todIndex = Array.IndexOf(header, "ToD") + 1;
            var tod = Convert.ToDouble(header[todIndex]);
            var slopeIndex = Array.IndexOf(header, "Slope") + 1;
            var slope = Convert.ToDouble(header[slopeIndex]);
            var slopeRSquaredIndex = Array.IndexOf(header, "SlopeRSquared") + 1;
            var slopeRSquared = Convert.ToDouble(header[slopeRSquaredIndex]);
            var frequencyIndex = Array.IndexOf(header, "Frequency") + 1;
            var frequency = Convert.ToDouble(header[frequencyIndex]);
            var mzIndex = Array.IndexOf(header, "m/z") + 1;
            var mz = Convert.ToDouble(header[mzIndex]);
            var intensityIndex = Array.IndexOf(header, "Intensity") + 1;
            var intensity = Convert.ToDouble(header[intensityIndex]);
            var noiseIndex = Array.IndexOf(header, "Noise") + 1;
            var noise = Convert.ToDouble(header[noiseIndex]);
            var baselineIndex = Array.IndexOf(header, "Baseline") + 1;
            var baseline = Convert.ToDouble(header[baselineIndex]);
            var resolutionIndex = Array.IndexOf(header, "Resolution") + 1;
            var resolution = Convert.ToDouble(header[resolutionIndex]);
            var realRSquaredIndex = Array.IndexOf(header, "Real R Squared") + 1;
            // These two labels are optional: a missing one yields index 0 and the value 0. The
            // derivative R-squared values and the phase are written but not read back.
            var realRSquared = realRSquaredIndex <= 0 ? 0 : Convert.ToDouble(header[realRSquaredIndex]);
            var imaginaryRSquaredIndex = Array.IndexOf(header, "Imaginary R Squared") + 1;
            var imaginaryRSquared = imaginaryRSquaredIndex <= 0 ? 0 : Convert.ToDouble(header[imaginaryRSquaredIndex]);


            IList<double> times = new List<double>();
            IList<Complex> values = new List<Complex>();
            // Only the first three columns (time, real, imaginary) are read. Magnitude, phase and
            // the derivative columns in each row are ignored.
            while (streamReader.Peek() != -1)
            {
                var line = streamReader.ReadLine().Split('\t');
                times.Add(Convert.ToDouble(line[0]));
                values.Add(new Complex(Convert.ToDouble(line[1]), Convert.ToDouble(line[2])));
            }
            var cip = CIP.Create(times.ToArray(), values.ToArray(), slope, tod, slopeRSquared, realRSquared, imaginaryRSquared);

            return new CIPWithMetaData(cip, frequency, mz, intensity, noise, baseline, resolution);
        }

        /// <summary>
        /// Parses the same header but never reads past it, so it also works on files that have data
        /// rows; the CIP is built with empty time and value arrays.
        /// </summary>
        public static CIPWithMetaData ReadFileNoData(string fileLocation)
        {
            using var streamReader = new StreamReader(fileLocation);
            var header = streamReader.ReadLine().Split('\t');

            var todIndex = Array.IndexOf(header, "ToD") + 1;
            var tod = Convert.ToDouble(header[todIndex]);
            var slopeIndex = Array.IndexOf(header, "Slope") + 1;
            var slope = Convert.ToDouble(header[slopeIndex]);
            var slopeRSquaredIndex = Array.IndexOf(header, "SlopeRSquared") + 1;
            var slopeRSquared = Convert.ToDouble(header[slopeRSquaredIndex]);
            var frequencyIndex = Array.IndexOf(header, "Frequency") + 1;
            var frequency = Convert.ToDouble(header[frequencyIndex]);
            var mzIndex = Array.IndexOf(header, "m/z") + 1;
            var mz = Convert.ToDouble(header[mzIndex]);
            var intensityIndex = Array.IndexOf(header, "Intensity") + 1;
            var intensity = Convert.ToDouble(header[intensityIndex]);
            var noiseIndex = Array.IndexOf(header, "Noise") + 1;
            var noise = Convert.ToDouble(header[noiseIndex]);
            var baselineIndex = Array.IndexOf(header, "Baseline") + 1;
            var baseline = Convert.ToDouble(header[baselineIndex]);
            var resolutionIndex = Array.IndexOf(header, "Resolution") + 1;
            var resolution = Convert.ToDouble(header[resolutionIndex]);
            var realRSquaredIndex = Array.IndexOf(header, "Real R Squared") + 1;
            var realRSquared = realRSquaredIndex <= 0 ? 0 : Convert.ToDouble(header[realRSquaredIndex]);
            var imaginaryRSquaredIndex = Array.IndexOf(header, "Imaginary R Squared") + 1;
            var imaginaryRSquared = imaginaryRSquaredIndex <= 0 ? 0 : Convert.ToDouble(header[imaginaryRSquaredIndex]);

            var times = new List<double>();
            IList<Complex> values = new List<Complex>();
            var cip = CIP.Create(times.ToArray(), values.ToArray(), slope, tod, slopeRSquared, realRSquared, imaginaryRSquared);

            return new CIPWithMetaData(cip, frequency, mz, intensity, noise, baseline, resolution);
        }

        /// <summary>
        /// Expects one level of subdirectories under directory, each holding CIP files. The Scan
        /// column is the subdirectory's name, not the file's, and every file found there is parsed
        /// as a CIP file. Files lying directly in directory are not read.
        /// </summary>
        public static void WriteCIPSummary(string directory, string outputFile)
        {
            using var summaryWriter = new StreamWriter(outputFile);

            var header = new[] { "Scan", "M/Z", "Frequency", "Slope", "Slope R Squared", "Time of Death" };
            summaryWriter.WriteLine(string.Join("\t", header));

            var regionDirectories = Directory.EnumerateDirectories(directory);
            foreach (var region in regionDirectories)
            {
                var regionScanNumber = new DirectoryInfo(region).Name;

                foreach (var scanDir in Directory.EnumerateFiles(region))
                {
                    // Despite its name this is a file path.
                    var scan = ReadFileNoData(scanDir);
                    var output = new object[] { regionScanNumber, scan.Mz, scan.Frequency, scan.CIP.Slope, scan.CIP.SlopeRSquared, scan.CIP.TimeOfDeath };
                    summaryWriter.WriteLine(string.Join("\t", output));
                }
            }
        }

        /// <summary>
        /// Skips the header line and reads columns by position in the order WriteCIPSummary writes
        /// them. The scan column must parse as an integer, so the subdirectory names used for the
        /// summary must be numbers.
        /// </summary>
        public static MultiValueDictionary<int, CIPWithMetaData> ReadCIPSummary(string summaryFile)
        {
            var cips = new MultiValueDictionary<int, CIPWithMetaData>();
            using (var reader = new StreamReader(summaryFile))
            {
                reader.ReadLine();
                while (reader.Peek() != -1)
                {
                    var line = reader.ReadLine().Split('\t');
                    var scanNumber = line[0];
                    var mz = line[1];
                    var frequency = line[2];
                    var slope = line[3];
                    var rSquared = line[4];
                    var timeOfDeath = line[5];
                    // Only slope, time of death and slope R-squared survive; the other R-squared
                    // values and the intensity, noise, baseline and resolution are set to 0.
                    var cip = CIP.Create(new double[] { }, new Complex[] { }, Convert.ToDouble(slope), Convert.ToDouble(timeOfDeath), Convert.ToDouble(rSquared), 0, 0);
                    var cipWithMeta = new CIPWithMetaData(cip, Convert.ToDouble(frequency), Convert.ToDouble(mz), 0, 0, 0, 0);
                    cips.Add(Convert.ToInt32(scanNumber), cipWithMeta);
                }
            }

            return cips;
        }
    }
}
