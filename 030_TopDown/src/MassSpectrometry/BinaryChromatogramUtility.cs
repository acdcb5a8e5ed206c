/*
 * Turns a binary chromatogram into time, scan and intensity data. Each data array is decoded
 * through the spectrum decoder according to its type. The time and intensity arrays are required,
 * while the scan-number array is optional and narrowed to integers.
 */
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.MassSpectrometry;

public static class BinaryChromatogramUtility
{
    public class MissingDataArrayException : TopDownException
    {
        public MissingDataArrayException(DataArrayType dataArrayType)
            : base($"Failed to find data array of type {dataArrayType}")
        {
        }
    }

    public static ITimeScanIntensityData GetChromatogram(this IBinaryChromatogram chromatogram)
    {
        double[] times = null;
        double[] intensities = null;
        int[] scans = null;
        // If two arrays share a type, the later one wins, and arrays of any other type are
        // ignored.
        foreach (var array in chromatogram.DataArrays)
        {
            if (array.DataArrayType == DataArrayType.Time)
            {
                times = BinarySpectrumUtility.ProcessArray(array);
            }
            else if (array.DataArrayType == DataArrayType.Intensity)
            {
                intensities = BinarySpectrumUtility.ProcessArray(array);
            }
            else if (array.DataArrayType == DataArrayType.ScanNumber)
            {
                scans = ProcessArray(array);
            }
        }

        if (times == null)
        {
            throw new MissingDataArrayException(DataArrayType.Time);
        }

        if (intensities == null)
        {
            throw new MissingDataArrayException(DataArrayType.Intensity);
        }

        // scans may still be null here when the chromatogram had no scan-number array.
        return new TimeScanIntensityData(times, scans, intensities, chromatogram.TraceType);
    }

    private static int[] ProcessArray(IBinarySpectrumDataArray array)
    {
        // The cast truncates each decoded double toward zero, so 12.9 becomes 12.
        return Utility.ConvertAll<double, int>(BinarySpectrumUtility.ProcessArray(array), x => (int)x);
    }
}
