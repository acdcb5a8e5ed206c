// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One precursor reaction of an MSn stage.</summary>
    public class MsReaction : IReaction
    {
        public MsReaction()
        {
            ActivationType = ActivationType.CollisionInducedDissociation;
        }

        public double PrecursorMass { get; set; }
        public double CollisionEnergy { get; set; }
        public double IsolationWidth { get; set; }
        public ActivationType ActivationType { get; set; }
        public bool MultipleActivation { get; set; }

        public static MsReaction From(IReaction r)
        {
            return new MsReaction
            {
                PrecursorMass = r.PrecursorMass,
                CollisionEnergy = r.CollisionEnergy,
                IsolationWidth = r.IsolationWidth,
                ActivationType = r.ActivationType,
                MultipleActivation = r.MultipleActivation
            };
        }
    }
}
