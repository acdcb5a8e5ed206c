/*
 * Wraps a proteoform with one more modification. Its formula adds the given formula, while its
 * mass adds the modification's own delta mass, so the two come from separate sources. The sequence
 * and entry pass through unchanged. The constructor also builds a string key from the modification
 * IDs.
 */
using TopDown.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Search;

public class ModifiedAmbiguousProteoform : IAmbiguousProteoform, IDualMass
{
    private IAmbiguousProteoform _original;
    private IModification _modification;
    private ChemicalFormula _modFormula;
    private IReadOnlyCollection<IModificationIdentifier> _modifications;
    private string _modHash;

    public ModifiedAmbiguousProteoform(IAmbiguousProteoform original, IModification modification,
        ChemicalFormula modFormula)
    {
        _original = original;
        _modification = modification;
        _modFormula = modFormula;
        // Existing modifications are sorted by ID before the new one is appended at the end.
        // Example: existing IDs 7 and 3, with 5 added, give the list 3, 7, 5 and the hash "375".
        var m = original.Modifications?.OrderBy(x => x.ModificationId).ToList();
        _modHash = "";
        if (m == null)
        {
            // With no existing modifications the list holds just the new one, and the hash stays
            // empty.
            _modifications = new List<IModificationIdentifier>() {modification};
        }
        else
        {
            m.Add(modification);
            _modifications = m;
            foreach (var variableModification in _modifications)
            {
                _modHash += variableModification.ModificationId;
            }
        }
    }

    public ChemicalFormula ChemicalFormula => _original.ChemicalFormula.Add(_modFormula);

    public string Sequence => _original.Sequence;
    public IReadOnlyCollection<IModificationIdentifier> Modifications => _modifications;
    public bool BaseProteoform => false;
    public TopDown.Proteomics.IProteinEntrySummary Entry => _original.Entry;

    public double GetMass(MassType massType)
    {
        // Requires the wrapped proteoform to implement IDualMass.
        return (_original as IDualMass).GetMass(massType) + _modification.GetDeltaMass(massType);
    }

    public string GetModHash()
    {
        return _modHash;
    }
}
