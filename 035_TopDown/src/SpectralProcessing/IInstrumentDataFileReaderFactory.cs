/*
 * Asynchronously supplies a file reader; the factory itself is disposable.
 */
namespace TopDown.SpectralProcessing;

public interface IInstrumentDataFileReaderFactory : IDisposable
{
	public Task<IInstrumentDataFileReader> GetFileReader();
}
