/*
 * Builds a proteoform view model from a chemical proteoform and its modification identifiers, and
 * derives the initial ModificationHash text. CreateHashFromModifications writes the N-terminal
 * label first, then residue labels in sorted order, then the C-terminal label, joined by "|". Each
 * label comes from a custom mass or formula modification's name, or from the provider's
 * modification type name.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared.ViewModels
{
    public partial class ProteoformViewModel : BaseProteinAnnotatorViewModel
    {
        /// <summary>
        /// The mass parameter is not used; Mass comes from the chemical proteoform, so
        /// proformaChemicalProteoform must not be null.
        /// </summary>
        /// <summary>
        /// The labels of this proteoform, built from its current ProForma text.
        /// </summary>
        public ProteoformLabelsViewModel LabelsViewModel => new ProteoformLabelsViewModel(ProformaChemicalProteoform?.Proforma);

        /// <summary>
        /// The sequence must be non-empty, and every modification index must fall inside it,
        /// because both are read when the hash is built.
        /// </summary>
        public ProteoformViewModel(IProformaChemicalProteoform proformaChemicalProteoform, string sequence, double mass, double unmodifiedMass, ICollection<IIndexedModificationIdentifier> modifications, ICollection<IProteinFeature> disulfides, ICoreInformationProvider provider, string sequenceType, IModificationIdentifier nTermMod = null, IModificationIdentifier cTermMod = null)
        {
            Mass = proformaChemicalProteoform.MonoisotopicMass;
            Sequence = sequence;
            UnmodifiedMass = unmodifiedMass;
            ProformaChemicalProteoform = proformaChemicalProteoform;
            IsSelected = true;
            Modifications = modifications;
            Disulfides = disulfides;
            CanAddCustomMassModification = true;
            SequenceType = sequenceType;
            // An empty sequence throws IndexOutOfRangeException here, and a null one throws
            // NullReferenceException.
            FirstResidue = sequence[0].ToString();
            // Each terminal modification is wrapped in a one-item list, or the property stays null
            // when none is given.
            NTermModifications = nTermMod != null ? new List<IModificationIdentifier>() { nTermMod } : null;
            CTermModifications = cTermMod != null ? new List<IModificationIdentifier>() { cTermMod } : null;
            // The hash is built last from the constructor arguments, not from the properties set
            // above.
            ModificationHash = CreateHashFromModifications(sequence, modifications, provider, nTermMod, cTermMod);
        }

        /// <summary>
        /// Returns the empty string when modifications, nTermMod and cTermMod are all null.
        /// Otherwise it returns labels shaped like "Name@N|Name@S3|Name@C", with residue positions
        /// printed 1-based.
        /// </summary>
        public string CreateHashFromModifications(string sequence, IEnumerable<IIndexedModificationIdentifier> modifications, ICoreInformationProvider provider, IModificationIdentifier nTermMod = null, IModificationIdentifier cTermMod = null)
        {
            if (modifications != null || nTermMod != null || cTermMod != null)
            {
                var stringbuilder = new StringBuilder();

                if (nTermMod != null)
                {
                    // A custom mass modification's name is used first, then a custom formula
                    // modification's name. Any other identifier is resolved through the provider.
                    if (nTermMod.TryGetModification(out var customModification) && customModification is CustomMassModification customMassModification)
                    {
                        stringbuilder.Append($"{customMassModification.Name}@N");
                    }
                    else if (nTermMod.TryGetModification(out var customFormulaModification) && customFormulaModification is CustomFormulaModification customFormulationModification)
                    {
                        stringbuilder.Append($"{customFormulationModification.Name}@N");
                    }
                    else
                    {
                        var providerModification = provider.GetModification(nTermMod);
                        stringbuilder.Append($"{providerModification.ModificationType.Name}@N");
                    }
                }

                if (modifications != null)
                {
                    // Sorting a copy leaves the caller's collection order untouched. Array.Sort
                    // relies on the identifiers' own comparison, so elements must be comparable.
                    var sortedModifications = modifications.ToArray();
                    Array.Sort(sortedModifications);

                    for (var i = 0; i < sortedModifications.Length; i++)
                    {
                        if (stringbuilder.Length != 0)
                        {
                            stringbuilder.Append($"|");
                        }
                        var modification = sortedModifications[i];
                        modification.TryGetModification(out var providerModification);
                        if (modification.TryGetModification(out var customModification) && customModification is CustomMassModification customMassModification)
                        {
                            // The residue letter and 1-based position come from the 0-based Index.
                            // For example, Index 2 in "MKSA" gives "@S3".
                            stringbuilder.Append($"{customMassModification.Name}@{sequence[modification.Index]}{modification.Index + 1}");
                        }
                        else if (modification.TryGetModification(out var customFormulaModification) && customFormulaModification is CustomFormulaModification customFormulationModification)
                        {
                            stringbuilder.Append($"{customFormulationModification.Name}@{sequence[modification.Index]}{modification.Index + 1}");
                        }
                        else
                        {
                            var test = provider.GetModification(modification);
                            stringbuilder.Append($"{test.ModificationType.Name}@{sequence[modification.Index]}{modification.Index + 1}");
                        }
                    }
                }

                if (cTermMod != null)
                {
                    // Unlike the N-terminal entry, the C-terminal entry takes a "|" separator when
                    // anything precedes it.
                    if (stringbuilder.Length != 0)
                    {
                        stringbuilder.Append($"|");
                    }
                    if (cTermMod.TryGetModification(out var customModification) && customModification is CustomMassModification customMassModification)
                    {
                        stringbuilder.Append($"{customMassModification.Name}@C");
                    }
                    else if (cTermMod.TryGetModification(out var customFormulaModification) && customFormulaModification is CustomFormulaModification customFormulationModification)
                    {
                        stringbuilder.Append($"{customFormulationModification.Name}@C");
                    }
                    else
                    {
                        var providerModification = provider.GetModification(cTermMod);
                        stringbuilder.Append($"{providerModification.ModificationType.Name}@C");
                    }
                }

                var hashString = stringbuilder.ToString();

                return hashString;
            }
            else
            {
                return string.Empty;
            }
        }
    }

}
