using System.Collections.Generic;

using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.IO.TDValidate;

/// <summary>
/// Plain holder with no checks; every property may stay null or unset, and CalibrationPpm is
/// nullable so a missing offset differs from zero.
/// </summary>
public class TDValidateSpectrumInfo
{
    // Instrument data path
    public string InstrumentDataPath { get; set; }

    // Mass spectrum
    public IMzSpectrum Spectrum { get; set; }

    // Scan infos
    public IList<IScanInfo> ScanInfos { get; set; }

    // Scan text
    public string ScanText { get; set; }

    // Fragmentation method ID
    public string FragmentationMethodId { get; set; }

    // Calibration constant in ppm
    public double? CalibrationPpm { get; set; }
}
