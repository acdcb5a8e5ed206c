// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One MSn stage: the reactions applied to its precursor(s).</summary>
    public class MsStage
    {
        public MsStage(IEnumerable<IReaction> reactions)
        {
            Reactions = reactions == null ? new List<IReaction>() : reactions.ToList();
        }

        public IList<IReaction> Reactions { get; }
    }
}
