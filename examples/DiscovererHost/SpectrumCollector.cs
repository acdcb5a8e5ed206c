/*
 * Collects every spectrum a parent node sends into one list and records when the parent reports it
 * has finished, so the caller can read both after a run.
 */
using System.Collections.Generic;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace DiscovererHost
{
    /// <summary>The end of a node chain: keeps every spectrum sent to it.</summary>
    public class SpectrumCollector : IResultsSink<MassSpectrumCollection>, IProcessingNode
    {
        public SpectrumCollector()
        {
            Spectra = new List<MassSpectrum>();
        }

        public List<MassSpectrum> Spectra { get; private set; }

        public bool ParentFinished { get; private set; }

        public int ProcessingNodeNumber { get { return 99; } }

        public void OnResultsSent(IProcessingNode sender, MassSpectrumCollection result)
        {
            // The list itself is the lock, so batches from parents sending on several threads are
            // added one at a time.
            lock (Spectra)
                Spectra.AddRange(result);
        }

        public void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            ParentFinished = true;
        }
    }
}
