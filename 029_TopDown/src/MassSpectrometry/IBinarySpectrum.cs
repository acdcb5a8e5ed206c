using System.Collections.Generic;

namespace TopDown.MassSpectrometry;

/// <summary>
/// A spectrum kept as encoded data arrays (m/z, intensity, noise...), one per DataArrayType.
/// </summary>
public interface IBinarySpectrum
{
    PeakDataType PeakDataType { get; }

    ICollection<IBinarySpectrumDataArray> DataArrays { get; }
}
