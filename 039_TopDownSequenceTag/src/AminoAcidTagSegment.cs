using System.Collections.Generic;
using TopDown.Interfaces;

namespace TopDown.SequenceTag
{
    /// <summary>
    /// A single residue of a tag, written as its one-letter symbol.
    /// </summary>
    public class AminoAcidTagSegment : TagSegment
    {
        private readonly IResidue _aminoAcid;

        public AminoAcidTagSegment(IResidue aminoAcid)
        {
            _aminoAcid = aminoAcid;
        }

        public override string ToTagString(bool parens = false)
        {
            return _aminoAcid.Symbol.ToString();
        }

        public override IEnumerable<double> GetPossibleMasses(MassType massType)
        {
            yield return _aminoAcid.GetMass(massType);
        }
    }
}
