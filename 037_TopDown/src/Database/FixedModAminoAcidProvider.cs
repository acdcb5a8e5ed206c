using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Interfaces;

namespace TopDown.Database
{
    /// <summary>
    /// IAminoAcidProvider that wraps another one to mimic fixed modifications by adding the modification masses
    /// to the monoisotopic and average masses of the targeted residues.
    /// </summary>
    public class FixedModAminoAcidProvider : IAminoAcidProvider
    {
        /// <summary>
        /// Indexed by symbol minus 'A', so 26 slots cover 'A' to 'Z'; letters with no residue leave
        /// null.
        /// </summary>
        private IResidue[] _aminoAcids;
        private readonly ICollection<FixedModification> _fixedModifications;

        public FixedModAminoAcidProvider(IEnumerable<FixedModification> fixedModifications, IAminoAcidProvider aminoAcidProvider)
        {
            _fixedModifications = fixedModifications.ToList();
            FillCache(aminoAcidProvider, _fixedModifications);
        }

        /// <summary>
        /// Returns an amino acid by its one letter code type.
        /// </summary>
        /// <param name="symbol">One letter code of an amino acid.</param>
        /// <returns>An IAminoAcid object.</returns>
        public IResidue GetAminoAcid(char symbol)
        {
            // Only upper case 'A' to 'Z' is valid; other characters go out of range, and a letter
            // with no residue returns null.
            return _aminoAcids[symbol - 'A'];
        }

        public IEnumerable<IResidue> GetAminoAcids()
        {
            return _aminoAcids.Where(a => a != null);
        }

        public IEnumerable<FixedModification> GetFixedModifications()
        {
            return _fixedModifications;
        }
        private void FillCache(IAminoAcidProvider aminoAcidProvider, IEnumerable<FixedModification> fixedModifications)
        {
            _aminoAcids = new IResidue[26];
            foreach (var aa in aminoAcidProvider.GetAminoAcids())
            {
                _aminoAcids[aa.Symbol - 'A'] = aa;
            }
            foreach (var fm in fixedModifications)
            {
                // Several modifications on the same target stack, each wrapping the residue left
                // by the previous one.
                int ind = fm.Target.Symbol - 'A';
                _aminoAcids[ind] = new CustomModifiedAminoAcid(_aminoAcids[ind], fm.MonoisotopicMass, fm.AverageMass);
            }
        }
    }
}
