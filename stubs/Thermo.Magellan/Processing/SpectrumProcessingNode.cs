// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): a node that takes spectra in, processes each batch and passes it on, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    public abstract class SpectrumProcessingNode : ProcessingNode<MassSpectrumCollection>, IResultsSink<MassSpectrumCollection>
    {
        public void OnResultsSent(IProcessingNode sender, MassSpectrumCollection result)
        {
            var processed = ProcessSpectra(result);
            if (processed != null && processed.Count > 0)
                SendResults(processed);
        }

        /// <summary>When the parent is done: the node finishes its work, then tells its own children.</summary>
        public override void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            OnAllSpectraSentAndProcessed();
            FireProcessingFinishedEvent(new ResultsArguments("http://thermo.magellan.com/owl/DataTypes/MSnSpectra"));
        }

        protected abstract MassSpectrumCollection ProcessSpectra(MassSpectrumCollection spectra);

        protected virtual void OnAllSpectraSentAndProcessed()
        {
        }
    }
}
