/*
 * String ids for fragmentation methods. They are used both as override settings and as the method
 * id set on an MS2 spectrum.
 */
namespace TopDown.Thermo.Discoverer
{
    public class FragmentationMethodType
    {
        public const string Auto = "Auto";
        public const string CID = "CID";
        public const string ECD = "ECD";
        public const string ETD = "ETD";
        public const string HCD = "HCD";
        public const string IRMPD = "IRMPD";
        public const string SID = "SID";
        public const string UVPD = "UVPD";
        public const string EThcD = "EThcD";
    }
}
