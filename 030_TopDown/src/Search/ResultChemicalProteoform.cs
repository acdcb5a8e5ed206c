/*
 * Presents a chemical proteoform as a search result with masses fixed at construction: sequence,
 * terminal modifications and indexed modifications are read through from the wrapped
 * IChemicalProteoform on every access, while GetMass returns the stored values.
 */
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class ResultChemicalProteoform : IResultChemicalProteoform
    {
        private IChemicalProteoform _chemicalProteoform;
        private double _monoMass;
        private double _avMass;

        /// <summary>
        /// Masses are stored as given and never recomputed from the proteoform.
        /// </summary>
        public ResultChemicalProteoform(IChemicalProteoform chemicalProteoform, double monoMass, double avMass, IBiologicalProteoform biologicalProteoform)
        {
            this._chemicalProteoform = chemicalProteoform;
            this._monoMass = monoMass;
            this._avMass = avMass;
            this.BiologicalProteoform = biologicalProteoform;
        }

        public string Sequence => _chemicalProteoform.Sequence;
        public IModificationIdentifier NTerminalModification => _chemicalProteoform.NTerminalModification;
        public IModificationIdentifier CTerminalModification => _chemicalProteoform.CTerminalModification;
        public ICollection<IIndexedModificationIdentifier> Modifications => _chemicalProteoform.Modifications;
        public IBiologicalProteoform BiologicalProteoform { get; }

        /// <summary>
        /// Monoisotopic returns the stored mono mass; any other MassType value returns the average
        /// mass.
        /// </summary>
        public double GetMass(MassType massType)
        {
            if (massType == MassType.Monoisotopic)
                return _monoMass;
            return _avMass;
        }
    }
}
