/*
 * Holds a list of per-charge slope statistics.
 */
using MathNet.Numerics.Statistics;
using TopDownProteomics;

namespace TopDown.Cadmium;

public interface IChargeData
{
    IList<ISingleChargeData> SingleChargeDatas { get; }
}
