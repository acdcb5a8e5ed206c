/*
 * Turns an indexed modification into a stored feature of a chemical proteoform, placed on a single
 * residue.
 */
using System;
using System.Linq;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteoformMapping
{
    public class ChemicalProteoformFeatureNh : ProteinFeatureNh
    {
        #region Public Properties

        public static ChemicalProteoformFeatureNh Wrap(IIndexedModificationIdentifier modification, ChemicalProteoformNh proteoform)
        {
            // Start and end are both the modification's index, so Length is 1. Type, description,
            // replacement sequence and prior weight keep their defaults, so PriorWeight is 0. The
            // casts throw if the modification is not also an IModificationIdentifier.
            return new ChemicalProteoformFeatureNh
            {
                Proteoform = proteoform,
                StartIndex = modification.Index,
                EndIndex = modification.Index,
                ModificationSetId = ((IModificationIdentifier)modification).ModificationSetId,
                ModificationId = ((IModificationIdentifier)modification).ModificationId
            };
        }

        public ChemicalProteoformNh Proteoform { get; set; }

        #endregion Public Properties
    }
}
