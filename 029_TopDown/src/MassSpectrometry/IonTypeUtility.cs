/*
 * Extension helpers for ion types. GetTerminalShiftFormula parses the ion type's formula strings
 * with the given element provider and folds them into one net formula. IsBaseIonType reports
 * whether an ion type has no custom formulas.
 */
using System;
using TopDownProteomics.Chemistry;

namespace TopDown.MassSpectrometry
{
    public static class IonTypeUtility
    {
        public static ChemicalFormula GetTerminalShiftFormula(this IIonType ionType, IElementProvider elementProvider)
        {
            // Starts from an empty formula, then adds the base addition, subtracts the base
            // subtraction, adds the custom addition and subtracts the custom subtraction. Null or
            // empty strings are skipped, so an ion type with none of them returns the empty
            // formula. For example, an addition of H2O and a subtraction of H yield HO.
            ChemicalFormula formula = ChemicalFormula.Empty;
            if (!string.IsNullOrEmpty(ionType.BaseAdditionFormula))
            {
                formula = formula.Add(ChemicalFormula.ParseString(ionType.BaseAdditionFormula.AsSpan(),
                    elementProvider));
            }
            if (!string.IsNullOrEmpty(ionType.BaseSubtractFormula))
            {
                formula = Subtract(formula, ChemicalFormula.ParseString(ionType.BaseSubtractFormula.AsSpan(),
                    elementProvider));
            }
            if (!string.IsNullOrEmpty(ionType.CustomAdditionFormula))
            {
                ChemicalFormula? customFormula = ChemicalFormula.ParseString(ionType.CustomAdditionFormula.AsSpan(),
                    elementProvider);
                formula = formula.Add(customFormula);
            }
            if (!string.IsNullOrEmpty(ionType.CustomSubtractFormula))
            {
                ChemicalFormula? customFormula = ChemicalFormula.ParseString(ionType.CustomSubtractFormula.AsSpan(),
                    elementProvider);
                formula = Subtract(formula, customFormula);
            }
            return formula;
        }

        private static ChemicalFormula GetMinusFormula(ChemicalFormula chemicalFormula)
        {
            // Subtraction works by adding this negated copy.
            return chemicalFormula.Multiply(-1);
        }

        private static ChemicalFormula Subtract(ChemicalFormula chemicalFormula1, ChemicalFormula chemicalFormula2)
        {
            return chemicalFormula1.Add(GetMinusFormula(chemicalFormula2));
        }

        public static bool IsBaseIonType(this IIonType ionType)
        {
            return string.IsNullOrEmpty(ionType.CustomAdditionFormula) &&
                             string.IsNullOrEmpty(ionType.CustomSubtractFormula);
        }
    }
}
