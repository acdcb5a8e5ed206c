// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): charge-state conversion of ion masses, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public static class MolecularMassCalculator
    {
        public const double ProtonMass = 1.007276466;
        public const double ElectronMass = 0.000548579909;

        /// <summary>
        /// Converts the m/z of an ion of charge <paramref name="charge"/> into the m/z of the same
        /// molecule at <paramref name="targetCharge"/>, the charge carried by protons (or, with
        /// Electron, by electrons lost). Charge 0 is taken as a neutral mass.
        /// </summary>
        public static MassValue ConvertChargedIonMass(MassValue mz, int charge, int targetCharge, IonAdductType adduct, bool useAverage)
        {
            var carrier = adduct == IonAdductType.Proton ? ProtonMass : -ElectronMass;
            var neutral = charge == 0 ? mz.Mass : (mz.Mass - carrier * Math.Sign(charge)) * Math.Abs(charge);
            if (targetCharge == 0)
                return new MassValue(neutral);
            return new MassValue(neutral / Math.Abs(targetCharge) + carrier * Math.Sign(targetCharge));
        }
    
        private static readonly Dictionary<string, double> MonoisotopicMasses = new Dictionary<string, double>
        {
            { "H", 1.00782503207 }, { "C", 12.0 }, { "N", 14.0030740048 }, { "O", 15.99491461956 },
            { "S", 31.97207100 }, { "P", 30.97376163 }, { "Na", 22.9897692809 }, { "K", 38.96370668 }
        };

        /// <summary>
        /// The monoisotopic m/z of a formula such as "C6H12O6" carrying <paramref name="charge"/>
        /// charges by loss of electrons (charge 0: the neutral mass). The adduct text, when given,
        /// is a formula added to the molecule.
        /// </summary>
        public static double CalculateMonoisotopicMass(string formula, int charge, string adduct)
        {
            var mass = FormulaMass(formula) + (string.IsNullOrEmpty(adduct) ? 0.0 : FormulaMass(adduct));
            if (charge == 0)
                return mass;
            return (mass - charge * ElectronMass) / Math.Abs(charge);
        }

        private static double FormulaMass(string formula)
        {
            double mass = 0;
            int i = 0;
            while (i < formula.Length)
            {
                int start = i++;
                while (i < formula.Length && char.IsLower(formula[i])) i++;
                var element = formula.Substring(start, i - start);
                int digits = i;
                while (i < formula.Length && char.IsDigit(formula[i])) i++;
                var count = i > digits ? int.Parse(formula.Substring(digits, i - digits)) : 1;
                double m;
                if (!MonoisotopicMasses.TryGetValue(element, out m))
                    throw new ArgumentException("Unknown element " + element);
                mass += m * count;
            }
            return mass;
        }
    }
}
