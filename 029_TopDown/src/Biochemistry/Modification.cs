/*
 * A stored modification that keeps the set id, id, name, formula text, both masses, residues and
 * termini as plain values. These come either straight from the constructor or copied from another
 * IModification. The ChemicalFormula object is separate: the copy constructor takes it from the
 * source, and otherwise SetChemicalFormula must run, with an element provider, before
 * GetChemicalFormula, which throws InvalidOperationException until then. Equality and hashing use
 * only the set id and the id.
 */
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using TopDown.Proteomics;


namespace TopDown.Biochemistry
{
    [Serializable]
    public class Modification : ModificationBase
    {




        #region Private members

        /// <summary>
        /// Stays null until the copy constructor or SetChemicalFormula fills it in.
        /// </summary>
        private ChemicalFormula _chemicalFormula;
        private ModificationType _modificationType;

        #endregion




        #region Constructors

        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        protected Modification()
        {
        }

        [JsonConstructor]
        public Modification(string modificationSetId, int modificationId, string name, string formula,
            double monoisotopicMass, double averageMass, ICollection<char> allowedResidueSymbols,
            ModificationTerminalSpecificity allowedTermini, ModificationType modType = null)
        {
            // modType may be null, and ModificationType then returns null.
            _modificationType = modType ;
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
            Name = name;
            Formula = formula;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            AllowedResidueSymbols = allowedResidueSymbols;
            AllowedTermini = allowedTermini;
        }

        public Modification(IModification modification)
        {
            // Builds a new ModificationType from the source's id, name and color, so the field
            // always holds this concrete class. A null source type leaves it null.
            if (modification.ModificationType != null)
                _modificationType = new ModificationType(modification.ModificationType.Id, modification.ModificationType.Name, modification.ModificationType.Color);
            // The source must supply a formula here. A custom mass modification throws
            // NotSupportedException at this step, and Formula is then derived from the returned
            // object.
            _chemicalFormula = modification.GetChemicalFormula();
            ModificationSetId = modification.ModificationSetId;
            ModificationId = modification.ModificationId;
            Name = modification.Name;
            Formula = _chemicalFormula.GetChemicalFormulaString();
            // Both masses are read once from the source and stored, so later changes to the source
            // are not seen.
            MonoisotopicMass = modification.GetDeltaMass(MassType.Monoisotopic);
            AverageMass = modification.GetDeltaMass(MassType.Average);
            AllowedResidueSymbols = modification.AllowedResidueSymbols;
            AllowedTermini = modification.AllowedTermini;
        }

        #endregion

        public ModificationType ModType { get => _modificationType; private set => _modificationType = value; }

        public override IModificationType ModificationType => _modificationType;

        public void SetModificationType(IModificationType modificationType)
        {
            // If the type is already the concrete class, it is kept. Null clears the type, and any
            // other implementation is copied field by field into a new instance.
            if (modificationType is ModificationType mod)
                _modificationType = mod;
            else if (modificationType == null)
                _modificationType = null;
            else
                _modificationType = new(modificationType.Id, modificationType.Name, modificationType.Color);
        }

        public override string ModificationSetId { get; }

        public override int ModificationId { get; }

        public override string Name { get; }

        public string Formula { get; }

        public double MonoisotopicMass { get; }

        public double AverageMass { get; }

        public override ICollection<char> AllowedResidueSymbols { get; protected set; }

        public override ModificationTerminalSpecificity AllowedTermini { get; }

        /// <summary>
        /// Stored flag: the modification takes a residue away (e.g. L-methionine removal).
        /// </summary>
        public bool IsRemoval { get; protected set; }




        #region Methods

        /// <summary>
        /// Two modifications are the same when they have the same set and id (the stored key).
        /// </summary>
        public override bool Equals(object obj) => obj is Modification other && other.ModificationSetId == ModificationSetId && other.ModificationId == ModificationId;

        /// <summary>
        /// Combines the same two keys Equals compares, so equal modifications hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(ModificationSetId, ModificationId);

        /// <summary>
        /// Any mass type other than Monoisotopic returns AverageMass.
        /// </summary>
        public override double GetDeltaMass(MassType massType) => massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;

        public override ChemicalFormula GetChemicalFormula() => _chemicalFormula ?? throw new InvalidOperationException();

        public void SetChemicalFormula(IElementProvider elementProvider)
        {
            // Once a formula is present, later calls keep it, even when given another element
            // provider. A null or empty Formula gives ChemicalFormula.Empty instead of being
            // parsed.
            if (_chemicalFormula == null)
            {
                if (string.IsNullOrEmpty(Formula))
                    _chemicalFormula = ChemicalFormula.Empty;
                else _chemicalFormula = ChemicalFormula.ParseString(Formula.AsSpan(), elementProvider);
            }
        }

        #endregion




    }
}
