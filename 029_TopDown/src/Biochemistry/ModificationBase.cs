/*
 * Abstract base that implements IModification by declaring the type, residues, termini, set id,
 * id, name, formula and delta mass as abstract members for each concrete modification to supply.
 * TryGetModification is the only concrete member.
 */
using System;
using System.Collections.Generic;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;


namespace TopDown.Biochemistry
{
    [Serializable]
    public abstract class ModificationBase : IModification
    {

        #region Public members

        public abstract IModificationType ModificationType { get; }

        public abstract ICollection<char> AllowedResidueSymbols { get; protected set; }

        public abstract ModificationTerminalSpecificity AllowedTermini { get; }

        public abstract string ModificationSetId { get; }

        public abstract int ModificationId { get; }

        public abstract string Name { get; }

        public abstract ChemicalFormula GetChemicalFormula();

        public abstract double GetDeltaMass(MassType massType);

        public bool TryGetModification(out IModification modification)
        {
            // Always succeeds and hands back this instance itself, so a modification answers this
            // lookup without any search or copying.
            modification = this;
            return true;
        }

        #endregion


    }
}
