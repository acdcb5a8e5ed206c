/*
 * Implements the delete, edit and copy commands for isoforms and proteoforms in the annotator
 * control. Deletions ask for confirmation first. Edits pass through GenerateNewIsoform or
 * GenerateNewProteoform to get a scratch view model. When the new sequence occurs inside the old
 * one, residue state, display entries, features, cleavages and disulfide bonds are carried over
 * with positions shifted by the substring's start. Any other new sequence starts from empty
 * per-residue state. The scratch results are then copied onto the view model the caller passed,
 * and masses are recomputed from residues looked up through _provider.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDown.FragmentMap.ViewModels;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl
    {
        #region Commands

        /// <summary>
        /// Removes the given isoform after a Yes/No prompt whose default button is Yes. If that
        /// empties the list, the user is asked for a replacement through SharedIsoformDialog.
        /// Cancelling that dialog leaves the list empty and the selection unchanged.
        /// _currentIsoformViewModels is cleared and refilled from IsoformViewModels so the two stay
        /// in step.
        /// </summary>
        private void DeleteIsoformCommandAux(IsoformViewModel isoformViewModel)
        {
            if (MessageBox.Show("Delete Isoform?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited. Comparison
                // is by reference, so every slot holding this same instance is removed, and equal
                // but distinct view models are kept.
                for (int i = IsoformViewModels.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(IsoformViewModels[i], isoformViewModel))
                    {
                        IsoformViewModels.RemoveAt(i);
                    }
                }

                // Cleared before IsoformViewModels may be replaced and refilled below, so it never
                // keeps the deleted instance.
                _currentIsoformViewModels.Clear();

                if (IsoformViewModels.Count == 0)
                {
                    // The dialog edits this fresh instance in place; its Sequence is read only
                    // after the dialog returns true.
                    IsoformViewModel defaultIsoformViewModel = new IsoformViewModel();
                    SharedIsoformDialog isoformDialog = CreateDialog<SharedIsoformDialog>(Window.GetWindow(this)!, defaultIsoformViewModel);
                    if (isoformDialog.ShowDialog() == true)
                    {
                        // The replacement has empty identifiers: its entry and isoform carry no
                        // accession or description, only the uppercased sequence.
                        var proteinEntry = new ProteinEntry("", "", "");
                        // Residues are looked up per character through _provider.GetResidue, so
                        // the sequence is uppercased once and the same text is used for the
                        // isoform, the view model and the mass.
                        var formattedSeq = defaultIsoformViewModel.Sequence.ToUpper();
                        var proteinIsoform = new ProteinIsoform("", proteinEntry, "", formattedSeq);
                        defaultIsoformViewModel.Sequence = formattedSeq;
                        defaultIsoformViewModel.ProteinEntry = proteinEntry;
                        defaultIsoformViewModel.ProteinAnnotatorProteinIsoform = proteinIsoform;

                        // One residue per character feeds GetProteoformMassFromAminoAcids, giving
                        // the monoisotopic mass of the unmodified chain; a three-letter sequence
                        // passes three residues.
                        var residues = defaultIsoformViewModel.Sequence.Select(a => { return _provider.GetResidue(a); })
                            .ToArray();

                        defaultIsoformViewModel.Mass = residues.AsMemory().GetProteoformMassFromAminoAcids(_provider)
                            .GetMass(MassType.Monoisotopic);

                        // A new collection is assigned through the property instead of adding to
                        // the old one, so it replaces the emptied collection wholesale.
                        IsoformViewModels = new ObservableCollection<IsoformViewModel>() { defaultIsoformViewModel };
                        isoformDialog.Close();
                    }
                }

                // Also reached after a cancelled dialog, when the list is still empty and nothing
                // is selected; otherwise the first isoform becomes the selection.
                if (IsoformViewModels.Count != 0)
                {
                    _currentIsoformViewModels.AddRange(IsoformViewModels);
                    SelectedIsoformViewModel = IsoformViewModels.First();
                }
            }
        }

        /// <summary>
        /// Opens the add/edit dialog preloaded with the selected isoform's accession, description
        /// and sequence; a null result from GenerateNewIsoform changes nothing. An unchanged
        /// sequence updates only the accession and description. A new sequence found inside the old
        /// one is treated as a truncation: state inside the kept window is carried over with
        /// shifted positions. Any other sequence starts with no features, cleavages or bonds and
        /// freshly built display info.
        /// </summary>
        private void EditIsoformCommandAux(IsoformViewModel? selectedIsoformViewModel)
        {
            var aodvm = new AddEditDialogViewModel(selectedIsoformViewModel.Accession, selectedIsoformViewModel.Description, selectedIsoformViewModel.Sequence);
            var isoformViewModel = GenerateNewIsoform(aodvm);
            if (isoformViewModel != null)
            {
                selectedIsoformViewModel.Accession = isoformViewModel.Accession;
                selectedIsoformViewModel.Description = isoformViewModel.Description;
                // Plain string equality; the rebuild below only runs when the sequence text
                // differs.
                if (selectedIsoformViewModel.Sequence != isoformViewModel.Sequence)
                {
                    // Contains and IndexOf use the first occurrence, so if the new sequence
                    // appears more than once in the old one, the leftmost copy is the window kept.
                    if (selectedIsoformViewModel.Sequence.Contains(isoformViewModel.Sequence))
                    {
                        // newStart is subtracted from every old position. Example: old MKTAYIAK
                        // and new TAYI give newStart 2, so old positions 2..5 become 0..3.
                        int newStart = selectedIsoformViewModel.Sequence.IndexOf(isoformViewModel.Sequence);

                        isoformViewModel.AminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];
                        isoformViewModel.CurrentAminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];

                        int i;
                        // The same AminoAcidViewModel instances are moved, not copied, and their
                        // Index is rewritten to the new 0-based position, so the old arrays see
                        // the changed indices as well.
                        for (i = newStart; i < isoformViewModel.Sequence.Length + newStart; i++)
                        {
                            isoformViewModel.AminoAcidViewModels[i - newStart] = selectedIsoformViewModel.AminoAcidViewModels[i];
                            isoformViewModel.AminoAcidViewModels[i - newStart].Index = i - newStart;
                        }

                        // Same window and reindexing for the current-view array, keeping it
                        // parallel to AminoAcidViewModels.
                        for (i = newStart; i < isoformViewModel.Sequence.Length + newStart; i++)
                        {
                            isoformViewModel.CurrentAminoAcidViewModels[i - newStart] = selectedIsoformViewModel.CurrentAminoAcidViewModels[i];
                            isoformViewModel.CurrentAminoAcidViewModels[i - newStart].Index = i - newStart;
                        }

                        var sequence = new List<SequenceDisplayAminoAcidInfo>();
                        for (i = newStart; i < isoformViewModel.Sequence.Length + newStart; i++)
                        {
                            // IonNumber is decremented by newStart on the existing display
                            // entries, mutating them in place; these same objects then make up the
                            // new display sequence.
                            selectedIsoformViewModel.SequenceDisplayInfo!.Sequence![i].IonNumber -= newStart;
                            sequence.Add(selectedIsoformViewModel.SequenceDisplayInfo.Sequence[i]);
                        }

                        // After the loops above, i equals newStart + new length; the bounds
                        // checks below compare shifted positions against the new length itself.
                        var proteinFeatures = new List<IProteinFeature>();
                        // Features are recreated through the factories rather than reused, so the
                        // original feature objects are left untouched.
                        if (selectedIsoformViewModel.CurrentProteinFeatures != null)
                        {
                            foreach (var proteinFeature in selectedIsoformViewModel.CurrentProteinFeatures)
                            {
                                var newProteinFeatureStart = proteinFeature.StartIndex - newStart;
                                var newProteinFeatureEnd = proteinFeature.EndIndex - newStart;
                                // A feature whose start equals its end sits on one residue and is
                                // kept only if it lands in 0..length-1. Only PTM and SNP features
                                // of that shape are recreated, and other single-residue types are
                                // dropped. PTMs are rebuilt with the fixed count and flags shown.
                                // Example: with newStart 2 and length 4, a PTM at old index 4
                                // moves to 2 and is kept; one at old index 1 moves to -1 and is
                                // dropped.
                                if (newProteinFeatureStart == newProteinFeatureEnd)
                                {
                                    if (newProteinFeatureStart >= 0 && newProteinFeatureEnd < isoformViewModel.Sequence.Length)
                                    {
                                        if (proteinFeature.Type == ProteinFeatureType.Ptm)
                                        {
                                            proteinFeatures.Add(ProteinFeature.CreatePtm(newProteinFeatureStart, proteinFeature.ModificationSetId, proteinFeature.ModificationId, 1, null, false));
                                        }
                                        else if (proteinFeature.Type == ProteinFeatureType.SNP)
                                        {
                                            proteinFeatures.Add(ProteinFeature.CreateSnp(newProteinFeatureStart, proteinFeature.ReplacementSequence!));
                                        }
                                    }
                                }
                                else if (newProteinFeatureStart >= 0 && newProteinFeatureEnd < isoformViewModel.Sequence.Length)
                                {
                                    if (proteinFeature.Type == ProteinFeatureType.DisulfideBond)
                                    {
                                        proteinFeatures.Add(ProteinFeature.CreateDisulfideBond(newProteinFeatureStart, newProteinFeatureEnd));
                                    }
                                    else if (proteinFeature.Type == ProteinFeatureType.SNP)
                                    {
                                        proteinFeatures.Add(ProteinFeature.CreateSnp(newProteinFeatureStart, newProteinFeatureEnd, proteinFeature.ReplacementSequence, null));
                                    }
                                    else
                                    {
                                        proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(newProteinFeatureStart, newProteinFeatureEnd, proteinFeature.Type));
                                    }
                                }
                            }
                        }
                        // The list is stored on the scratch view model and also added to its
                        // ProteinAnnotatorProteinIsoform, which GenerateNewIsoform supplied; that
                        // protein isoform is handed to the selected view model below.
                        isoformViewModel.CurrentProteinFeatures = proteinFeatures;

                        foreach (var proteinFeature in proteinFeatures)
                        {
                            isoformViewModel.ProteinAnnotatorProteinIsoform!.AddFeature(proteinFeature);
                        }

                        var newEndogenousCleavages = new ObservableCollection<RangeModificationViewModel>();
                        // Cleavage view models are reused with their indices rewritten in place.
                        // One is kept only if its shifted start is at least 1 and its shifted end
                        // at most the new length. With newStart 2 and length 4, cleavage 3..5
                        // becomes 1..3 and is kept, while 2..4 becomes 0..2 and is dropped.
                        foreach (var cleavage in selectedIsoformViewModel.EndogenousCleavages)
                        {
                            var newCleavageStart = cleavage.StartIndex - newStart;
                            var newCleavageEnd = cleavage.EndIndex - newStart;
                            if (newCleavageStart > 0 && newCleavageEnd <= isoformViewModel.Sequence.Length)
                            {
                                cleavage.StartIndex = newCleavageStart;
                                cleavage.EndIndex = newCleavageEnd;
                                newEndogenousCleavages.Add(cleavage);
                            }
                        }
                        isoformViewModel.EndogenousCleavages = newEndogenousCleavages;

                        var newDisulfideBonds = new ObservableCollection<RangeModificationViewModel>();
                        // Kept bond objects are mutated in place rather than copied; dropped ones
                        // keep their old indices.
                        foreach (var disulfide in selectedIsoformViewModel.DisulfideBonds)
                        {
                            var newDisulfideStart = disulfide.StartIndex - newStart;
                            var newDisulfideEnd = disulfide.EndIndex - newStart;
                            // Same window as the cleavages: the start must be at least 1 and the
                            // end at most the new length; bonds that reach outside the kept region are discarded.
                            if (newDisulfideStart >= 1 && newDisulfideEnd <= isoformViewModel.Sequence.Length)
                            {
                                disulfide.StartIndex = newDisulfideStart;
                                disulfide.EndIndex = newDisulfideEnd;
                                newDisulfideBonds.Add(disulfide);
                            }
                        }
                        isoformViewModel.DisulfideBonds = newDisulfideBonds;

                        // The scratch view model's rebuilt state is copied onto the caller's
                        // instance, which is the one made the selection at the end of the method.
                        selectedIsoformViewModel.ProteinAnnotatorProteinIsoform = isoformViewModel.ProteinAnnotatorProteinIsoform;
                        selectedIsoformViewModel.AminoAcidViewModels = isoformViewModel.AminoAcidViewModels;
                        selectedIsoformViewModel.CurrentAminoAcidViewModels = isoformViewModel.CurrentAminoAcidViewModels;

                        // A new display info object wraps the shifted entries collected earlier.
                        isoformViewModel.SequenceDisplayInfo = new FragmentMap.ViewModels.SequenceDisplayInfo()
                        {
                            Sequence = sequence
                        };

                        selectedIsoformViewModel.SequenceDisplayInfo = isoformViewModel.SequenceDisplayInfo;
                        // The first residue becomes selected; reading entry 0 relies on the new
                        // sequence being non-empty.
                        selectedIsoformViewModel.SelectedAminoAcid = isoformViewModel.SequenceDisplayInfo.Sequence![0];
                        selectedIsoformViewModel.Sequence = isoformViewModel.Sequence;
                        selectedIsoformViewModel.ProteinAnnotatorProteinIsoform.Features = isoformViewModel.ProteinAnnotatorProteinIsoform!.Features;
                        selectedIsoformViewModel.CurrentProteinFeatures = isoformViewModel.CurrentProteinFeatures;
                        selectedIsoformViewModel.EndogenousCleavages = isoformViewModel.EndogenousCleavages;
                        selectedIsoformViewModel.DisulfideBonds = isoformViewModel.DisulfideBonds;
                        // The mass is recomputed from the truncated sequence as the unmodified
                        // monoisotopic mass, replacing the old sequence's value.
                        var residues = selectedIsoformViewModel.Sequence!.Select(a => { return _provider.GetResidue(a); })
                            .ToArray();
                        selectedIsoformViewModel.Mass = residues.AsMemory().GetProteoformMassFromAminoAcids(_provider)
                            .GetMass(MassType.Monoisotopic);

                        // Called after the features, cleavages and bonds for the new sequence are
                        // in place.
                        selectedIsoformViewModel.UpdateProteoformCount();
                    }
                    else
                    {
                        // For an unrelated sequence no per-residue state can be mapped, so the
                        // arrays start at the new length with empty slots. The new protein isoform
                        // keeps the selected one's ProteinEntry but takes the new accession,
                        // description and sequence, with an empty feature list.
                        isoformViewModel.AminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];
                        isoformViewModel.CurrentAminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];

                        var proformaIsoform = new ProteinIsoform(isoformViewModel.Accession, selectedIsoformViewModel.ProteinAnnotatorProteinIsoform!.ProteinEntry, isoformViewModel.Description, isoformViewModel.Sequence);

                        proformaIsoform.Features = new List<IProteinFeature>();

                        isoformViewModel.ProteinAnnotatorProteinIsoform = proformaIsoform;

                        var proteinFeatures = new List<IProteinFeature>();
                        isoformViewModel.CurrentProteinFeatures = proteinFeatures;

                        // Cleavages and disulfide bonds are discarded, since their positions refer
                        // to the old sequence.
                        var newEndogenousCleavages = new ObservableCollection<RangeModificationViewModel>();
                        isoformViewModel.EndogenousCleavages = newEndogenousCleavages;

                        var newDisulfideBonds = new ObservableCollection<RangeModificationViewModel>();
                        isoformViewModel.DisulfideBonds = newDisulfideBonds;

                        // Display info is built from scratch from the new protein isoform. The
                        // last argument states whether the scratch view model's Mass is at or
                        // below CurrentMaxIsoformMass.
                        isoformViewModel.SetIsoformViewModelSequenceDisplayInfo(isoformViewModel.ProteinAnnotatorProteinIsoform,
                            _provider, _activeFeatureSetModsPerAminoAcid, isoformViewModel.Mass <= CurrentMaxIsoformMass);

                        selectedIsoformViewModel.ProteinAnnotatorProteinIsoform = isoformViewModel.ProteinAnnotatorProteinIsoform;
                        selectedIsoformViewModel.AminoAcidViewModels = isoformViewModel.AminoAcidViewModels;
                        selectedIsoformViewModel.CurrentAminoAcidViewModels = isoformViewModel.CurrentAminoAcidViewModels;
                        selectedIsoformViewModel.SequenceDisplayInfo = isoformViewModel.SequenceDisplayInfo;
                        selectedIsoformViewModel.SelectedAminoAcid = isoformViewModel.SequenceDisplayInfo.Sequence![0];
                        selectedIsoformViewModel.Sequence = isoformViewModel.Sequence;
                        selectedIsoformViewModel.ProteinAnnotatorProteinIsoform.Features = isoformViewModel.ProteinAnnotatorProteinIsoform.Features;
                        selectedIsoformViewModel.CurrentProteinFeatures = isoformViewModel.CurrentProteinFeatures;
                        selectedIsoformViewModel.EndogenousCleavages = isoformViewModel.EndogenousCleavages;
                        selectedIsoformViewModel.DisulfideBonds = isoformViewModel.DisulfideBonds;

                        var residues = selectedIsoformViewModel.Sequence!.Select(a => { return _provider.GetResidue(a); })
                            .ToArray();
                        selectedIsoformViewModel.Mass = residues.AsMemory().GetProteoformMassFromAminoAcids(_provider)
                            .GetMass(MassType.Monoisotopic);

                        // Sets the count to one on the SelectedIsoformViewModel property rather
                        // than on the parameter; the two are the same object only when the edited
                        // isoform is the current selection.
                        SelectedIsoformViewModel.ProteoformCount = BigInteger.One;
                    }
                }
                // Runs whenever the dialog was accepted, including when only the accession or
                // description changed. The selected residue is pushed to the current selection
                // before the selection property is pointed at the edited instance.
                SelectedIsoformViewModel.SelectedAminoAcid = selectedIsoformViewModel.SelectedAminoAcid;
                SelectedIsoformViewModel = selectedIsoformViewModel;
            }
        }

        private void SetIsoformModeAux()
        {          
        }

        private void SetProteoformModeAux()
        {          
        }

        /// <summary>
        /// The copy is appended to the current isoform's proteoforms and selected. Both the
        /// proteoform count and the expanded count are then set to the new list length, so 3
        /// proteoforms become 4 and both counts read 4.
        /// </summary>
        private void CopyProteoformCommandAux(ProteoformViewModel selectedProteoformViewModel)
        {
            ProteoformViewModel newProteoformViewModel = CopyProteoformViewModel(selectedProteoformViewModel);
            _currentIsoformViewModel!.ProteoformViewModels.Add(newProteoformViewModel);
            SetIsoformProteoformCount(_currentIsoformViewModel.ProteoformViewModels.Count);
            SelectedProteoformViewModel = newProteoformViewModel;
            _currentIsoformViewModel.ExpandedProteoformCount = _currentIsoformViewModel.ProteoformViewModels.Count;
        }

        /// <summary>
        /// Builds a separate proteoform with the same chemical proteoform, sequence, masses,
        /// disulfides and sequence type, carrying only the modifications currently selected on each
        /// residue. Selected point modifications become set/id identifiers. Selected custom
        /// modifications use their formula if present, otherwise their monoisotopic mass, and are
        /// skipped if they have neither. Each identifier is placed at the residue's Index with a
        /// count of 1.
        /// </summary>
        private ProteoformViewModel CopyProteoformViewModel(ProteoformViewModel selectedProteoformViewModel)
        {
            List<IIndexedModificationIdentifier>? modIdentifiers = new List<IIndexedModificationIdentifier>();
            foreach (var aminoAcidViewModel in selectedProteoformViewModel.AminoAcidViewModels!)
            {
                if (aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    foreach (var point in aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                    {
                        modIdentifiers.Add(new IndexedModificationIdentifier(new ModificationIdentifier(point.Modification!.ModificationSetId, point.Modification.ModificationId), aminoAcidViewModel.Index, 1));
                    }
                }

                if (aminoAcidViewModel != null && aminoAcidViewModel.CustomModificationCollection != null)
                {
                    foreach (var custom in aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected))
                    {
                        if (custom.Formula != null)
                        {
                            // The formula wins over MonoMass when both are set; it is parsed with
                            // the same _provider used for residue lookup.
                            var chemicalFormula = ChemicalFormula.ParseString(custom.Formula.AsSpan(), _provider);
                            modIdentifiers.Add(new IndexedModificationIdentifier(new CustomFormulaModification(chemicalFormula), aminoAcidViewModel.Index, 1));
                        }
                        else if (custom.MonoMass.HasValue)
                        {
                            modIdentifiers.Add(new IndexedModificationIdentifier(new CustomMassModification(custom.MonoMass.Value), aminoAcidViewModel.Index, 1));
                        }
                    }
                }
            }

            // Mass and UnmodifiedMass are passed through from the source rather than recomputed
            // from the collected modifications.
            ProteoformViewModel proteoformViewModel = new ProteoformViewModel(selectedProteoformViewModel.ProformaChemicalProteoform!, selectedProteoformViewModel.Sequence, selectedProteoformViewModel.Mass, selectedProteoformViewModel.UnmodifiedMass, modIdentifiers, selectedProteoformViewModel.Disulfides, _provider, selectedProteoformViewModel.SequenceType);
            // Display info for the copy is built with the active residue, N-terminal and
            // C-terminal feature-set tables, so it reflects the current feature set.
            proteoformViewModel.SetProteoformViewModelSequenceDisplayInfo(proteoformViewModel.Sequence, proteoformViewModel.Modifications,
                proteoformViewModel.Disulfides, _provider, _activeFeatureSetModsPerAminoAcid,
                _activeNTermFeatureSetModsPerAminoAcid, _activeCTermFeatureSetModsPerAminoAcid, false, proteoformViewModel.NTermModifications, proteoformViewModel.CTermModifications);

            return proteoformViewModel;
        }

        /// <summary>
        /// After a Yes/No prompt, removes every slot in the selected isoform's proteoform list
        /// holding this same instance, walking backwards so removals skip nothing. Unlike isoform
        /// deletion there is no replacement when the list empties; both counts are set to the new
        /// length, which may be zero.
        /// </summary>
        private void DeleteProteoformCommandAux(ProteoformViewModel? selectedProteoformViewModel)
        {
            if (MessageBox.Show("Delete Proteoform?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                for (int i = SelectedIsoformViewModel!.ProteoformViewModels.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(SelectedIsoformViewModel.ProteoformViewModels[i], selectedProteoformViewModel))
                    {
                        SelectedIsoformViewModel.ProteoformViewModels.RemoveAt(i);
                    }
                }
                SetIsoformProteoformCount(SelectedIsoformViewModel.ProteoformViewModels.Count);
                SelectedIsoformViewModel.ExpandedProteoformCount = SelectedIsoformViewModel.ProteoformViewModels.Count;
            }
        }

        /// <summary>
        /// Edits a proteoform's sequence through the add/edit dialog, which starts with blank
        /// accession and description; a cancelled dialog returns early. If the new sequence occurs
        /// inside the old one, selected modifications and disulfide bonds in the kept window are
        /// shifted and the modification hash is recomputed. For any other sequence, bonds are
        /// cleared and the scratch view model's own modifications are used. Results are copied onto
        /// the passed view model, which then becomes the selection.
        /// </summary>
        private void EditProteoformCommandAux(ProteoformViewModel? selectedProteoformViewModel)
        {
            var aodvm = new AddEditDialogViewModel("", "", selectedProteoformViewModel.Sequence);
            var proteoformViewModel = GenerateNewProteoform(aodvm);
            if (proteoformViewModel == null)
            {
                return;
            }
            // Collects the shifted modifications; only the substring branch uses it.
            var isoform = new ChemicalProteoform(proteoformViewModel.Sequence);

            // The old sequence and residue state are read from the SelectedProteoformViewModel
            // property, the current selection, rather than from the parameter.
            if (SelectedProteoformViewModel.Sequence != proteoformViewModel.Sequence)
            {
                if (SelectedProteoformViewModel.Sequence.Contains(proteoformViewModel.Sequence))
                {
                    // The first occurrence gives the offset. Example: old ACDEFG and new DEF give
                    // newStart 2, so a modification on old residue 3 is added at position 1.
                    int newStart = SelectedProteoformViewModel.Sequence.IndexOf(proteoformViewModel.Sequence);
                    int i;
                    for (i = newStart; i < proteoformViewModel.Sequence.Length + newStart; i++)
                    {
                        // Each selected modification on a kept residue is added at its shifted
                        // position; residues outside the window lose theirs.
                        foreach (PointModificationRoleViewModel modificationRolePair in SelectedProteoformViewModel.AminoAcidViewModels[i].SelectedModificationsCollection!)
                        {
                            isoform.AddModification(i - newStart, modificationRolePair.Modification!);
                        }
                    }
                    // The scratch view model's modifications are replaced by the shifted set
                    // before display info and the hash are built from them.
                    proteoformViewModel.Modifications = isoform.Modifications;

                    var newDisulfideBonds = new ObservableCollection<RangeModificationViewModel>();
                    foreach (var disulfide in SelectedProteoformViewModel.DisulfideBonds)
                    {
                        var newDisulfideStart = disulfide.StartIndex - newStart;
                        var newDisulfideEnd = disulfide.EndIndex - newStart;
                        // Bond objects are reused and shifted in place; a bond survives only if
                        // its new start is at least 1 and its new end at most the new length.
                        if (newDisulfideStart >= 1 && newDisulfideEnd <= proteoformViewModel.Sequence.Length)
                        {
                            disulfide.StartIndex = newDisulfideStart;
                            disulfide.EndIndex = newDisulfideEnd;
                            newDisulfideBonds.Add(disulfide);
                        }
                    }
                    proteoformViewModel.DisulfideBonds = newDisulfideBonds;

                    proteoformViewModel.SetProteoformViewModelSequenceDisplayInfo(proteoformViewModel.Sequence, proteoformViewModel.Modifications, proteoformViewModel.Disulfides,
                        _provider, _activeFeatureSetModsPerAminoAcid, _activeNTermFeatureSetModsPerAminoAcid, _activeCTermFeatureSetModsPerAminoAcid, false, proteoformViewModel.NTermModifications, proteoformViewModel.CTermModifications);

                    // The hash is recomputed from the shifted modifications; the other branch
                    // copies whatever hash the scratch view model already carries.
                    proteoformViewModel.ModificationHash = proteoformViewModel.CreateHashFromModifications(proteoformViewModel.Sequence!, proteoformViewModel.Modifications, _provider);

                    selectedProteoformViewModel.AminoAcidViewModels = proteoformViewModel.AminoAcidViewModels;
                    selectedProteoformViewModel.CurrentAminoAcidViewModels = proteoformViewModel.CurrentAminoAcidViewModels;
                    selectedProteoformViewModel.SequenceDisplayInfo = proteoformViewModel.SequenceDisplayInfo;
                    selectedProteoformViewModel.SelectedAminoAcid = proteoformViewModel.SequenceDisplayInfo.Sequence![0];
                    selectedProteoformViewModel.Sequence = proteoformViewModel.Sequence;
                    selectedProteoformViewModel.DisulfideBonds = proteoformViewModel.DisulfideBonds;
                    selectedProteoformViewModel.Mass = proteoformViewModel.Mass;
                    selectedProteoformViewModel.UnmodifiedMass = proteoformViewModel.UnmodifiedMass;
                    selectedProteoformViewModel.ModificationHash = proteoformViewModel.ModificationHash;
                }
                else
                {
                    // No residue state carries over, so the arrays start empty at the new length
                    // and disulfide bonds are cleared.
                    proteoformViewModel.AminoAcidViewModels = new AminoAcidViewModel[proteoformViewModel.Sequence.Length];
                    proteoformViewModel.CurrentAminoAcidViewModels = new AminoAcidViewModel[proteoformViewModel.Sequence.Length];

                    var newDisulfideBonds = new ObservableCollection<RangeModificationViewModel>();
                    proteoformViewModel.DisulfideBonds = newDisulfideBonds;

                    proteoformViewModel.SetProteoformViewModelSequenceDisplayInfo(proteoformViewModel.Sequence, proteoformViewModel.Modifications, proteoformViewModel.Disulfides,
                        _provider, _activeFeatureSetModsPerAminoAcid, _activeNTermFeatureSetModsPerAminoAcid, _activeCTermFeatureSetModsPerAminoAcid, false, proteoformViewModel.NTermModifications, proteoformViewModel.CTermModifications);

                    selectedProteoformViewModel.AminoAcidViewModels = proteoformViewModel.AminoAcidViewModels;
                    selectedProteoformViewModel.CurrentAminoAcidViewModels = proteoformViewModel.CurrentAminoAcidViewModels;
                    selectedProteoformViewModel.SequenceDisplayInfo = proteoformViewModel.SequenceDisplayInfo;
                    selectedProteoformViewModel.SelectedAminoAcid = proteoformViewModel.SequenceDisplayInfo.Sequence![0];
                    selectedProteoformViewModel.Sequence = proteoformViewModel.Sequence;
                    selectedProteoformViewModel.DisulfideBonds = proteoformViewModel.DisulfideBonds;
                    selectedProteoformViewModel.Mass = proteoformViewModel.Mass;
                    selectedProteoformViewModel.UnmodifiedMass = proteoformViewModel.UnmodifiedMass;
                    selectedProteoformViewModel.ModificationHash = proteoformViewModel.ModificationHash;
                }
            }
            // Runs after an accepted dialog whether or not the sequence changed. The current
            // selection receives the edited instance's selected residue, then the property is
            // reassigned to that instance.
            SelectedProteoformViewModel.SelectedAminoAcid = selectedProteoformViewModel.SelectedAminoAcid;
            SelectedProteoformViewModel = selectedProteoformViewModel;
        }

        #endregion
    }
}
