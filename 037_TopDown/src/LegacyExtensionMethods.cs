using System;
using System.Linq;
using System.Text;
using TopDown.Biochemistry;
using TopDown.InstrumentData;
using TopDown.IO;
using TopDown.Results;
using TopDownProteomics.Biochemistry;

namespace TopDown
{
    public static class LegacyExtensionMethods
    {
        public static NeutralMass CreateNeutralMass(this PufMassNode massNode, MassType massType)
        {
            // Picks the average or monoisotopic mass from the node by mass type; intensity and id
            // are carried over unchanged.
            return new NeutralMass(massType == MassType.Average ? massNode.AverageMass : massNode.MonoisotopicMass, 
                                   massNode.Intensity, massNode.Id);
        }

        /// <summary>
        /// Writes residues as an annotated string, for example "(37)K" for a RESID-modified lysine;
        /// any residue type not handled below throws.
        /// </summary>
        public static string ToResidString(this System.Collections.Generic.IEnumerable<IResidue> aminoAcids, MassType massType = MassType.Monoisotopic)
        {
            var stringBuilder = new StringBuilder();
            foreach (var amino in aminoAcids)
            {
                if (amino is AminoAcid)
                {
                    stringBuilder.Append(amino.Symbol);
                }
                else if (amino is CustomModifiedAminoAcid)
                {
                    var customAmino = amino as CustomModifiedAminoAcid;
                    stringBuilder.Append(customAmino.GetResidString(massType));
                }
                else if (amino is ModifiedAminoAcid)
                {
                    var modifiedAmino = amino as ModifiedAminoAcid;
                    
                    // Only RESID modifications can be written, since the output carries just the
                    // modification id with no set name.
                    if (modifiedAmino.Modification.ModificationSetId != "RESID")
                    {
                        throw new Exception("Can't create Resid String with unknown Resid.");
                    }
                    stringBuilder.Append("(" + modifiedAmino.Modification.ModificationId + ")" + modifiedAmino.Symbol);
                }
                else
                {
                    throw new Exception("Unknown amino acid type.");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Named DeltaM but checks for the DeltaS tag; true when any match tag has that type, false
        /// when there are none.
        /// </summary>
        public static bool IsDeltaM(this ObservedIonMatch match)
        {
            return match.MatchTags.Any(m => m.Tag == MatchTagType.DeltaS);
        }
    }
}
