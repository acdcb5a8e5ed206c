/*
 * Groups one m/z value with the averaged precursor scan data and the averaged fragment scan data
 * for it. Only Mz and PeakDataType can be reassigned after construction.
 */
using System.Collections.Generic;

namespace TopDown.Deconvolution
{
    public class AveragedData
    {
        public AveragedData(double mz, AveragedScanDataPair precursorAveragedData, IEnumerable<AveragedScanDataPair> fragmentAveragedDatas)
        {
            FragmentAveragedDatas = fragmentAveragedDatas;
            PrecursorAveragedData = precursorAveragedData;
            Mz = mz;
        }
        public double Mz { get; set; }
        public AveragedScanDataPair PrecursorAveragedData { get; private set; }
        public IEnumerable<AveragedScanDataPair> FragmentAveragedDatas { get; private set; }
        public PeakDataType PeakDataType { get; set; }
    }
}
