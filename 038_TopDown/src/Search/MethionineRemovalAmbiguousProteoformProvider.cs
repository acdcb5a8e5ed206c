/*
 * Wraps another proteoform provider so that, for each candidate whose sequence starts with "M", a
 * copy without the leading methionine follows right after it. The methionine formula is looked up
 * once per enumeration through the core information provider. The copy's formula and mass are the
 * original's minus that residue. The copy shares the original's modifications and entry.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Search;

public class MethionineRemovalAmbiguousProteoformProvider : IAmbiguousProteoformProvider
{
    private IAmbiguousProteoformProvider _original;
    private ICoreInformationProvider _coreInformationProvider;

    public MethionineRemovalAmbiguousProteoformProvider(IAmbiguousProteoformProvider original,
        ICoreInformationProvider coreInformationProvider)
    {
        _original = original;
        _coreInformationProvider = coreInformationProvider;
    }

    public IEnumerable<IAmbiguousProteoform> GetProteoforms()
    {
        // The casts require the provider to implement IResidueProvider, and the residue it returns
        // to implement IHasChemicalFormula; otherwise an InvalidCastException is thrown.
        var methionine =
            ((TopDownProteomics.Chemistry.IHasChemicalFormula)((TopDownProteomics.Biochemistry.IResidueProvider)_coreInformationProvider).GetResidue('M')).GetChemicalFormula();
        foreach (var ambiguousProteoform in _original.GetProteoforms())
        {
            yield return ambiguousProteoform;
            if (ambiguousProteoform.Sequence.StartsWith("M"))
                yield return new AmbiguousProteoform(ambiguousProteoform, methionine);
        }
    }

    private class AmbiguousProteoform : IAmbiguousProteoform, IDualMass
    {
        private IAmbiguousProteoform _original;
        private TopDownProteomics.Chemistry.ChemicalFormula _methionine;

        public AmbiguousProteoform(IAmbiguousProteoform original, TopDownProteomics.Chemistry.ChemicalFormula methionine)
        {
            _original = original;
            _methionine = methionine;
        }

        public TopDownProteomics.Chemistry.ChemicalFormula ChemicalFormula =>
            _original.ChemicalFormula.Subtract(_methionine);

        /// <summary>
        /// Drops only the first character, so "MKV" becomes "KV".
        /// </summary>
        public string Sequence => new string(_original.Sequence.Skip(1).ToArray()) ?? "";
        public IReadOnlyCollection<IModificationIdentifier> Modifications => _original.Modifications;
        public bool BaseProteoform => false;
        public IProteinEntrySummary Entry => _original.Entry;

        public double GetMass(TopDownProteomics.Chemistry.MassType massType)
        {
            // The wrapped proteoform must implement IDualMass, because the "as" cast yields null
            // otherwise.
            return (_original as IDualMass).GetMass(massType) - _methionine.GetMass(massType);
        }
    }
}
