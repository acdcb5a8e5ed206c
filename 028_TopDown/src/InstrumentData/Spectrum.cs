using System.Collections.Generic;
using System.Linq;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// A (possibly averaged) spectrum made from one or more scans, with its stored data arrays
    /// </summary>
    public class Spectrum : ISpectrumSummary
    {
        public Spectrum()
        {
            ScanHeaders = new List<IScanHeaderSummary>();
            DataArrays = new List<SpectrumDataArray>();
        }

        public Spectrum(int level)
            : this()
        {
            Level = level;
        }

        public Spectrum(SpectrumType spectrumType)
            : this((int)spectrumType)
        {
        }

        public virtual int Id { get; set; }

        /// <summary>
        /// MS level (1 for precursors)
        /// </summary>
        public virtual int Level { get; set; }

        public virtual string FragmentationMethodId { get; set; }

        public virtual DetectionType DetectionType { get; set; }

        public virtual ICollection<IScanHeaderSummary> ScanHeaders { get; set; }

        public virtual ICollection<SpectrumDataArray> DataArrays { get; set; }

        /// <summary>
        /// A spectrum that carries only its identifier (a reference to one already stored)
        /// </summary>
        public static Spectrum CreateDummy(int id)
        {
            return new Spectrum { Id = id };
        }

        public virtual void AddScanHeader(IScanHeaderSummary scanHeader)
        {
            ScanHeaders.Add(scanHeader);
        }

        public virtual bool ContainsScanHeader(int scanIndex)
        {
            return ScanHeaders.Any(x => x.ScanIndex == scanIndex);
        }

        public virtual void AddDataArray(SpectrumDataArray dataArray)
        {
            DataArrays.Add(dataArray);
        }

        /// <summary>
        /// Stores the spectrum's m/z and intensity values as zlib-compressed doubles (the form the
        /// viewer reads back).
        /// </summary>
        public virtual void AddSpectrumData(TopDown.Deconvolution.IMzSpectrum spectrum)
        {
            AddDataArray(new SpectrumDataArray(TopDown.DataArrayType.Mz, TopDown.MassSpectrometry.BinaryDataType.Float64, TopDown.Tools.CompressionUtility.CompressZlib(TopDown.Tools.Utility.ConvertToByteArray<double>(spectrum.GetMz())), Compression.Zlib));
            AddDataArray(new SpectrumDataArray(TopDown.DataArrayType.Intensity, TopDown.MassSpectrometry.BinaryDataType.Float64, TopDown.Tools.CompressionUtility.CompressZlib(TopDown.Tools.Utility.ConvertToByteArray<double>(spectrum.GetIntensity())), Compression.Zlib));
        }
    }
}
