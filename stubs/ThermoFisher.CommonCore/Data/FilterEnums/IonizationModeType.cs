// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Ion source of a scan (ESI, NSI, APCI ... in the filter text).</summary>
    public enum IonizationModeType
    {
        ElectronImpact = 0,
        ChemicalIonization = 1,
        FastAtomBombardment = 2,
        ElectroSpray = 3,
        AtmosphericPressureChemicalIonization = 4,
        NanoSpray = 5,
        ThermoSpray = 6,
        FieldDesorption = 7,
        MatrixAssistedLaserDesorptionIonization = 8,
        GlowDischarge = 9,
        Any = 10,
    }
}
