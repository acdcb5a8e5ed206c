/*
 * Names fragmentation methods by fixed string ids and sorts an id into electron-based,
 * reaction-based, collision-based or proton-transfer groups through static checks. Each instance
 * carries an id, a description and a PSI controlled vocabulary term, all fixed once built.
 * Instances come from explicit values, from a copy of any other implementation, or from the
 * private empty constructor.
 */
using System.Text.Json.Serialization;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Class that defines the methods in fragmentation.
    /// This class refers to the fragmentation process and not the activation.
    /// </summary>
    [Serializable]
    public class FragmentationMethod : IFragmentationMethod
    {
        public const string ECD = "ECD";
        public const string ETD = "ETD";
        public const string ETD_Expanded = "ETD Expanded";
        public const string HCD = "HCD";
        public const string CID = "CID";
        public const string IRMPD = "IRMPD";
        public const string UVPD = "UVPD";
        public const string UVPD4 = "UVPD 4";
        public const string UVPD6 = "UVPD 6";
        public const string UVPD9 = "UVPD 9";
        public const string SID = "SID";
        public const string BYCZ = "BY and CZ*";
        public const string EThcD = "EThcD";
        public const string ETciD = "ETciD";
        public const string PTR = "PTR";
        public const string Custom = "Custom";

        public static bool IsElectronBasedFragmentation(string id)
        {
            // Comparisons are exact and case-sensitive, so "etd" or "ETD " gives false.
            return id == ECD || id == ETD || id == EThcD || id == ETciD || id == ETD_Expanded;
        }

        public static bool IsReactionBasedFragmentation(string id)
        {
            // Only the UVPD check ignores case and matches substrings, so "UVPD 4", "UVPD 9" or
            // "uvpd" all pass; a null id reaches ToLower and throws.
            return IsElectronBasedFragmentation(id) || id == IRMPD || id.ToLower().Contains("uvpd");
        }

        public static bool IsCollisionBasedFragmentation(string id)
        {
            // EThcD and ETciD also pass the electron check, so these two hybrids count as both
            // kinds.
            return id == HCD || id == CID || id == EThcD || id == ETciD;
        }

        public static bool IsProtonTransferReaction(string id)
        {
            return id == PTR;
        }

        /// <summary>
        /// System.Text.Json binds the get-only properties through this constructor by parameter
        /// name.
        /// </summary>
        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        private FragmentationMethod()
        {
        }

        [JsonConstructor]
        public FragmentationMethod(string id, string description, string psiControlledVocabulary)
        {
            Id = id;
            Description = description;
            PsiControlledVocabulary = psiControlledVocabulary;
        }

        public FragmentationMethod(IFragmentationMethod fragmentationMethod) 
        { 
            // Copies the three values, so later changes to the source do not reach this instance.
            Id = fragmentationMethod.Id;
            Description = fragmentationMethod.Description;
            PsiControlledVocabulary = fragmentationMethod.PsiControlledVocabulary;
        }

        public string Id { get; }
        public string Description { get; }
        public string PsiControlledVocabulary { get; }
    }
}
