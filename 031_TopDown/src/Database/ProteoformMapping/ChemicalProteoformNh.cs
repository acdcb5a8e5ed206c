/*
 * Converts a chemical proteoform to a stored record and back. Wrap copies the masses, hash,
 * sequence, prior weight, both terminal modifications and each indexed modification into the
 * record. Map builds a new proteoform from those stored fields. Each terminal modification is
 * flattened to a set id and an optional numeric id for its end. Each indexed modification becomes
 * a feature record that points back at this record. CreateDummyProteoform gives a record that
 * holds only an id.
 */
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using TopDown.Database.CandidateWarehouse;
using TopDown.Biochemistry;
using TopDown.Results;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public class ChemicalProteoformNh
    {
        #region Public Properties

        public static ChemicalProteoformNh CreateDummyProteoform(int id)
        {
            return new ChemicalProteoformNh
            {
                Id = id
            };
        }

        public static ChemicalProteoformNh Wrap(ChemicalProteoform proteoform)
        {
            var proteoformNh = new ChemicalProteoformNh
            {
                Id = proteoform.Id,
                MonoisotopicMass = proteoform.MonoisotopicMass,
                AverageMass = proteoform.AverageMass,
                HashCode = proteoform.HashCode,
                Sequence = proteoform.Sequence,
                PriorWeight = proteoform.PriorWeight
            };
            
            // When the proteoform has no modification at an end, that end's fields stay null. Map
            // reads this back as no modification.
            if (proteoform.NTerminalModification != null)
            {
                proteoformNh.NTerminalModificationSetId = proteoform.NTerminalModification.ModificationSetId;
                proteoformNh.NTerminalModificationId = proteoform.NTerminalModification.ModificationId;
            }

            if (proteoform.CTerminalModification != null)
            {
                proteoformNh.CTerminalModificationSetId = proteoform.CTerminalModification.ModificationSetId;
                proteoformNh.CTerminalModificationId = proteoform.CTerminalModification.ModificationId;
            }

            // A null modification list leaves Modifications null, while an empty list gives an
            // empty collection. Map treats both cases the same way and adds nothing.
            if (proteoform.Modifications != null)
            {
                proteoformNh.Modifications = new List<ChemicalProteoformFeatureNh>();

                foreach (var mod in proteoform.Modifications)
                {
                    // Each feature gets this record as its Proteoform, which is the reference the
                    // feature map stores as ChemicalProteoformId.
                    proteoformNh.Modifications.Add(ChemicalProteoformFeatureNh.Wrap(mod, proteoformNh));
                }
            }

            return proteoformNh;
        }

        /// <summary>
        /// Builds a new domain proteoform from the stored fields. BiologicalProteoforms is not
        /// carried over.
        /// </summary>
        public ChemicalProteoform Map()
        {
            var proteoform = new ChemicalProteoform
            {
                Id = Id,
                MonoisotopicMass = MonoisotopicMass,
                AverageMass = AverageMass,
                HashCode = HashCode,
                Sequence = Sequence,
                PriorWeight = PriorWeight
            };

            // A terminal modification comes back only when its set id is non-empty and its id has
            // a value. For example, an empty set id with id 12 gives no N-terminal modification.
            if (!string.IsNullOrEmpty(NTerminalModificationSetId) && NTerminalModificationId.HasValue)
            {
                proteoform.NTerminalModification = new ProteoformTerminalModification(NTerminalModificationSetId, NTerminalModificationId.Value);
            }
            
            if (!string.IsNullOrEmpty(CTerminalModificationSetId) && CTerminalModificationId.HasValue)
            {
                proteoform.CTerminalModification = new ProteoformTerminalModification(CTerminalModificationSetId, CTerminalModificationId.Value);
            }

            if (Modifications != null)
            {
                foreach (var mod in Modifications)
                {
                    // Each feature's StartIndex becomes the position, and the feature itself is
                    // passed as the modification identifier. This works because ProteinFeatureNh
                    // implements IModificationIdentifier.
                    proteoform.AddModification(mod.StartIndex, (IModificationIdentifier)mod);
                }
            }

            return proteoform;
        }

        /// <summary>
        /// A unique Id for a proteoform.
        /// </summary>
        public int Id { get; set; }
        public double MonoisotopicMass { get; set; }
        public double AverageMass { get; set; }
        public string HashCode { get; set; }
        public string Sequence { get; set; }
        public double PriorWeight { get; set; }
        /// <summary>
        /// Only Wrap, inside this class, sets these four. A null set id or a null id means no
        /// modification at that end.
        /// </summary>
        public string NTerminalModificationSetId { get; private set; }
        public int? NTerminalModificationId { get; private set; }
        public string CTerminalModificationSetId { get; private set; }
        public int? CTerminalModificationId { get; private set; }
        /// <summary>
        /// Neither Wrap nor Map reads or writes this.
        /// </summary>
        public ICollection<BiologicalProteoformNh> BiologicalProteoforms { get; set; }
        public ICollection<ChemicalProteoformFeatureNh> Modifications { get; set; }
        
        #endregion Public Properties
    }
}
