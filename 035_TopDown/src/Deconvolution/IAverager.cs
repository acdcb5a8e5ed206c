/*
 * Declares ways to merge several scans into one profile or centroid spectrum, either reading the
 * scans by index through a file reader or taking spectra already loaded, as an array or a list.
 */
using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public interface IAverager
    {
        IProfileSpectrum AverageProfile(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes);

        IProfileSpectrum Average(params IProfileSpectrum[] scanData);

        IProfileSpectrum Average(IList<IProfileSpectrum> scanData);

        ICentroidSpectrum AverageCentroid(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes);

        ICentroidSpectrum Average(params ICentroidSpectrum[] scanData);

        ICentroidSpectrum Average(IList<ICentroidSpectrum> scanData);
    }
}
