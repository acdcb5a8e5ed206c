/*
 * Base for modifications that adjust a difference formula and delta mass for a formal charge by
 * removing one hydrogen, or one proton mass, per unit of charge. The formula object, the formula
 * string and the mass are each adjusted the same way, so they stay consistent. A missing formula
 * or an unknown mass type raises TopDownException, and a mass type whose value is absent raises
 * UnknownDeltaMassException.
 */
using System;
using TopDown.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.IO
{
    public abstract class GaravelliModification : ModificationBase
    {
        protected GaravelliModification()
        {
        }

        protected ChemicalFormula GetChemicalFormula(IElementProvider elementProvider, string diffFormula, int formalCharge)
        {
            // Null, empty and "none" all mean there is no formula, and all of them throw.
            if(!string.IsNullOrEmpty(diffFormula) && diffFormula != "none")
            {
                var x = ChemicalFormula.ParseString(diffFormula.AsSpan(), elementProvider);

                if(formalCharge != 0)
                {
                    // Builds a hydrogen formula such as "H2" for charge 2, then adds it negated,
                    // which subtracts two hydrogens from the parsed formula.
                    var charge = ChemicalFormula.ParseString(("H" + formalCharge.ToString()).AsSpan(), elementProvider);
                    return x.Add(charge.Multiply(-1));
                }
                else
                {
                    return x;
                }
            }
            else
            {
                throw new TopDown.TopDownException("Can't get chemical formula, no difference formula.");
            }
        }

        protected double GetDeltaMass(MassType massType, double? monoMass, double? avgMass, int formalCharge)
        {
            // For monoMass 100.0 and charge 1, the result is 100.0 - 1.00727638 = 98.99272362.
            var totalCharge = GetProtonMass() * formalCharge;

            if(massType == MassType.Monoisotopic)
            {
                if(monoMass.HasValue)
                {
                    return monoMass.Value - totalCharge;
                }
                else
                {
                    throw new UnknownDeltaMassException(this.ModificationSetId, this.ModificationId);
                }
            }
            else if(massType == MassType.Average)
            {
                if(avgMass.HasValue)
                {
                    return avgMass.Value - totalCharge;
                }
                else
                {
                    throw new UnknownDeltaMassException(this.ModificationSetId, this.ModificationId);
                }
            }
            else
            {
                throw new TopDown.TopDownException("Unknown mass type.");
            }
        }

        protected string CreateDiffFormula(string diffFormula, int formalCharge)
        {
            // Unlike GetChemicalFormula, an empty string passes this check.
            if(diffFormula == null || diffFormula == "none")
            {
                throw new TopDown.TopDownException("Can't create new difference formula, no difference formula to start from.");
            }

            if(formalCharge == 0)
            {
                return diffFormula;
            }
            else
            {
                var car = diffFormula.IndexOf("H ");

                if(car < 0)
                {
                    throw new TopDown.TopDownException("Can't find hydrogen in formula string");
                }

                // The count ends at the next space, or at the end of the string if there is none:
                // in "H 12 O 3" the count runs from index 2 to the space at 4, giving "12".
                var oldHNum = diffFormula.IndexOf(' ', car + 2);

                string? numstr = diffFormula.Substring(car + 2, oldHNum > 0 ? oldHNum - car - 2 : diffFormula.Length - car - 2);
                var numberOfHs = Convert.ToInt32(numstr);

                // Removes one hydrogen per unit of charge, as GetChemicalFormula does, e.g.
                // "H 5" with charge 1 becomes "H 4".
                var replace = "H " + (numberOfHs - formalCharge).ToString();
                return diffFormula.Replace("H " + numstr, replace);
            }
        }

        /// <summary>
        /// Used by GetDeltaMass as the mass removed per unit of formal charge.
        /// </summary>
        protected double GetProtonMass()
        {
            return 1.00727638;
        }
    }
}
