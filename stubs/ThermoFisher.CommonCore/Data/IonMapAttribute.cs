// Stand-in for the instrument vendor's CommonCore data SDK (ion map settings).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data
{
    /// <summary>Settings of an ion map view: which map (mode) and the masses it is fixed at.</summary>
    public class IonMapAttribute
    {
        /// <summary>The kind of ion map.</summary>
        public enum SpecMode
        {
            Product,
            Precursor,
            Neutral,
        }

        public SpecMode Mode { get; set; }
        public double PrecursorMass { get; set; }
        public double ProductMass { get; set; }
        public double NeutralMass { get; set; }
        public bool LabelExtraMass { get; set; }
    }
}
