// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): a node's log, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;

namespace Thermo.Magellan.BL.Processing
{
    /// <summary>Writes a node's log lines into the list the host shows.</summary>
    public class ProcessingNodeLogger
    {
        private readonly IList<string> _lines;

        public ProcessingNodeLogger(IList<string> lines)
        {
            _lines = lines;
        }

        public void Error(string message, Exception exception)
        {
            lock (_lines)
                _lines.Add("Error: " + message + " " + exception.Message);
        }
    }
}
