/*
 * Reads every file in a directory as tab-separated text and skips each file's header line. It
 * lazily yields a PingOutputIon for each row that passes all three thresholds. Columns 0 to 5 hold
 * scan number, m/z, frequency, slope, R² and time of death.
 */
using System.Collections.Generic;
using System.IO;
using TopDown.Cadmium.IO;
using static TopDown.Tools.Utility;

namespace TopDown.Cadmium.IO
{
    public class TruePositive527Parser
    {
        public IEnumerable<PingOutputIon> ParseDirectory(DirectoryInfo directoryInfo, double rSquared, double minTimeOfDeath, double minSlope)
        {
            var separator = '\t';

            foreach (var file in directoryInfo.GetFiles())
            {
                using (var sr = new StreamReader(File.OpenRead(file.FullName)))
                {
                    // Skip Header
                    sr.ReadLine();

                    // Read File
                    while (!sr.EndOfStream)
                    {
                        var split = sr.ReadLine().Split(separator);

                        // Each comparison is strictly greater than, so a row with R² exactly equal
                        // to rSquared, for example 0.9 against 0.9, is skipped. These three fields
                        // use double.Parse, while the fields copied below use GetSafe.
                        if (double.Parse(split[4]) > rSquared && double.Parse(split[5]) > minTimeOfDeath && double.Parse(split[3]) > minSlope)
                        {
                            // The ion number, segment number and time of birth are not read from
                            // the file and are always 0.
                            yield return new PingOutputIon()
                            {
                                ScanNumber = GetSafe<int>(split[0]),
                                IonNumber = 0,
                                SegmentNumber = 0,
                                Mz = GetSafe<double>(split[1]),
                                Frequency = GetSafe<double>(split[2]),
                                Slope = GetSafe<double>(split[3]),
                                RSquared = GetSafe<double>(split[4]),
                                TimeOfBirth = 0,
                                TimeOfDeath = GetSafe<double>(split[5]),

                            };
                        }
                    }
                }

            }
        }
    }
}
