/*
 * Shared base for the custom formula and custom mass modifications. Each subclass supplies its
 * type object through GetModificationType, and they all share one color string and allow any
 * terminus. The base's ModificationId throws and its Name is "Custom", but both shown subclasses
 * override these.
 */
using System.Collections.Generic;
using TopDownProteomics.Biochemistry;


namespace TopDown.Biochemistry
{
    public abstract class CustomModificationBase : ModificationBase
    {
        protected const string CustomModificationColor = "ffa500";

        protected abstract IModificationType GetModificationType();

        public override IModificationType ModificationType => GetModificationType();

        /// <summary>
        /// Reaching this means a subclass did not supply its own id.
        /// </summary>
        public override int ModificationId => throw new TopDownException("Custom modification does not have a valid modification ID.");

        public override string Name => "Custom";

        public override ICollection<char> AllowedResidueSymbols { get; protected set; }

        public override ModificationTerminalSpecificity AllowedTermini => ModificationTerminalSpecificity.None;
    }
}
