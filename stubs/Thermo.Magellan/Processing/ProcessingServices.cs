// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): the services the host hands every node, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing
{
    public class ProcessingServices
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>The services new nodes are given; the host sets this before it creates nodes.</summary>
        public static ProcessingServices Current { get; set; }

        public ProcessingServices()
        {
            SpectrumFileReaderFactory = new SpectrumFileReaderFactory();
            SpectrumProcessingService = new SpectrumProcessingService();
            WorkflowService = new WorkflowService();
            CurrentWorkflow = new CurrentWorkflow();
            LicenseService = new LicenseService();
            Register<ISpectrumFileProcessingService>(new SpectrumFileProcessingService());
        }

        public SpectrumFileReaderFactory SpectrumFileReaderFactory { get; set; }
        public SpectrumProcessingService SpectrumProcessingService { get; set; }
        public WorkflowService WorkflowService { get; set; }
        public CurrentWorkflow CurrentWorkflow { get; set; }
        public LicenseService LicenseService { get; set; }

        public void Register<TService>(TService service)
        {
            _services[typeof(TService)] = service;
        }

        public TService Get<TService>(bool required)
        {
            object service;
            if (_services.TryGetValue(typeof(TService), out service))
                return (TService)service;
            if (required)
                throw new InvalidOperationException("Service " + typeof(TService).Name + " is not available.");
            return default(TService);
        }
    }
}
