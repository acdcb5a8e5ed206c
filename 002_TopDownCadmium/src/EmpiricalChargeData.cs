/*
 * Builds a set of empirical per-charge slope models from several sources: a calibration file read
 * by CalibrationFileParser, delimited text files, parsed charge states, or dictionaries that map
 * charge to slopes. Each factory makes one EmpiricalSingleChargeData per charge group, in the
 * order the source enumerates them. SingleChargeDatas is set only by these factories.
 */
using TopDown.Collections;
using TopDown.Cadmium.IO;
using MathNet.Numerics.Statistics;
using System.Collections.Concurrent;
namespace TopDown.Cadmium;

public class EmpiricalChargeData : IChargeData
{
    public IList<ISingleChargeData> SingleChargeDatas { get; private set; }

    public static EmpiricalChargeData CreateFromCalibrationFile(string filePath)
    {
        var parser = new CalibrationFileParser();
        var chargeStates = parser.Parse(filePath);
        return CreateFromChargeStates(chargeStates);
    }

    [Obsolete("Please use CalibrationFileParser instead.")]
    public static EmpiricalChargeData CreateFromCSVs(IEnumerable<string> files, char separator)
    {
        IDictionary<int, IList<double>> slopesDict = new Dictionary<int, IList<double>>();
        foreach (var file in files)
        {
            using var reader = new StreamReader(file);
            // The first line must be a header with columns named Slope and Charge. Their positions
            // are used for every later row of that file.
            var header = reader.ReadLine().Split(separator);
            var slopeIdx = header.IndexOf("Slope");
            var chargeIdx = header.IndexOf("Charge");
            // Rows are read until the reader has no more characters. Values from all files are
            // pooled per charge, so the same charge appearing in two files forms one group.
            while (reader.Peek() != -1)
            {
                var tokens = reader.ReadLine().Split(separator);
                var slope = Convert.ToDouble(tokens[slopeIdx]);
                var charge = Convert.ToInt32(tokens[chargeIdx]);
                if (!slopesDict.ContainsKey(charge))
                {
                    slopesDict.Add(charge, new List<double>());
                }
                slopesDict[charge].Add(slope);
            }
        }
        return CreateFromDictionary(slopesDict);
    }

    public static EmpiricalChargeData CreateFromChargeStates(ICollection<CalibrationChargeState> chargeStates)
    {
        IList<ISingleChargeData> singleChargeDatas = new List<ISingleChargeData>();
        foreach (var item in chargeStates)
        {
            // With two or more ions, the distribution is built from the individual slopes. With no
            // ions, one ion or a null list, the state's stored mean slope and standard deviation
            // are used instead.
            if (item.Ions?.Count > 1)
            {
                var slopes = item.Ions.Select(x => x.Slope).ToList();
                var d = new EmpiricalSingleChargeData(item.Charge, slopes);
                singleChargeDatas.Add(d);
            }
            else
            {
                var d = new EmpiricalSingleChargeData(item.Charge, item.MeanSlope, item.StandardDeviation);
                singleChargeDatas.Add(d);
            }
        }
        return new EmpiricalChargeData()
        {
            SingleChargeDatas = singleChargeDatas
        };
    }

    public static EmpiricalChargeData CreateFromDictionary(IDictionary<int, IList<double>> slopes)
    {
        IList<ISingleChargeData> result = new List<ISingleChargeData>();
        foreach (var item in slopes)
        {
            var slopeData = new EmpiricalSingleChargeData(item.Key, item.Value);
            result.Add(slopeData);
        }
        return new EmpiricalChargeData()
        {
            SingleChargeDatas = result
        };
    }

    public static EmpiricalChargeData CreateFromDictionary(MultiValueDictionary<int, double> slopes)
    {
        IList<ISingleChargeData> result = new List<ISingleChargeData>();
        foreach (var item in slopes)
        {
            // The slopes are read back from the dictionary by key, not from the enumerated entry.
            var chargeSlopes = slopes[item.Key].ToList();
            var slopeData = new EmpiricalSingleChargeData(item.Key, chargeSlopes);
            result.Add(slopeData);
        }
        return new EmpiricalChargeData()
        {
            SingleChargeDatas = result
        };
    }
}
