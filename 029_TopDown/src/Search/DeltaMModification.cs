/*
 * Wraps a given mass shift as a modification whose type and set id are always DeltaM, sharing one
 * static type object.
 */
using TopDown.Biochemistry;

namespace TopDown.Search
{
    public class DeltaMModification : CustomMassModification
    {
        protected static IModificationType DeltaMModificatonType = new ModificationType(0, "DeltaM", "89a203");

        public DeltaMModification(double deltaMass) : base(deltaMass) { }

        public override IModificationType ModificationType => DeltaMModificatonType;
        public override string ModificationSetId => "DeltaM";
    }
}
