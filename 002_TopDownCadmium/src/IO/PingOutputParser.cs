/*
 * Lazily yields filtered ion rows from every Extracted_Stori*.csv file in a directory, opening
 * each file only as the caller enumerates. Each file's header picks its separator: tab if it
 * contains one, otherwise comma. The header's column count picks a position map, so 26-column and
 * 9-column layouts are both read, while scan, ion number, m/z and frequency stay at columns 0, 1,
 * 3 and 4 in both. A row is kept only if R², lifetime (TOD minus TOB) and slope meet their
 * thresholds.
 */
using System.IO;
using TopDown.Tools;

namespace TopDown.Cadmium.IO;

public class PingOutputParser
{

	/// <summary>
	/// Keyed by the header's column count; a header with any other count throws
	/// KeyNotFoundException at the lookup below.
	/// </summary>
	private Dictionary<int, Dictionary<string, int>> columnMap =
		new Dictionary<int, Dictionary<string, int>>()
		{
			{
				26,
				new Dictionary<string, int>()
				{
					{ "SegNum", 10 },
					{ "Slope", 11 },
					{ "SlopeR2", 12 },
					{ "TOB", 13 },
					{ "TOD", 14 },
					{ "FC Low Mz", 17 },
					{ "FC High Mz", 18 },
				}
			},
			{
				9,
				new Dictionary<string, int>()
				{
					{ "SegNum", 2 },
					{ "Slope", 5 },
					{ "SlopeR2", 6 },
					{ "TOB", 7 },
					{ "TOD", 8 },
				}
			}
		};

	public IEnumerable<PingOutputIon> ParseDirectory(
		DirectoryInfo directoryInfo, double rSquared, double minTimeOfDeath, double minSlope)
    {
	    var separator = '\t';
		var outputFileInfos = directoryInfo.GetFiles("Extracted_Stori*.csv");
        foreach(var outputFileInfo in outputFileInfos)
        {
			using var reader = new StreamReader(File.OpenRead(outputFileInfo.FullName));
			var headerLine = reader.ReadLine();
			
			// An empty file makes headerLine null, and this call then throws.
			if (headerLine.Contains('\t')) 
			{
				separator = '\t';
			} else
			{
				separator = ',';
			}

			var columnLength = headerLine.Split(separator).Length;
			var columnCoords = this.columnMap[columnLength];

            while(!reader.EndOfStream)
            {
	            var line = reader.ReadLine();
				var parts = line.Split(separator);
                // The filter uses double.Parse, which throws on a non-numeric field, while the
                // stored values below go through GetSafe with defaults; e.g. TOB 0.2 and TOD 1.0
                // give a lifetime of 0.8, which passes a minTimeOfDeath of 0.5.
                if(double.Parse(parts[columnCoords["SlopeR2"]]) >= rSquared && 
				   double.Parse(parts[columnCoords["TOD"]]) - double.Parse(parts[columnCoords["TOB"]]) >= minTimeOfDeath &&
				   double.Parse(parts[columnCoords["Slope"]]) >= minSlope)
                {
	                double frequencyCorrectionMzDistance;
	                // Only the 26-column layout has the FC columns; the distance is the high value
	                // minus the low value.
	                if (columnCoords.ContainsKey("FC High Mz"))
	                {
		                var maxFreq = parts[columnCoords["FC High Mz"]].GetSafe(0.0);
		                var minFreq = parts[columnCoords["FC Low Mz"]].GetSafe(0.0);
		                frequencyCorrectionMzDistance = maxFreq - minFreq;
	                }
	                else
	                {
		                frequencyCorrectionMzDistance = 0.0;
	                }

	                // A zero distance, which includes every 9-column row, is stored as null.
	                yield return new PingOutputIon()
	                {
		                ScanNumber = parts[0].GetSafe(0),
		                IonNumber = parts[1].GetSafe(0),
		                SegmentNumber = parts[columnCoords["SegNum"]].GetSafe(0),
		                Mz = parts[3].GetSafe(0.0),
		                Frequency = parts[4].GetSafe(0.0),
		                Slope = parts[columnCoords["Slope"]].GetSafe(0.0),
		                RSquared = parts[columnCoords["SlopeR2"]].GetSafe(0.0),
		                TimeOfBirth = parts[columnCoords["TOB"]].GetSafe(0.0),
		                TimeOfDeath = parts[columnCoords["TOD"]].GetSafe(0.0),
		                FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance == 0 ? null : frequencyCorrectionMzDistance
	                };
                }
            }
       }
    }
}
