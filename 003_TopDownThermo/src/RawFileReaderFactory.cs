/*
 * Wraps one raw-file thread manager opened from a path and hands out readers, each built on a
 * thread-pool task; disposing the factory disposes the shared manager.
 */
using System.Threading.Tasks;
using TopDown.SpectralProcessing;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using System;

#nullable enable

namespace TopDown.Thermo
{
    public class RawFileReaderFactory 
        : IInstrumentDataFileReaderFactory
    {
        public RawFileReaderFactory(string filePath)
        {
            _manager = ThermoFisher.CommonCore.Data.Business.RawFileReaderFactory.CreateThreadManager(filePath);
        }

        private IRawFileThreadManager _manager;
        
        public async Task<IInstrumentDataFileReader> GetFileReader()
        {
            return await Task.Run(() =>
            {
                // Each call creates a new accessor, so no two readers share one.
                var threadAccess = _manager.CreateThreadAccessor();
                return new RawFileReader(threadAccess);
                
            });
        }

        public void Dispose()
        {
            _manager?.Dispose();
        }
    }
}
