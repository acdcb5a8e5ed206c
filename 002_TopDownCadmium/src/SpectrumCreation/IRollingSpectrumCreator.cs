/*
 * Builds a profile spectrum from an array of charge-delta ions.
 */
using TopDown.Cadmium.ChargeAssignment;
using TopDown.MassSpectrometry;

namespace TopDown.Cadmium.SpectrumCreation;

public interface IRollingSpectrumCreator
{
    IProfileSpectrum AdjustAndCreate(IChargeDeltaIon[] singleIons);
}
