/*
 * Wraps another core information provider so that residues can carry fixed modifications, while
 * every other lookup passes straight through to the inner provider. The constructor copies the
 * inner provider's residues into a 26-slot array indexed by letter. WrapResidue and WrapResidues
 * replace slots in that array with ModifiedResidue wrappers around the current entry. GetResidue
 * and GetResidues read only this array, so a wrap is visible to lookups made after it, while
 * residue objects handed out earlier stay as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDown.Biochemistry;
using TopDownProteomics.Algorithms;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using IResidueProvider = TopDownProteomics.Biochemistry.IResidueProvider;

#nullable enable

namespace TopDown;

public class FixedModificationCoreInformationProvider : ICoreInformationProvider
{
    private readonly ICoreInformationProvider _provider;
    /// <summary>
    /// One slot per letter A to Z, null where the inner provider had no residue with that symbol;
    /// wrapping replaces slots in place.
    /// </summary>
    private IResidue?[] _aminoAcids;

    public FixedModificationCoreInformationProvider(ICoreInformationProvider provider)
    {
        _provider = provider;
        _aminoAcids = FillCache(provider);
    }

    private IResidue[] FillCache(IResidueProvider aminoAcidProvider)
    {
        var result = new IResidue[26];

        foreach (var aminoAcid in aminoAcidProvider.GetResidues())
        {
            // The slot is the symbol's code minus 'A' (65), so 'C' (67) goes to slot 2; a later
            // residue with the same symbol overwrites an earlier one.
            result[aminoAcid.Symbol - 65] = aminoAcid;
        }
        return result;
    }

    public void WrapResidue(IModification modification)
    {
        if (modification is null)
        {
            throw new ArgumentNullException("modification");
        }

        // A modification with no allowed residues is rejected instead of silently wrapping
        // nothing.
        if (modification.AllowedResidueSymbols is null || modification.AllowedResidueSymbols.Count == 0)
        {
            throw new InvalidOperationException("Modification must specify allowed residue symbols");
        }

        WrapResidues(modification.AllowedResidueSymbols.ToArray(), modification);
    }

    public void WrapResidue(char symbol, IModification modification)
    {
        WrapResidues(new char[1] { symbol }, modification);
    }

    public void WrapResidues(char[] symbols, IModification modification)
    {
        if (symbols is null)
        {
            throw new ArgumentNullException("symbols");
        }

        if (modification is null)
        {
            throw new ArgumentNullException("modification");
        }

        // Symbols are handled in order and the method stops at the first bad one, so letters
        // before it stay wrapped.
        for (int i = 0; i < symbols.Length; i++)
        {
            if (char.IsUpper(symbols[i]))
            {
                int index = symbols[i] - 65;

                // Only letters the inner provider supplied can be wrapped, since an empty slot has
                // no base residue to modify.
                if (_aminoAcids[index] is null)
                {
                    throw new ArgumentException("Unknown amino acid character: " + symbols[i], "symbols");
                }

                // Wraps whatever the slot holds now, so a second modification on 'M' wraps the
                // already modified residue and both stack.
                _aminoAcids[index] = new ModifiedResidue(_aminoAcids[index], modification);
            }
            else
            {
                throw new ArgumentException("Unknown amino acid character: " + symbols[i], "symbols");
            }
        }
    }

    public IResidue GetResidue(char symbol)
    {
        if (char.IsUpper(symbol))
        { 
            IResidue? result = _aminoAcids[symbol - 65];

            if (result is not null)
            {
                return result;
            }
        }

        // Reached both for symbols that are not uppercase and for letters with no cached residue.
        throw new ArgumentException("Unknown amino acid character: " + symbol, "symbol");
    }

    public IEnumerable<IResidue> GetResidues()
    {
        // Filters the live array lazily, so enumerating after a later wrap yields the modified
        // residues, in alphabetical order.
        return _aminoAcids.Where(a => a is not null);
    }

    /// <summary>
    /// From here on, members forward to the inner provider unchanged; only residue lookups are
    /// intercepted.
    /// </summary>
    public IEnumerable<ICleavageRule> GetCleavageRules()
    {
        return _provider.GetCleavageRules();
    }

    public double GetElectronMass()
    {
        return _provider.GetElectronMass();
    }

    public IElement GetElement(int atomicNumber)
    {
        // The single-argument overloads forward with no fixed isotope, the same as calling the
        // two-argument overloads below with their default.
        return ((IElementProvider)_provider).GetElement(atomicNumber, null);
    }

    public IElement GetElement(string symbol)
    {
        return ((IElementProvider)_provider).GetElement((ReadOnlySpan<char>)symbol, null);
    }

    public IEnumerable<IElement> GetElements()
    {
        return _provider.GetElements();
    }

    public IFragmentationMethod GetFragmentationMethod(string id)
    {
        return _provider.GetFragmentationMethod(id);
    }

    public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
    {
        return _provider.GetFragmentationMethods();
    }

    public double GetHydrogenMass(MassType massType)
    {
        return _provider.GetHydrogenMass(massType);
    }

    public IIonType GetIonType(IonPair pair, Terminus terminus)
    {
        return _provider.GetIonType(pair, terminus);
    }

    public IEnumerable<IIonType> GetIonTypes()
    {
        return _provider.GetIonTypes();
    }

    public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
    {
        return _provider.GetIonTypesByFragmentationMethodId(fragmentationMethodId);
    }

    public double GetIsotopeDifferenceMass()
    {
        return _provider.GetIsotopeDifferenceMass();
    }

    public IModification GetModification(IModificationIdentifier modification)
    {
        return _provider.GetModification(modification);
    }

    public IEnumerable<IModificationGroup> GetModificationGroups()
    {
        return _provider.GetModificationGroups();
    }

    public IEnumerable<IModification> GetModifications()
    {
        return _provider.GetModifications();
    }

    public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
    {
        return _provider.GetModificationsByGroup(group);
    }

    public IEnumerable<IModificationSet> GetModificationSets()
    {
        return _provider.GetModificationSets();
    }

    public double GetNeutronMass()
    {
        return _provider.GetNeutronMass();
    }

    public double GetProtonMass()
    {
        return _provider.GetProtonMass();
    }

    public double GetWaterMass(MassType massType)
    {
        return _provider.GetWaterMass(massType);
    }

    public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
    {
        return ((IElementProvider)_provider).GetElement(atomicNumber, fixedIsotopeNumber);
    }

    public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
    {
        return ((IElementProvider)_provider).GetElement(symbol, fixedIsotopeNumber);
    }
}
