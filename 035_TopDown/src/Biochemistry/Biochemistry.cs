/*
 * Declares residue contracts that carry monoisotopic and average masses and a formula string, and
 * a provider that finds residues by single-character symbol or lists them all.
 */
using System.Collections.Generic;
using TopDown.Chemistry;

namespace TopDown.Biochemistry
{
    public interface IResidue : IResidueDisplay, IHasName, IDualMass, IHasChemicalFormula
    {
        public double MonoisotopicMass { get; }
        public double AverageMass { get; }
        public string Formula { get; }
    }

    public interface IResidueProvider
    {
        IResidue GetResidue(char symbol);
        IEnumerable<IResidue> GetResidues();
    }
}
