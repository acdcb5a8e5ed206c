using System.Collections.Generic;

namespace TopDown.Interfaces
{
	/// <summary>
	/// Averages scans and returns an intense average mzIntensity spectra
	/// </summary>
	public interface IAverager
	{
        /// <summary>
        /// The overloads reading from a file or from spectra in memory average to the same output
        /// type.
        /// </summary>
        IMzSpectrum Average(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes, 
                                 PeakDataType peakDataType);
		/// <summary>
		/// The params form also accepts a single spectrum or none.
		/// </summary>
		IMzSpectrum Average(PeakDataType peakDataType, params IMzSpectrum[] scanData);
	    IMzSpectrum Average(PeakDataType peakDataType, IList<IMzSpectrum> scanData);
	}
}
