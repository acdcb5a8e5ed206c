/*
 * Fragmentation methods a user can select. ProteomeDiscovererUtility maps FragmentationMethodType
 * strings onto these members and back, but has no mapping for Auto.
 */
using Thermo.Magellan.Utilities;

namespace TopDown.Thermo.Discoverer
{
    public enum FragmentationMethodStateSelection
    {
        [DisplayName("Auto")]
        Auto=0,

        [DisplayName("CID")]
        CID=7,

        [DisplayName("ECD")]
        ECD=1,

        [DisplayName("ETD")]
        ETD=2,

        [DisplayName("HCD")]
        HCD=3,

        [DisplayName("IRMPD")]
        IRMPD=4,

        [DisplayName("SID")]
        SID=5,

        [DisplayName("UVPD")]
        UVPD=6,

        [DisplayName("EThcD")]
        EThcD=8
    }
}
